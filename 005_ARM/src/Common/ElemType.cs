/*
 * Element kinds are numbered from 0 in declaration order, so inserting a member shifts the value
 * of every later one, such as ScriptResult.
 */
using Common;
namespace Common {
	public enum ElemType
	{
		Gr30, Gr60, Val60All,

		AutoreadZn1, AutoreadZn2, AutoreadZn3, AutoreadZn4,
		AutoreadCurrZn1, AutoreadCurrZn2, AutoreadCurrZn3, AutoreadCurrZn4,
		AutoreadDiff,

		Read30, Read60,
		DataFN30, DataFN60, FidersList,
		DataUB,
		QualityParam, Journal,
		GrForecast,

		MaxVal, MinVal, AvgVal, SumVal, SumVal0, SumVal1,
		GrLoss, GrLoss0, GrLoss1,

		Saldo,
		ScriptResult
	};
}
