/*
 * Maps a maket type to the parser object that handles it. Three MaketTypesAnalyze overloads share
 * much the same case list. The first builds a parser with no task. The second asks the database
 * whether the type is templated and then builds a parser from the task record. The third chooses
 * the task or no-task constructor by a flag. Some types share a class: Maket_30817P and
 * Maket_30817 both give PMaket30817, and Maket_30917T and Maket_30917 both give PMaket30917. The
 * two task overloads also fill mTypeStr with the maket name held in the database.
 */
using System;
using ARM;
using MailServer.DB;
using MailServer.Parser;

namespace MailServer.Parser
{
    #region rapair

    public enum ETemplateType
    {
        None = 0,
        Header = 1,
        Body = 2,
        Footer = 3,
        C_Group = 4
    }

    internal static class CMaketTypes
    {
        #region .MaketTypesAnalyze
        /// <summary>
        /// Uses each class's parameterless constructor. Every type without its own case, such as
        /// Maket_30818, Maket_30818Z or any integer cast to MaketTypes, reaches the default. So
        /// this overload never returns null.
        /// </summary>
        public static IPMaket MaketTypesAnalyze(MaketTypes inMaketType)
        {
            IPMaket m_PMaket = null;

            switch (inMaketType)
            {
                case MaketTypes.Maket_30817P:
                    {
                        m_PMaket = new PMaket30817();
                        break;
                    }
                case MaketTypes.Maket_30817:
                    {
                        m_PMaket = new PMaket30817();
                        break;
                    }
                case MaketTypes.Maket_30900:
                    {
                        m_PMaket = new PMaket30900();
                        break;
                    }
                case MaketTypes.Maket_30917T:
                    {
                        m_PMaket = new PMaket30917();
                        break;
                    }
                case MaketTypes.Maket_30917:
                    {
                        m_PMaket = new PMaket30917();
                        break;
                    }
                case MaketTypes.Maket_4024:
                    {
                        m_PMaket = new PMaket4024();
                        break;
                    }
                case MaketTypes.Maket_DES:
                    {
                        m_PMaket = new PMaketDES();
                        break;
                    }
                case MaketTypes.Maket_XML:
                    {
                        m_PMaket = new PMaketXML();
                        break;
                    }
                case MaketTypes.Maket_Excel:
                    {
                        m_PMaket = new PMaketExcel();
                        break;
                    }
                case MaketTypes.Maket_EvreVik:
                    {
                        m_PMaket = new PMaketEVREVIK();
                        break;
                    }
                case MaketTypes.Maket_UPPD:
                    {
                        m_PMaket = new PMaketUPPD();
                        break;
                    }
                case MaketTypes.Paradox:
                    {
                        m_PMaket = new PMaketParadox();
                        break;
                    }
                case MaketTypes.Maket_Sending:
                    {
                        m_PMaket = new PMaketSending();
                        break;
                    }
                default:
                    // The default gives PMaketTemplate, so values outside the listed members still
                    // produce a parser.
                    m_PMaket = new PMaketTemplate();
                    break;
            }

            return m_PMaket;
        }
        /// <summary>
        /// Builds a parser bound to TaskDescription. The database decides first: a templated type
        /// number always gets PMaketTemplate, which also receives mTypeStr by reference. Any other
        /// type goes through the switch.
        /// </summary>
        public static IPMaket MaketTypesAnalyze(MaketTypes inMaketType,
            MailTaskRecord TaskDescription, ref String mTypeStr)
        {
            IPMaket m_PMaket = null;

            if (!Program.dbManager.IsTemplatedMaket((int)inMaketType))
            {
                // This switch has no default. A type that is neither templated nor listed, for
                // example Maket_30818 or Maket_30818Z, leaves m_PMaket null, and callers must
                // handle that.
                switch (inMaketType)
                {
                    case MaketTypes.Maket_30817:
                        {
                            m_PMaket = new PMaket30817(TaskDescription);
                            break;
                        }
                    case MaketTypes.Maket_30817P:
                        {
                            m_PMaket = new PMaket30817(TaskDescription);
                            break;
                        }
                    case MaketTypes.Maket_30900:
                        {
                            m_PMaket = new PMaket30900(TaskDescription);
                            break;
                        }
                    case MaketTypes.Maket_30917:
                        {
                            m_PMaket = new PMaket30917(TaskDescription);
                            break;
                        }
                    case MaketTypes.Maket_30917T:
                        {
                            m_PMaket = new PMaket30917(TaskDescription);
                            break;
                        }

                    case MaketTypes.Maket_4024:
                        {
                            m_PMaket = new PMaket4024(TaskDescription);
                            break;
                        }
                    case MaketTypes.Paradox:
                        {
                            m_PMaket = new PMaketParadox(TaskDescription);
                            break;
                        }
                    case MaketTypes.Maket_DES:
                        {
                            m_PMaket = new PMaketDES(TaskDescription);
                            break;
                        }
                    case MaketTypes.Maket_XML:
                        {
                            m_PMaket = new PMaketXML(TaskDescription);
                            break;
                        }
                    case MaketTypes.Maket_Excel:
                        {
                            m_PMaket = new PMaketExcel(TaskDescription);
                            break;
                        }
                    case MaketTypes.Maket_EvreVik:
                        {
                            m_PMaket = new PMaketEVREVIK(TaskDescription);
                            break;
                        }
                    case MaketTypes.Maket_UPPD:
                        {
                            m_PMaket = new PMaketUPPD(TaskDescription);
                            break;
                        }

                    case MaketTypes.Maket_Sending:
                        {
                            m_PMaket = new PMaketSending(TaskDescription);
                            break;
                        }
                }
            }
            else
                    m_PMaket = new PMaketTemplate(TaskDescription, ref mTypeStr);

            // This runs after either branch. Whatever PMaketTemplate wrote into mTypeStr is
            // replaced by the name the database holds for this type number.
            mTypeStr = Program.dbManager.GetMaketName((int)inMaketType);

            return m_PMaket;
        }

