/*
 * Turns a MaketTypes value into a new IPMaket object through three overloads that share one
 * mapping. The two 30817 values go to PMaket30817, the two 30917 values go to PMaket30917, and
 * each other listed value goes to its own class. The overloads differ in three ways: what they
 * return for unmapped values, whether a MailTaskRecord is passed to the constructor, and whether
 * the database first decides that a template object is used. Both overloads that take mTypeStr end
 * by setting it to the name the database manager returns for the enum's integer value.
 */
namespace MailServer.Parser {
    using Common;
    using System.Runtime.CompilerServices;

    internal static class CMaketTypes {
        /// <summary>
        /// Builds objects with parameterless constructors and needs no database. Any value not in
        /// the switch, such as Maket_30818, Maket_30818T or Maket_30818Z, falls through to a
        /// PMaketTemplate, so this overload never returns null.
        /// </summary>
        public static IPMaket MaketTypesAnalyze(MaketTypes inMaketType) {
            IPMaket maket = null;
            MaketTypes types = inMaketType;
            switch (types) {
                case MaketTypes.Maket_30817:
                case MaketTypes.Maket_30817P:
                    return new PMaket30817();

                case MaketTypes.Maket_30917:
                case MaketTypes.Maket_30917T:
                    return new PMaket30917();

                case MaketTypes.Maket_30900:
                    return new PMaket30900();

                case MaketTypes.Maket_4024:
                    return new PMaket4024();

                case MaketTypes.Paradox:
                    return new PMaketParadox();

                case MaketTypes.Maket_DES:
                    return new PMaketDES();

                case MaketTypes.Maket_XML:
                    return new PMaketXML();

                case MaketTypes.Maket_Excel:
                    return new PMaketExcel();

                case MaketTypes.Maket_EvreVik:
                    return new PMaketEVREVIK();

                case MaketTypes.Maket_UPPD:
                    return new PMaketUPPD();

                case MaketTypes.Maket_Sending:
                    return new PMaketSending();
            }
            return new PMaketTemplate();
        }

        /// <summary>
        /// Asks the database first, and a templated type gets a PMaketTemplate whatever the switch
        /// would pick. A type that is neither templated nor in the switch, for example Maket_30818,
        /// leaves maket null, and null is returned.
        /// </summary>
        public static IPMaket MaketTypesAnalyze(MaketTypes inMaketType, Common.MailTaskRecord TaskDescription, ref string mTypeStr) {
            IPMaket maket = null;
            if (!ARM.Program.dbManager.IsTemplatedMaket((int)inMaketType)) {
                switch (inMaketType) {
                    case MaketTypes.Maket_30817:
                    case MaketTypes.Maket_30817P:
                        maket = new PMaket30817(TaskDescription);
                        break;

                    case MaketTypes.Maket_30917:
                    case MaketTypes.Maket_30917T:
                        maket = new PMaket30917(TaskDescription);
                        break;

                    case MaketTypes.Maket_30900:
                        maket = new PMaket30900(TaskDescription);
                        break;

                    case MaketTypes.Maket_4024:
                        maket = new PMaket4024(TaskDescription);
                        break;

                    case MaketTypes.Paradox:
                        maket = new PMaketParadox(TaskDescription);
                        break;

                    case MaketTypes.Maket_DES:
                        maket = new PMaketDES(TaskDescription);
                        break;

                    case MaketTypes.Maket_XML:
                        maket = new PMaketXML(TaskDescription);
                        break;

                    case MaketTypes.Maket_Excel:
                        maket = new PMaketExcel(TaskDescription);
                        break;

                    case MaketTypes.Maket_EvreVik:
                        maket = new PMaketEVREVIK(TaskDescription);
                        break;

                    case MaketTypes.Maket_UPPD:
                        maket = new PMaketUPPD(TaskDescription);
                        break;

                    case MaketTypes.Maket_Sending:
                        maket = new PMaketSending(TaskDescription);
                        break;
                }
            }
            else {
                // The template constructor receives mTypeStr by reference, but the assignment
                // after the branch replaces whatever it writes there.
                maket = new PMaketTemplate(TaskDescription, ref mTypeStr);
            }
            // Runs on both branches and also when maket is null, so callers get the database name
            // even when no object was built.
            mTypeStr = ARM.Program.dbManager.GetMaketName((int)inMaketType);
            return maket;
        }

        /// <summary>
        /// Unlike the overload above, this one makes no database template check and has no template
        /// fallback, so unlisted values return null. IsTaskPresent only picks between the
        /// task-taking constructor and the parameterless one.
        /// </summary>
        public static IPMaket MaketTypesAnalyze(MaketTypes inMaketType, Common.MailTaskRecord ProcessedTask, bool IsTaskPresent, ref string mTypeStr) {
            IPMaket maket = null;
            MaketTypes types = inMaketType;
            switch (types) {
                case MaketTypes.Maket_30817:
                case MaketTypes.Maket_30817P:
                    // When IsTaskPresent is false, ProcessedTask is ignored, which gives the same
                    // object as the first overload does for this type.
                    maket = IsTaskPresent ? new PMaket30817(ProcessedTask) : new PMaket30817();
                    break;

                case MaketTypes.Maket_30917:
                case MaketTypes.Maket_30917T:
                    maket = IsTaskPresent ? new PMaket30917(ProcessedTask) : new PMaket30917();
                    break;

                case MaketTypes.Maket_30900:
                    maket = IsTaskPresent ? new PMaket30900(ProcessedTask) : new PMaket30900();
                    break;

                case MaketTypes.Maket_4024:
                    maket = IsTaskPresent ? new PMaket4024(ProcessedTask) : new PMaket4024();
                    break;

                case MaketTypes.Paradox:
                    maket = IsTaskPresent ? new PMaketParadox(ProcessedTask) : new PMaketParadox();
                    break;

                case MaketTypes.Maket_DES:
                    maket = IsTaskPresent ? new PMaketDES(ProcessedTask) : new PMaketDES();
                    break;

                case MaketTypes.Maket_XML:
                    maket = IsTaskPresent ? new PMaketXML(ProcessedTask) : new PMaketXML();
                    break;

                case MaketTypes.Maket_Excel:
                    maket = IsTaskPresent ? new PMaketExcel(ProcessedTask) : new PMaketExcel();
                    break;

                case MaketTypes.Maket_EvreVik:
                    maket = IsTaskPresent ? new PMaketEVREVIK(ProcessedTask) : new PMaketEVREVIK();
                    break;

                case MaketTypes.Maket_UPPD:
                    maket = IsTaskPresent ? new PMaketUPPD(ProcessedTask) : new PMaketUPPD();
                    break;

                case MaketTypes.Maket_Sending:
                    maket = IsTaskPresent ? new PMaketSending(ProcessedTask) : new PMaketSending();
                    break;
            }
            // The name is looked up by the integer value, for example 9 for Maket_30817P, not by
            // 30817, the value of the type whose class it shares.
            mTypeStr = ARM.Program.dbManager.GetMaketName((int)inMaketType);
            return maket;
        }
    }
}
