using System;

namespace QualeTo
{
	/// <summary>
	/// структура для запроса данных
	/// </summary>
	[Serializable]
	public class cGetData
	{
		public ulong mSerial = 0;		// serial number
		public byte mType = 0;		// тип(номер) параметра, второй байт OBIS
		public DateTime dtStart;		// начальная дата (профили и события)
		public DateTime dtEnd;		// конечная дата
		public sbyte dr = 0;		// daily (0) или monthly (-1)
		public object value=null;		// параметры для получения данных
	}

	/// <summary>
	/// структура для записи
	/// </summary>
	[Serializable]
	public class cSetData
	{
		public ulong mSerial = 0;		// serial number
		public byte mType = 0;		// тип(номер) параметра, второй байт OBIS
		public object value=null;		// параметры для получения данных
	}

	[Serializable]
	public class cGetFile
	{
		public string fileName=null;
		public string pwd=null;
		public int? fromB=null;
		public int? fromE=null;
		public bool useZip = true;

		public string FilePathOrMask => fileName;
	}
}
