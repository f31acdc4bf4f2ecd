namespace Protocols2.IEC10x
{
    using ARM.Properties;
    using System;
    using System.Collections.Generic;

    public class IObject
    {
        private const int IOA_SIZE = 3;
        private byte[] ioa;
        public byte[] Ioa
        {
            get { return ioa; }
            set
            {
                ioa = value;
                // The three bytes are little-endian, so bytes 0x01, 0x02, 0x00 give 1 + 512 = 513.
                // Assigning an array shorter than three bytes throws here.
                int ioaI = Ioa[0] + (Ioa[1] * 0x100) + (Ioa[2] * 0x10000);
                IoaString = ioaI.ToString();
            }
        }
        /// <summary>
        /// Строчное отображение ioa
        /// </summary>
        public string IoaString
        {
            get; private set;
        }
        public object[] Value;
        public DateTime Date;
        public IObject()
        {
            // Setting the property rather than the field also fills IoaString, which reads "0" for
            // the zeroed default.
            Ioa = new byte[IOA_SIZE];
            Date = DateTime.Now;
        }
    }

    /// <summary>
    /// Объект, содержащий все данные для запроса по протоколу IEC 60870 104
    /// </summary>
    public class RequestObject : IObject
    {
        private AsduType requestType = AsduType.C_CI_NA_1;
        public ARM.DM DataModule;
        /// <summary>
        /// Время последнего обращения
        /// </summary>
        public DateTime LastRequest = DateTime.MinValue;
        /// <summary>
        /// Время через которое повторять запрос
        /// </summary>
        public TimeSpan Interval = new TimeSpan(0, 30, 0);
        public bool Active { get; set; }
        public bool Enabled { get; set; }
        public AsduType RequestType
        {
            get { return requestType; }
            set { requestType = value; }
        }

        public int SignalId;
        /// <summary>
        /// Задержка между запросом
        /// </summary>
        public TimeSpan Delay = new TimeSpan(1000);
        /// <summary>
        /// родитель
        /// </summary>
        public List<RequestObject> Parent { get; set; }
        /// <summary>
        /// Запрос активности
        /// </summary>
        public bool NetworkTest { get; private set; }

        /// <summary>
        /// конструктор для обмена по умолчанию
        /// </summary>
        public RequestObject()
        {
            // The parameterless constructor builds the link test: no ASDU type, a 30-second
            // interval and LastRequest set to now, so the first test waits a full interval.
            Date = DateTime.Now;
            Value = new object[1];
            this.requestType = AsduType.NONE;
            this.NetworkTest = true;
            Interval = new TimeSpan(0, 0, 30);
            this.LastRequest = DateTime.Now;
            Enabled = true;
        }
        /// <summary>
        /// конструктор объекта для отправки пользовательской команды
        /// </summary>
        /// <param name="uc"></param>
        /// <param name="parDt"></param>
        /// <param name="ioaBytes"></param>
        public RequestObject(UserClass uc, DateTime parDt, byte[] ioaBytes)
        {
            Value = new object[1];
            Value[0] = uc;
            this.Date = parDt;
            this.Ioa = ioaBytes;
            Enabled = true;
            NetworkTest = false;
            this.requestType = AsduType.C_CI_NA_1;
        }
        /// <summary>
        /// конструктор объекта для отправки объекта команды комбинированной передчачи адреcов
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="parDt"></param>
        /// <param name="ioaBytes"></param>
        public RequestObject(AsduCmd cmd, DateTime parDt, byte[] ioaBytes)
        {
            Value = new object[1];
            Value[0] = cmd;
            this.Date = parDt;
            this.Ioa = ioaBytes;
            Enabled = true;
            NetworkTest = false;
            this.requestType = AsduType.C_AS_TB_1;
        }

        /// <summary>
        /// Single and double commands get zero interval and delay so they are due on the next
        /// check; other types keep the 30-minute default.
        /// </summary>
        public RequestObject(AsduType at, byte[] ioaBytes, DateTime date, object val)
        {
            if (at == AsduType.C_DC_NA_1
                || at == AsduType.C_SC_NA_1)
            {
                Interval = new TimeSpan(0);
                Delay = new TimeSpan(0);
            }
            Value = new object[1];
            Value[0] = val;
            this.Date = date;
            this.Ioa = ioaBytes;
            Enabled = true;
            NetworkTest = false;
            this.requestType = at;
        }

        public override string ToString()
        {
            // Link tests print the current time instead of their stored Date.
            if (NetworkTest)
            {
                return CommonResource.cTestNetworkDate + " [" + DateTime.Now + "]";
            }
            else
            {
                //достаем ioa из байтового массива(3 байта) в целое число
                int ioa2 = Ioa[0] +
                    (Ioa[1] * 0x100) +
                    (Ioa[2] * 0x10000);
                //формируем строку 
                string returnString = ASDU.AsduTypeToString(this.requestType, Value[0]) +
                    ". " + CommonResource.cDate + " [" + Date + "]. IOA [" + ioa2 + "]";
                // Only single and double commands append their value, because for other types
                // Value holds a command object already described by AsduTypeToString.
                if (this.requestType == AsduType.C_DC_NA_1 ||
                    this.requestType == AsduType.C_SC_NA_1)
                {
                    returnString += ". " + CommonResource.cValue + " [" + Value[0] + "]";
                }
                return returnString;
            }
        }
        /// <summary>
        /// обновляем время последнего обновления и удаляем запрос из очереди если это выходной сигнал.
        /// </summary>
        public void OnSuccess()
        {
            //обновляем время последнего обновления
            LastRequest = DateTime.Now;
            // Output commands are one-shot: after a success they are disabled and removed, so
            // Parent must be set for them or this throws. Calling it while iterating Parent would
            // break that enumeration.
            if (requestType == AsduType.C_DC_NA_1 ||
                requestType == AsduType.C_SC_NA_1)
            {
                //деактивируем выходной сигнал
                Enabled = false;
                //удаляем выходной сигнал из очереди
                Parent.Remove(this);
            }
        }
        /// <summary>
        /// пора ли запускать?
        /// </summary>
        /// <returns></returns>
        public bool TimeToRun(DateTime lastReadTime)
        {
            // если выключен, то не работаем
            if (Enabled == false) { return false; }

            // A link test is skipped while data has been read within the last interval, since
            // recent traffic already shows the link is up.
            if (NetworkTest
                && (lastReadTime + Interval) > DateTime.Now) { return false; }

            // With a zero interval this is true as soon as the clock moves past LastRequest, so
            // output commands run every cycle until OnSuccess removes them.
            if (LastRequest + Interval < DateTime.Now)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }//RequestObject
}// namespace
