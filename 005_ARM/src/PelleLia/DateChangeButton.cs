using System;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;

namespace PelleLia
{
    /// <summary>A button that moves the date of its DateControl by one day, month or year, as its DateOperation says.</summary>
    public class DateChangeButton : KryptonButton
    {
        public DateTimePicker DateControl { get; set; }

        public DateOper DateOperation { get; set; }

        /// <summary>The date moved as the operation says (it stays within the picker's bounds).</summary>
        public static DateTime Apply(DateTime date, DateOper operation)
        {
            switch (operation)
            {
                case DateOper.DelYear: return date.AddYears(-1);
                case DateOper.DelMonths: return date.AddMonths(-1);
                case DateOper.DelDay: return date.AddDays(-1);
                case DateOper.AddDay: return date.AddDays(1);
                case DateOper.AddMonth: return date.AddMonths(1);
                default: return date.AddYears(1);
            }
        }

        protected override void OnClick(EventArgs e)
        {
            if (DateControl != null)
            {
                DateTime date = Apply(DateControl.Value, DateOperation);
                if (date < DateControl.MinDate) date = DateControl.MinDate;
                if (date > DateControl.MaxDate) date = DateControl.MaxDate;
                DateControl.Value = date;
            }
            base.OnClick(e);
        }
    }
}
