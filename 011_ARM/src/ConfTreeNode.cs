using ARM;
using System.Windows.Forms;

namespace ARM
{
    public class ConfTreeNode : ARM.ecTreeNode
    {
        public bool IsDel { get; set; }
        private bool _readonly;
        public bool ReadOnlyForUser;

        public int IDType { get; set; }
        public string TypeName { get; set; }

        /// <summary>
        /// Setting true spreads to all child nodes; setting false clears the flag only when no
        /// ancestor is read-only, so an inherited lock cannot be lifted from below.
        /// </summary>
        public bool ReadOnly
        {
            get { return _readonly; }
            set
            {
                if (value) //флаг установка только для чтения
                {
                    _readonly = value;
                    // The cast in this loop assumes every child is a ConfTreeNode.
                    foreach (ConfTreeNode item in Nodes)
                    {
                        item.ReadOnly = _readonly;
                    }
                }
                else //не уставновка, т.е. добавлятся или редактируется
                {
                    //узел стоит на "только чтение" и, если у родительских узлах нет этого параметра, то наз станет редактируемым
                    if (_readonly && !GetParentsRdOnly(this))
                    {
                        _readonly = false;
                    }
                }
            }
        }

        /// <summary>
        /// проверка, есть ли у родителя параметр readonly
        /// </summary>
        public bool GetParentsRdOnly(TreeNode node)
        {
            if (node.Parent == null) //если верхний узел
            {
                return false;
            }
            // Assumes every parent is a ConfTreeNode; another node type would give null here.
            if ((node.Parent as ConfTreeNode).ReadOnly) //родческий и readonly
            {
                return true; //да, есть параметр
            }
            return GetParentsRdOnly(node.Parent); //если родителей много, то рекурсивный вызов
        }
    }
}