        /// <summary>
        /// Picks between the task-bound and parameterless constructors of the same class by
        /// IsTaskPresent, and ignores ProcessedTask when the flag is false. Unlike the second
        /// overload, it does not ask the database about templates and has no PMaketTemplate case.
        /// </summary>
        public static IPMaket MaketTypesAnalyze(MaketTypes inMaketType,
            MailTaskRecord ProcessedTask, Boolean IsTaskPresent, ref String mTypeStr)
        {
            IPMaket m_PMaket = null;

            // There is no default here either, so unlisted types return null, whereas the first
            // overload gives them PMaketTemplate.
            switch (inMaketType)
            {
                case MaketTypes.Maket_30817P:
                    {
                        // Example: Maket_30817P with IsTaskPresent false yields new PMaket30817(),
                        // the same object the first overload creates.
                        m_PMaket = IsTaskPresent ? new PMaket30817(ProcessedTask) : new PMaket30817();
                        break;
                    }
                case MaketTypes.Maket_30817:
                    {
                        m_PMaket = IsTaskPresent ? new PMaket30817(ProcessedTask) : new PMaket30817();
                        break;
                    }
                case MaketTypes.Maket_30900:
                    {
                        m_PMaket = IsTaskPresent ? new PMaket30900(ProcessedTask) : new PMaket30900();
                        break;
                    }
                case MaketTypes.Maket_30917T:
                    {
                        m_PMaket = IsTaskPresent ? new PMaket30917(ProcessedTask) : new PMaket30917();
                        break;
                    }
                case MaketTypes.Maket_30917:
                    {
                        m_PMaket = IsTaskPresent ? new PMaket30917(ProcessedTask) : new PMaket30917();
                        break;
                    }

                case MaketTypes.Maket_4024:
                    {
                        m_PMaket = IsTaskPresent ? new PMaket4024(ProcessedTask) : new PMaket4024();
                        break;
                    }
                case MaketTypes.Paradox:
                    {
                        m_PMaket = IsTaskPresent ? new PMaketParadox(ProcessedTask) : new PMaketParadox();
                        break;
                    }
                case MaketTypes.Maket_DES:
                    {
                        m_PMaket = IsTaskPresent ? new PMaketDES(ProcessedTask) : new PMaketDES();
                        break;
                    }
                case MaketTypes.Maket_XML:
                    {
                        m_PMaket = IsTaskPresent ? new PMaketXML(ProcessedTask) : new PMaketXML();
                        break;
                    }
                case MaketTypes.Maket_Excel:
                    {
                        m_PMaket = IsTaskPresent ? new PMaketExcel(ProcessedTask) : new PMaketExcel();
                        break;
                    }
                case MaketTypes.Maket_EvreVik:
                    {
                        m_PMaket = IsTaskPresent ? new PMaketEVREVIK(ProcessedTask) : new PMaketEVREVIK();
                        break;
                    }
                case MaketTypes.Maket_UPPD:
                    {
                        m_PMaket = IsTaskPresent ? new PMaketUPPD(ProcessedTask) : new PMaketUPPD();
                        break;
                    }
                case MaketTypes.Maket_Sending:
                    {
                        m_PMaket = IsTaskPresent ? new PMaketSending(ProcessedTask) : new PMaketSending();
                        break;
                    }
            }

            // The name is looked up even when no parser was created, so mTypeStr is set on every
            // path out of this method.
            mTypeStr = Program.dbManager.GetMaketName((int)inMaketType);

            return m_PMaket;
        }

        #endregion .MaketTypesAnalyze
    }
    #endregion
}
