using System;
using System.Windows.Forms;

namespace ARM
{
    /// <summary>
    /// Контрол выбора интервала времени.
    /// <example>
    /// Интервал устанавливается в часах и минутах по умолчанию 30 минут.<br/>
    /// 00:00 - 23:30<br/>
    /// Кнопки вверх/вниз всегда смещают значение на 30 минут.
    /// </example>
    /// </summary>
    public partial class SelectTime : UserControl
    {
        /// <summary>
        /// SetBoundsCore always forces the control to this height.
        /// </summary>
        const int DEFAULT_CONTROL_HEIGHT = 21; // Высота по-умолчанию

        public TimeSpan Interval { get; set; }
        /// <summary>
        /// Keeps the picker's date and replaces only hours and minutes, so days and seconds of the
        /// assigned span are dropped, e.g. 1.02:15:40 becomes 02:15.
        /// </summary>
        public TimeSpan Value
        {
            get { return dtpTime.Value.TimeOfDay; }
            set 
            {
                dtpTime.Value = dtpTime.Value.Date
                    .AddHours(value.Hours)
                    .AddMinutes(value.Minutes);
            }
        }

        public int Hour { get { return dtpTime.Value.Hour; } }
        public int Minute { get { return dtpTime.Value.Minute; } }

        DateTime _lastValue = DateTime.MinValue;

        /// <summary>
        /// Handlers added here run after the snapping handler wired in InitializeComponent, so they
        /// read the already adjusted value.
        /// </summary>
        public event EventHandler ValueChanged
        {
            add { dtpTime.ValueChanged += value; }
            remove { dtpTime.ValueChanged -= value; }
        }

        #region .ctor()

        public SelectTime()
        {
            InitializeComponent();
            Interval = new TimeSpan(0, 30, 0);
            dtpTime.Value = DateTime.Today;
            
        }

        #endregion .ctor()

        #region Event Handlers

        protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
        {
            // Position and width go through as asked; height is forced to the default.
            base.SetBoundsCore(x, y, width, DEFAULT_CONTROL_HEIGHT, specified);
        }

        private void dtpTime_ValueChanged(object sender, EventArgs e)
        {
            //Выбранное значение не соответствует учитываемому минимальному интервалу - подгоняем.
            TimeSpan delta = dtpTime.Value - _lastValue;
            // A value off the Interval grid moves one Interval from the previous value in the
            // direction of change, e.g. 10:00 to 10:01 gives 10:30. Setting Value here re-enters
            // this handler.
            if (((dtpTime.Value.TimeOfDay.TotalMinutes % Interval.TotalMinutes) != 0))
            {
                // A jump of exactly +59 minutes is treated as a step down, e.g. 10:00 to 10:59
                // gives 09:30.
                if (delta.TotalMinutes == 59)
                    delta = -delta;

                //Если стали на Х минут позже округляем к большему и буфером нет учета минимального интервала
                dtpTime.Value = (delta.TotalMinutes > 0) ? _lastValue + Interval : _lastValue - Interval;
            }

            //Если перешли через сутки округляем влево или вправо
            if (Math.Abs(delta.TotalMinutes) > 60)
            {
                // A jump of more than an hour exactly between 23:00 and 01:00 lands on 00:00
                // instead. delta is the change before any snapping above.
                TimeSpan zeroT = new TimeSpan(1, 0, 0);
                TimeSpan twentyThreeT = new TimeSpan(23, 0, 0);
                if (_lastValue.TimeOfDay == twentyThreeT && dtpTime.Value.TimeOfDay == zeroT) { dtpTime.Value = dtpTime.Value.AddHours(-1); }
                if (_lastValue.TimeOfDay == zeroT && dtpTime.Value.TimeOfDay == twentyThreeT) { dtpTime.Value = dtpTime.Value.AddHours(1); }
            }
            // Stored after all corrections so the next change is measured from the adjusted value.
            _lastValue = dtpTime.Value;
        }

        #endregion Event Handlers
    }
}
