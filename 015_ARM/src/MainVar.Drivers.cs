using System;

namespace ARM
{
    /// <summary>The members of the meter drivers.</summary>
    public static partial class MainVar
    {
        static bool? useMeterRegisters;

        /// <summary>The database holds sp_UserRegisters, the register maps of the generic Modbus meters.</summary>
        public static bool UseMeterRegisters
        {
            get
            {
                if (useMeterRegisters == null)
                {
                    try
                    {
                        SQLQuery.SelectScalar("select count(*) from sp_userregisters", DBToolKit.sqlConn);
                        useMeterRegisters = true;
                    }
                    catch
                    {
                        useMeterRegisters = false;
                    }
                }
                return useMeterRegisters.Value;
            }
        }
    }
}
