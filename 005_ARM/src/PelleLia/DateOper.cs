using System.Windows.Forms;

namespace PelleLia {
	// Operation with dateTime
	public enum DateOper {
		/// <summary>
		/// Members are numbered from 0 in this order, so reordering them changes stored values.
		/// </summary>
		DelYear = 0, // del years count from start date
		DelMonths, // del months count from start date
		DelDay, // del days count from start date
		AddDay, // add days count to start date
		AddMonth, //  add months count to start date
		AddYear //  add year count to start date
	};
}
