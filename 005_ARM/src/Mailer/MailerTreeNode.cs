/*
 * Keeps the t_mailertree table in step with a tree of nodes by running SQL text through the shared
 * dm object, which must be assigned before any method is called. Nodes are keyed by idnode and
 * hang under parentref.
 */
using Npgsql;
namespace Mailer
{
    public static class MailerTreeNode
    {
        private static string query;
        public static ARM.DM dm;
        public static int Add(int id, string name, string objRef, int parentRef, int sortNum)
        {
            // Deleting the row first means a repeated Add replaces the node instead of inserting a
            // second row with the same id.
            DeleteById(id);
            // Values are inserted by column position, and single quotes in the text fields are
            // doubled so that they stay inside the SQL literals.
            query = string.Format("INSERT INTO t_mailertree VALUES ({0}, '{1}', '{2}', {3}, {4})",
                id, name?.Replace("'", "''"), objRef?.Replace("'", "''"), parentRef, sortNum);
            dm.ExecCommand(query);

            return id;
        }
        public static void DeleteById(int id)
        {
            query = string.Format("DELETE FROM t_mailertree WHERE idnode = {0}", id);
            dm.ExecCommand(query);
        }
        /// <summary>
        /// Removes every node whose objref equals the given number, however many there are.
        /// </summary>
        public static void DeleteByObjRef(int id)
        {
            query = string.Format("DELETE FROM t_mailertree WHERE objref = {0}", id);
            dm.ExecCommand(query);
        }
        public static void Move(int id, int parentRef)
        {
            query = string.Format("UPDATE t_mailertree SET parentref={0} WHERE idnode={1}", parentRef, id);
            dm.ExecCommand(query);
        }
    }
}
