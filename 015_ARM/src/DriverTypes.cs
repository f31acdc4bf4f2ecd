namespace ARM
{
    /// <summary>
    /// Values of the Conext inverter (ConextCL): the data channels (AddToData dr) follow the OBIS value
    /// groups the other drivers write (21/41/61 active power, 31/51/71 current, 32/52/72 voltage of
    /// phases A/B/C, 14 frequency); the power-quality indices (AddToQuality) take ids of their own,
    /// from 5101 on.
    /// </summary>
    public enum Params
    {
        P_A = 21, I_A = 31, U_A = 32,
        P_B = 41, I_B = 51, U_B = 52,
        P_C = 61, I_C = 71, U_C = 72,
        F = 14,
        KUabcн = 5101, KUoн, KUn2, KUn3, KUn4, KUn5, KUn6, KUn7, KUn8, KUn9,
        KIabcн, KIoн, KIn2, KIn3, KIn4, KIn5,
        U2a, U2b, U2c, U0a, U0b, U0c, M0a, M0b, M0c,
        U21aбс, U12bbc, U0abс, U0bбс, KU2н, KU0н,
        Uvpaвп, Uvpbвп, Uvpcвп, IvpAвп, IvpBвп, IvpCвп
    }

    /// <summary>
    /// Quality parameters of the E.NEXT meter (AddToQuality idparam): the codes the suite's
    /// quality list uses (1..3 phase power, 7 frequency, 8..10 current, 11..13 voltage, 14..16 phase
    /// angles, 17/18 angles between voltages, 22 total power); the others from 5201 on.
    /// </summary>
    public enum MeasType
    {
        F = 7, IA = 8, IB = 9, IC = 10, UA = 11, UB = 12, UC = 13,
        PhiA = 14, PhiB = 15, PhiC = 16, UAng = 17, VAng = 18, P = 22,
        UWAng = 5201, Q, S, Pa, Pr, Pf, PhiSum, Cos, Ksp, kU
    }
}
