/*
 * A key and value pair of strings, both null until set.
 */
using System;

namespace QualeTo {
	[Serializable]
	public class cParameter {
		public string ParamKey = null;
		public string ParamValue = null;
	}
}
