/*
 * Plain data holders with only string properties: one holds a set of energy totals, and another
 * holds a device record that carries an array of instant readings of voltage, current and energy.
 * No member parses or checks anything, so every value, including times and numbers, stays as text
 * exactly as assigned.
 */
namespace ARM
{
    /// <summary>
    /// Holds active and reactive import energy, each as a summary plus three tariff values, stamped
    /// by time.
    /// </summary>
    public class jDaily
    {
        public string time { get; set; }
        public string import_energy_active_summary { get; set; }
        public string import_energy_active_tariff_1 { get; set; }
        public string import_energy_active_tariff_2 { get; set; }
        public string import_energy_active_tariff_3 { get; set; }
        public string import_energy_reactive_summary { get; set; }
        public string import_energy_reactive_tariff_1 { get; set; }
        public string import_energy_reactive_tariff_2 { get; set; }
        public string import_energy_reactive_tariff_3 { get; set; }
    }

    public class jInstantData
    {
        public string devEui { get; set; }
        public string type { get; set; }
        public string serial { get; set; }
        public string last_seen { get; set; }
        /// <summary>
        /// This is null until assigned, since no constructor sets it.
        /// </summary>
        public jInstant[] instant { get; set; }
    }

    /// <summary>
    /// Holds overall and per-phase (a, b, c) voltage and current, plus the same nine time and
    /// energy properties that jDaily has, declared separately.
    /// </summary>
    public class jInstant
    {
        public string time { get; set; }
        public string voltage { get; set; }
        public string current { get; set; }
        public string voltage_phase_a { get; set; }
        public string voltage_phase_b { get; set; }
        public string voltage_phase_c { get; set; }
        public string current_phase_a { get; set; }
        public string current_phase_b { get; set; }
        public string current_phase_c { get; set; }
        public string import_energy_active_summary { get; set; }
        public string import_energy_active_tariff_1 { get; set; }
        public string import_energy_active_tariff_2 { get; set; }
        public string import_energy_active_tariff_3 { get; set; }
        public string import_energy_reactive_summary { get; set; }
        public string import_energy_reactive_tariff_1 { get; set; }
        public string import_energy_reactive_tariff_2 { get; set; }
        public string import_energy_reactive_tariff_3 { get; set; }
    }
}
