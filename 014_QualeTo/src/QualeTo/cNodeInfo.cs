using System;
using System.IO.Ports;

namespace QualeTo
{
	/// <summary>
	/// Информация о узле ПЛЦ-сети
	/// </summary>
	[Serializable]
	public class cNodeInfo
	{
		/// <summary>
		/// Серийный номер счетчика
		/// </summary>
		public ulong Serial
		{
			get {
				ulong ser;
				if (this.METER_NAME != null && this.METER_NAME.Length >= 8 && ulong.TryParse(this.METER_NAME.Substring(this.METER_NAME.Length-8), out ser))
					return ser;
				return 0;
			}
		}

		/// <summary>
		/// Название устройства в коллекторе - серийный номер счетчика, присвоенный производителем
		/// </summary>
		public string METER_NAME = null;
		/// <summary>
		/// Короткий адрес узла
		/// </summary>
		public int DEST_ADDR = 0;
		/// <summary>
		/// Серийный номер счетчика, сгененерированный ПЛЦ-коллектором
		/// </summary>
		public string EUI64 = null;
		/// <summary>
		/// Расстояние до коллектора
		/// </summary>
		public int HOPS = 0;
		/// <summary>
		/// Следующий адрес в маршруте
		/// </summary>
		public int NEXT_HOP = 0;
		/// <summary>
		/// Стоимость маршрута
		/// </summary>
		public int ROUTE_COST = 0;
		/// <summary>
		/// Самое слабое (шумное) звено
		/// </summary>
		public int WEAK_LINK = 0;
		/// <summary>
		/// Уровень усиления счетчика
		/// </summary>
		public int TX_GAIN = 0;
		/// <summary>
		/// Модуляция (BPSK/QPSK.. и т.д.)
		/// </summary>
		public eModulationType MOD_TYPE;
		/// <summary>
		/// Маска тональных полос
		/// </summary>
		public sbyte TONE_MAP = 0;
		/// <summary>
		/// Качество линии
		/// </summary>
		public int LQI = 0;
		/// <summary>
		/// Схема модуляции
		/// </summary>
		public eModulationScheme MOD_SCHEME;
        /// <summary>
        /// Добавлен в базу
        /// </summary>
        public bool Added = false;
        public DateTime? DateOfAdd = null;
        public DateTime? LastDataDate = null;
    }
}
