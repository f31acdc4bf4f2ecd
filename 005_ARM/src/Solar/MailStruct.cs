/*
 * Two plain value structs, each pairing a DateTime with numeric readings.
 */
using System;

namespace Solar {
	public struct CloudsData {
		public DateTime dt;
		public double clouds;
		public double vis;
	};

	public struct ForecastData {
		public DateTime dt;
		public double val;
		public byte is25; // prognoz.fact Flag
	}
}
