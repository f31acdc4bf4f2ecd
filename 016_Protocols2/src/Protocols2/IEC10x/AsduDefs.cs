namespace Protocols2.IEC10x
{
    // Asdu Types 
    public enum AsduType : byte
    {
        /// <summary>
        /// The byte base limits every type code to 0..255. Members are not in numeric order, so
        /// each one keeps an explicit value. Reordering lines is harmless, but changing a value
        /// changes the code it stands for.
        /// </summary>
        NONE = 0,

        /// <summary>
        /// C_IC_NA_1 = 100
        /// </summary>
        C_IC_NA_1 = 100,

        /// <summary>
        /// C_CI_NA_1 = 101
        /// </summary>
        C_CI_NA_1 = 101,

        /// <summary>
        /// C_CS_NA_1 = 103
        /// </summary>
        C_CS_NA_1 = 103,

        /// <summary>
        /// C_AS_TB_1 = 160
        /// </summary>
        C_EV_NA_1 = 161,
        C_AS_TB_1 = 160,        // по запросу архив

        /// <summary>
        /// M_BO_NA_1 = 7
        /// </summary>
        M_BO_NA_1 = 7,

        /// <summary>
        /// M_ME_TA_1 = 10
        /// </summary>
        M_ME_TA_1 = 10,

        /// <summary>
        /// M_ME_NB_1
        /// </summary>
        M_ME_NB_1 = 11,

        M_ME_TB_1 = 12,

        M_ME_NC_1 = 13,

        /// <summary>
        /// M_ME_TF_1 = 36
        /// </summary>
        M_ME_TF_1 = 36,

        /// <summary>
        /// These trailing comments repeat the assigned number. Update them together with the value.
        /// </summary>
        M_IT_TB_1 = 37,    // 37

        M_LP_TB_1 = 136,    // 136

        M_MU_TB_1 = 137,    // 137
        M_LG_TB_1 = 144,    // 144
        
        M_NU_TB_1 = 139,                        // Множественная энергия
        M_ITT_TC_1 = 141,                       // Множественная мощность

        /// <summary>
        /// This is placed after the higher codes. Its position in the list has no effect because
        /// the value is explicit.
        /// </summary>
        M_SP_TB_1 = 30,

        /// <summary>
        /// F_FR_NA_1 = 120
        /// </summary>
        F_FR_NA_1 = 120,

        /// <summary>
        /// F_SR_NA_1 = 121
        /// </summary>
        F_SR_NA_1 = 121,

        /// <summary>
        /// F_SC_NA_1 = 122
        /// </summary>
        F_SC_NA_1 = 122,

        /// <summary>
        /// F_LS_NA_1 = 123
        /// </summary>
        F_LS_NA_1 = 123,

        /// <summary>
        /// F_AF_NA_1 = 124
        /// </summary>
        F_AF_NA_1 = 124,

        F_SG_NA_1 = 125,

        F_DR_TA_1 = 126,

        /// <summary>
        /// P_ME_NA_1 = 110
        /// </summary>
        P_ME_NA_1 = 110,

        M_DP_TB_1 = 31,

        M_ME_TE_1 = 35,

        C_SC_NA_1 = 45,

        C_DC_NA_1 = 46,

        /// <summary>
        /// 70 is the last explicit value. A new member added without a value would take 71.
        /// </summary>
        M_EI_NA_1 = 70,
    }

    /// <summary>
    /// No underlying type is given, so these causes are stored as int. The values are the
    /// transmission-cause codes, and the existing comment below lists the reserved ranges.
    /// </summary>
    public enum AsduCause
    {
        acPerCyc = 1,
        acBack = 2,
        acSpont = 3,
        acInit = 4,
        acReq = 5,
        acAct = 6,
        acActCon = 7,
        acDeact = 8,
        acDeactCon = 9,
        acActTerm = 10,
        acRetRem = 11,
        acRetLoc = 12,    
        acFile = 13,

        /// <summary>
        /// This is the only member with the ec prefix. Its value 14 falls at the start of the range
        /// the comment below marks as reserved.
        /// </summary>
        ecWrongAsdu = 14,

        /// <summary>
        /// This is set explicitly at 20, so the causes from 15 to 19 have no member.
        /// </summary>
        acReqResp = 20,
        Retern20 = 20,

        /*
         * 
<1>  : 周期、循环

<2>  : 背景扫描

<3>  : 突发

<4>  : 初始化

<5>  : 请求或者被请求

<6>  : 激活

<7>  : 激活确认

<8>  : 停止激活

<9>  : 停止激活确认

<10> : 激活结束

<11> : 远方命令引起的返回信息

<12> : 当地命令引起的返回信息

<13> : 文件传输

<14> ~ <19> : 为配套标准的兼容范围保留

< 20 > 响应站召唤

    <21> ~ <31> : 为本配套标准保留

    <32> ~ <36> : 为特定控制系统使用预留
         */
    };


    /// <summary>
    /// This is a byte enum, so every class number must stay within 0..255.
    /// </summary>
    public enum UserClass : byte
    {
        None = 0x00,

        UserClass0 = 0,
        UserClass1 = 1,
        UserClass2 = 2,
        UserClass3 = 3,
        UserClass3_ = 67,

        UserClass4 = 4,
        UserClass5 = 5,
        UserClass6 = 6,
        UserClass7 = 7,
        UserClass8 = 8,
        UserClass9 = 9,

        UserClass100 = 100, UserClass101 = 101, UserClass102 = 102, UserClass103 = 103, UserClass104 = 104,
        UserClass106 = 105,
        UserClass107 = 106,
    }

    /// <summary>
    /// This is a byte enum. The codes run from 11 to 33 with 29 unused.
    /// </summary>
    public enum AsduCmd : byte
    {
        GET_ID = 11,
        GET_TIME = 12,
        GET_LP = 13,

        GETE_3MI = 14,
        GETE_30MI = 15,
        GETE_1D = 16,
        GETE_1MO = 17,

        GETE_1D_TZ = 18,
        GETE_1MO_TZ = 19,

        GET_CPOW = 20,
        GET_3MPOW = 21,
        GET_30MPOW = 22,

        GET_CMV = 23,
        GET_1DMV = 24,
        GET_1MOMV = 25,
        GET_CMV_TZ = 26,
        GET_1DMV_TZ = 27,
        GET_1MOMV_TZ = 28,

        GET_EVLOG = 30,
        GET_TZS = 31,

        /// <summary>
        /// Запрос множественной энергии и мощности
        /// </summary>
        GET_MULT = 32,

        /// <summary>
        /// Групповой запрос энергий по массиву дат
        /// </summary>
        GET_LPMV = 33,
    }
    
    /// <summary>
    /// The int base is needed because Unknown is -1, below Default.
    /// </summary>
    public enum RequestType
    { 
        /// <summary>
        /// A negative value keeps Unknown apart from every real request kind, which start at 0.
        /// </summary>
        Unknown = -1,
        
        Default = 0,

        FileTransfer = 1,

        ParamLoad = 2,

        TestNetwork = 3,
    }
}
