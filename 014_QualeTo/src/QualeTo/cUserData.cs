/*
 * Holds a user's name, encrypted password and level text; GetPwd decrypts Upwd with Cryptor_AES,
 * and Level parses Ulvl ignoring case, falling back to None.
 */
using System;
using ARM;

namespace QualeTo
{
	[Serializable]
	public class cUserData
	{
		public string Uname = null;
		public string Upwd = null;
		public string Ulvl = null;
		public string ErrMessage = null;

		public string GetPwd() => Cryptor_AES.Dec(this.Upwd).TrimEnd();

		public eUserLevel Level {
			get {
				if (string.IsNullOrEmpty(this.Ulvl)) return eUserLevel.None;
				try {
					return (eUserLevel)System.Enum.Parse(typeof(eUserLevel), this.Ulvl, true);
				} catch {}
				return eUserLevel.None;
			}
		}
	}
}
