/*
 * Holds the string keys for firmware, tariff, logical name, event, billing and profile OBIS and
 * coefficient lookups; each is a public static field rather than a const, so it can be reassigned
 * at run time.
 */
namespace ARM {
    public static class Consts {
        public static string cUNKNOWN = "UNKNOWN";
        public static string cMeterFW = "METER_FW";
        public static string cMeterFWVers = "METER_FWVERS";
        public static string cMeterTARIFFS = "H_TARIFFS";
        public static string cLogicalName = "LOGICAL_NAME";
        public static string cMeterEvent = "METER_EVENT";
        public static string cBillingObis = "H_BILL_OBIS";
        public static string cProfileObis = "H_PROF_OBIS";
        public static string cMeterCoef = "METER_COEF";
        // получение коэффициентов прохождения мощностей
        public static string cMeterLoadCoef = "METER_LOAD_COEF";
    }
}
