/*
 * Defines the two task kinds, Mailer and Requester, stored as short values.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Common;
using Protocols2.IEC10x;


namespace Common
{
    public enum TaskType : short
    {
        Mailer = 1,
        Requester = 2
    }
}
