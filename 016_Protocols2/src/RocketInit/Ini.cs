/*
 * Holds compile-time numeric constants for a hardware key interface: command codes, status codes
 * and a few fixed values. Because only constants are declared, nothing here holds state or needs a
 * call order, and each value is copied into the calling code at compile time.
 */
using System;

namespace RocketInit
{
    /// <summary>
    /// Command codes run 1 to 17, then 29 to 30, then 41 to 47, and every value appears once; a new
    /// command must take an unused value.
    /// </summary>
    public static class RocketCommand
    {
        public const UInt16 RY_FIND = 1;
        public const UInt16 RY_FIND_NEXT = 2;
        public const UInt16 RY_OPEN = 3;
        public const UInt16 RY_CLOSE = 4;
        public const UInt16 RY_READ = 5;
        public const UInt16 RY_WRITE = 6;
		public const UInt16 RY_RANDOM = 7;
        public const UInt16 RY_SEED = 8;
        public const UInt16 RY_WRITE_USERID = 9;
        public const UInt16 RY_READ_USERID = 10;
        public const UInt16 RY_SET_MOUDLE = 11;
        public const UInt16 RY_CHECK_MOUDLE = 12;
        public const UInt16 RY_WRITE_ARITHMETIC = 13;
        public const UInt16 RY_CALCULATE1 = 14;
        public const UInt16 RY_CALCULATE2 = 15;
        public const UInt16 RY_CALCULATE3 = 16;
        public const UInt16 RY_DECREASE = 17;

        /// <summary>
        /// The two RSA key-setting commands sit at 29 and 30, apart from the block that starts at
        /// 41.
        /// </summary>
        public const UInt16 RY_SET_RSAKEY_N = 29;
        public const UInt16 RY_SET_RSAKEY_D = 30;

        public const UInt16 RY_SET_DES_KEY = 41;
        public const UInt16 RY_DES_ENC = 42;
        public const UInt16 RY_DES_DEC = 43;
        public const UInt16 RY_RSA_ENC = 44;
        public const UInt16 RY_RSA_DEC = 45;
        public const UInt16 RY_READ_EX = 46;
        public const UInt16 RY_WRITE_EX = 47;
    }

    /// <summary>
    /// Zero means success; the other specific codes are grouped from 0x0003 to 0x0019, 0x001E to
    /// 0x002F, and at 0x0100 and 0x0102.
    /// </summary>
    public static class RocketError
    {
        public const UInt16 ERR_SUCCESS = 0x0000;
        public const UInt16 ERR_NO_ROCKEY = 0x0003;
        public const UInt16 ERR_INVALID_PASSWORD = 0x0004;
        public const UInt16 ERR_INVALID_PASSWORD_OR_ID = 0x0005;
        public const UInt16 ERR_SETID = 0x0006;
        public const UInt16 ERR_INVALID_ADDR_OR_SIZE = 0x0007;
        public const UInt16 ERR_UNKNOWN_COMMAND = 0x0008;
        public const UInt16 ERR_NOTBELEVEL3 = 0x0009;
        public const UInt16 ERR_READ = 0x000A;
        public const UInt16 ERR_WRITE = 0x000B;
        public const UInt16 ERR_RANDOM = 0x000C;
        public const UInt16 ERR_SEED = 0x000D;
        public const UInt16 ERR_CALCULATE = 0x000E;
        public const UInt16 ERR_NO_OPEN = 0x000F;
        /// <summary>
        /// Three names here, RR_OPEN_OVERFLOW, RR_DES_ENCRYPT and RR_SET_RSAKEY_D, use an RR_
        /// prefix, so refer to them exactly as spelled.
        /// </summary>
        public const UInt16 RR_OPEN_OVERFLOW = 0x0010;
        public const UInt16 ERR_NOMORE = 0x0011;
        public const UInt16 ERR_NEED_FIND = 0x0012;
        public const UInt16 ERR_DECREASE = 0x0013;
        public const UInt16 ERR_AR_BADCOMMAND = 0x0014;
        public const UInt16 ERR_AR_UNKNOWN_OPCODE = 0x0015;
        public const UInt16 ERR_AR_WRONGBEGIN = 0x0016;
        public const UInt16 ERR_AR_WRONG_END = 0x0017;
        public const UInt16 ERR_AR_VALUEOVERFLOW = 0x0018;
        public const UInt16 ERR_TOOMUCHTHREAD = 0x0019;
        public const UInt16 ERR_RECEIVE_NULL = 0x0100;
        public const UInt16 ERR_UNKNOWN_SYSTEM = 0x0102;

        /*兼容IRIS V7，   这些值都是新引入的错误返回值，  以前从来没有出现过。  */
        public const UInt16 ERR_INVALID_RY4S = 0x001E;  /*  RY4S文件的签名数据错误，非法文件。*/

        /*  以下DES相关错误信息都没有在IRIS上出现过，均属于新引入的错误返回情况。*/
        public const UInt16 ERR_SET_DES_KEY = 0x0028;  /*  未按要求设置过DES描米钥，*/
        public const UInt16 RR_DES_ENCRYPT = 0x0029;   /*  DES加密出现异常，*/
        public const UInt16 ERR_DES_DECRYPT = 0x002A;   /*  DES解密出现异常，*/
        public const UInt16 ERR_SET_RSAKEY_N = 0x002B;   /*  未按要求设置RSA的描米钥N，*/
        public const UInt16 RR_SET_RSAKEY_D = 0x002C;   /*  未按要求设置RSA的描米钥D，*/
        public const UInt16 ERR_RSA_ENCRYPT = 0x002D;   /*  RSA加密出现异常，*/
        public const UInt16 ERR_RSA_DECRYPT = 0x002E;   /*  RSA解密出现异常*/
        public const UInt16 ERR_INAVLID_LENGTH = 0x002F;   /*  输人数据长度不合法。*/

        /// <summary>
        /// 0xFFFF is the largest UInt16, so it cannot clash with any other listed code.
        /// </summary>
        public const UInt16 ERR_UNKNOWN = 0xFFFF;
    }

    public static class RocketVar
    {
        /// <summary>
        /// emptyUser has all 32 bits set, so it equals UInt32.MaxValue.
        /// </summary>
        public const UInt32 emptyUser = 0xFFFFFFFF;
        public const UInt32 defaultUser = 0x12345678;
        /// <summary>
        /// These two values are Int32, unlike the UInt32 user values above, so they work with int
        /// arithmetic without casts.
        /// </summary>
        public const Int32 reservStart = 820;
        public const Int32 R4masterType = 11672884;
    }
}
