/*
 * Defines the two primitive kinds, plain text and tag, that the PMaketTemplate class uses when
 * building and parsing layout templates.
 */
using System.ComponentModel.Design.Serialization;
using System.Data.Common;
using System.Runtime;
using System.Security.Cryptography;
using ARM;
using Common;

namespace MailServer.Parser
{
    /// <summary>
    /// Создание и разбор макетов
    /// </summary>
    internal partial class PMaketTemplate : IPMaket
    {
        private enum TemplatePrimitiveTypes
        {
            Text,
            Tag,
        }
    }
}
