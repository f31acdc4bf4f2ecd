/*
 * Loads an exchange configuration from an XML file into static tables that other code reads by
 * identifier. Init walks the elements in document order and switches on the element name.
 * ConfData, FloatData, CmdInd, CmdKs and CmrchData become R_AllStruct entries in R_AllDataHT,
 * TOutKs goes to R_HtTOKs, TPGetList goes to R_InternalDataHTKs, and IdParamList goes to
 * R_IdParamListHTKs and R_IdParamArrList. StructArr, ArrParamList and ArrAddrList carry no parent
 * key, so each attaches to whatever record or group was read last, and element order in the file
 * matters. Nothing clears the tables, so Init is meant to run once before they are read.
 */
using System;
using System.Collections;
using System.Xml;

namespace ARM
{
	/// <summary>
	/// Структура дозволяє адресувати конфигураційні параметри
	/// </summary>
	public static class IndAddr
	{
		/// <summary>
		/// One parameter from a ConfData element. CanWrite is true only when the CanWrite attribute
		/// is exactly "1".
		/// </summary>
		public struct R_ConfigParamKsXml
		{
			public string IdName;		//Используеться для доступа к идентификатору 
			public string Addr1;
			public string Addr2;
			public string Addr3;
			public string Desc;
			public bool CanWrite;
		}

		/// <summary>
		/// One FloatData parameter. Length is 0 when the attribute is missing, because
		/// Convert.ToInt32 maps a null string to 0.
		/// </summary>
		public struct R_FloatParamKsXml
		{
			public string IdName;		//Используеться для доступа к идентификатору 
			public string Addr;
			public int Length;
			public string Desc;
			public bool CanWrite;
		}

		/// <summary>
		/// A command read from either CmdKs or CmrchData. Returns is always true for CmrchData; for
		/// CmdKs it is true only when the Retuns attribute equals "1".
		/// </summary>
		public struct R_CommandsKsXml
		{
			public string IdName;		//Используеться для доступа к идентификатору 
			public string IdAddr1;
			public string IdAddr2;
			public string IdAddr3;
			public string Desc;
			public bool Returns;		//Признак наличия обратных данных 
		}

		/// <summary>
		/// A CmdInd command; Returns is taken from the Retuns attribute in the same way as for
		/// CmdKs.
		/// </summary>
		public struct R_CommandsIndXml
		{
			public string IdName;		//Используеться для доступа к идентификатору 
			public string CharStr;
			public string ByteStr;
			public string OnChar;
			public string Desc;
			public bool Returns;		//Признак наличия обратных данных 
		}
		
		/// <summary>
		/// The value stored in R_AllDataHT for every record element. IdHT ("CP", "FP", "CM" or
		/// "CMind") tells which of CPdata, FPdata, CMdata and CMind this element filled. Init
		/// reuses a single instance, so the other three may still hold values from earlier elements
		/// and should not be read. DecodeList collects the StructArr items that follow the element.
		/// </summary>
		public struct R_AllStruct
		{
			//****************
			//Общие переменные
			public string IdIndex;
			public string IdHT;
			//Конфигурационные данные
			public R_ConfigParamKsXml CPdata;
			public R_FloatParamKsXml FPdata;
			//Команда кaскада
			public R_CommandsKsXml CMdata;
			//**************************
			//Независимая команда группы
			public R_CommandsIndXml CMind;
			public string Desc;
			public string Decode;
			public ArrayList DecodeList;
		}

		/// <summary>
		/// One StructArr entry. Init fills IdParam, TypeData, StrPoz and Step (Step comes from the
		/// lower-case step attribute); Value and TimeGet keep their defaults.
		/// </summary>
		public struct R_DecodeListStruct
		{
			public string IdParam;
			public string TypeData;
			public string StrPoz;
			public string Step;
			public string Value;
			public DateTime TimeGet;
		}

		/// <summary>
		/// A named timeout from a TOutKs element; Value is 0 when the attribute is missing.
		/// </summary>
		public struct R_TOutKsXml
		{
			public string IdName;
			public uint Value;
			public string Desc;
		}

		/// <summary>
		/// A TPGetList group keyed by TypeGet. Both lists start empty and grow as ArrParamList and
		/// ArrAddrList elements follow the group.
		/// </summary>
		public struct R_TPGetStruct
		{
			public string TypeGet;
			public string DataType;
			public string Desc;
			public ArrayList ArrParamList;
			public ArrayList ArrADDRList;
		}

		/// <summary>
		/// One ArrParamList entry. CSID_A to CSID_E come from attributes, CSID_F is always set to
		/// "255", and WRTo_Baza, Desk, _Value and _Timeget are not set by Init.
		/// </summary>
		public struct R_ArrParamStruct
		{
			public bool WRTo_Baza; //Признак записи в базу для данного параметра последний раз рез опр.
			public string DataId;
			public string TimeId;
			public int Day;
			public string CSID_A;
			public string CSID_B;
			public string CSID_C;
			public string CSID_D;
			public string CSID_E;
			public string CSID_F;
			public string Desk;
			//Значения прочитанные из счетчика
			public string _Value;
			public DateTime _Timeget;
		}

		/// <summary>
		/// One ArrAddrList entry; every field is copied as a raw attribute string without parsing.
		/// </summary>
		public struct R_ArrADDRStruct
		{
			public string IdADDR;
			public string A1;
			public string A2;
			public string Desk;
		}
		
		/// <summary>
		/// One IdParamList entry. Every numeric field goes through Convert.ToInt32, so a missing
		/// attribute gives 0 and a non-numeric one throws FormatException, which aborts Init.
		/// </summary>
		public struct R_IdparamStruct
		{
			public string IdName;
			public string TypeGet;
			public string GetInfo;
			public string ReturnId;
			public int TimeLife;
			public int IdParameter;
			public int Id_A;
			public int Id_B;
			public int Id_C;
			public int Id_D;
			public int Id_E;
			public int Id_F;
		}

		/// <summary>
		/// Record entries keyed by IdName. The same IdName appearing in any two record elements
		/// makes Hashtable.Add throw ArgumentException.
		/// </summary>
		public static Hashtable R_AllDataHT = new Hashtable();
		/// <summary>
		/// TPGetList groups keyed by TypeGet. They are held as boxed structs, so Init updates an
		/// entry by removing it and adding it again.
		/// </summary>
		public static Hashtable R_InternalDataHTKs = new Hashtable();
		/// <summary>
		/// IdParamList entries looked up by IdName; R_IdParamArrList holds the same entries in file
		/// order.
		/// </summary>
		public static Hashtable R_IdParamListHTKs = new Hashtable();
		public static ArrayList R_IdParamArrList = new ArrayList();
		/// <summary>
		/// Timeouts keyed by IdName. The table must contain TO_TimerThread, which Init reads after
		/// parsing.
		/// </summary>
		public static Hashtable R_HtTOKs = new Hashtable();
		public static uint TO_Thread;
		/// <summary>
		/// Filled from the KaskadTypeData, ConfigParam and FloatParam elements; each stays 0 when
		/// its attribute is missing.
		/// </summary>
		public static int R_NRepeat;
		public static int R_CP_MaxRead;
		public static int R_FP_MaxRead;
		public static int R_CP_MaxWrite;
		public static int R_FP_MaxWrite;

		/// <summary>
		/// Reads the file from start to end. A parse error or duplicate key propagates to the
		/// caller after the reader is closed, leaving the tables partly filled.
		/// </summary>
		public static void Init(string file)
		{
			// These locals are reused for every element of their kind. Each Hashtable.Add stores a
			// boxed copy, so later assignments do not change stored entries, but ArrayList fields
			// are references and stay shared.
			R_AllStruct All = new R_AllStruct();
			R_DecodeListStruct Decode = new R_DecodeListStruct();
			R_TOutKsXml TO_Struct = new R_TOutKsXml();
			R_ConfigParamKsXml CP_StructXml = new R_ConfigParamKsXml();
			R_FloatParamKsXml FP_StructXml = new R_FloatParamKsXml();
			R_CommandsKsXml CM_StructXml = new R_CommandsKsXml();
			R_CommandsIndXml CM_StructXmlInd = new R_CommandsIndXml();
			R_TPGetStruct TPGetList_StructXml = new R_TPGetStruct();
			R_ArrParamStruct ArrayParam_StructXml = new R_ArrParamStruct();
			R_ArrADDRStruct ArrayADDR_StructXml = new R_ArrADDRStruct();
			R_IdparamStruct IdParam_StructXml = new R_IdparamStruct();

			XmlTextReader reader = null;
			try
			{
				reader = new XmlTextReader(file);
				while (reader.Read())
				{					
					// Only start tags are handled. End tags, text and element names not listed
					// below are skipped.
					if (reader.NodeType == XmlNodeType.Element)
					{
						switch (reader.Name)
						{
							//Загальні параметри зв'язку з КД
							case "KaskadTypeData":
								R_NRepeat = Convert.ToInt32(reader.GetAttribute("Nrepeat"));
								break;
							case "ConfigParam":
								R_CP_MaxRead = Convert.ToInt32(reader.GetAttribute("MaxByteRead"));
								R_CP_MaxWrite = Convert.ToInt32(reader.GetAttribute("MaxByteWrite"));
								break;
							case "FloatParam":
								R_FP_MaxRead = Convert.ToInt32(reader.GetAttribute("MaxByteRead"));
								R_FP_MaxWrite = Convert.ToInt32(reader.GetAttribute("MaxByteWrite"));
								break;
							//=====================================================
							//Таймауты в процессе обмена между КД и преобразователем
							case "TOutKs":
								//Записываем наименование таймаута
								TO_Struct.IdName = reader.GetAttribute("IdName");
								TO_Struct.Value = Convert.ToUInt32(reader.GetAttribute("Value"));
								TO_Struct.Desc = reader.GetAttribute("Desc");
								R_HtTOKs.Add(TO_Struct.IdName, TO_Struct);
								break;
							//=====================================================
							//Данные конфигурации Кинематографического каскада
							case "ConfData":
								//Записываем наименование параметра конфигурации
								CP_StructXml.IdName = reader.GetAttribute("IdName");
								CP_StructXml.Addr1 = reader.GetAttribute("Addr1");
								CP_StructXml.Addr2 = reader.GetAttribute("Addr2");
								CP_StructXml.Addr3 = reader.GetAttribute("Addr3");
								CP_StructXml.Desc = reader.GetAttribute("Desc");
								// Any value other than exactly "1", including a missing attribute,
								// gives false.
								if (reader.GetAttribute("CanWrite") == "1")
									CP_StructXml.CanWrite = true;
								else
									CP_StructXml.CanWrite = false;
								// Each record gets a fresh DecodeList, so the StructArr entries
								// that follow attach only to this record.
								All.Decode = reader.GetAttribute("Decode");
								All.DecodeList = new ArrayList();
								All.IdIndex	= CP_StructXml.IdName;
								All.IdHT = "CP";
								All.CPdata = CP_StructXml;
								R_AllDataHT.Add(All.IdIndex, All);
								break;						
							//Данные конфигурации Дробных величин Кинематографического каскада
							case "FloatData":
								//Записываем наименование параметра конфигурации
								FP_StructXml.IdName	= reader.GetAttribute("IdName");
								FP_StructXml.Addr = reader.GetAttribute("Addr");
								FP_StructXml.Length = Convert.ToInt32(reader.GetAttribute("Length"));
								FP_StructXml.Desc = reader.GetAttribute("Desc");
								if (reader.GetAttribute("CanWrite") == "1")
									FP_StructXml.CanWrite = true;
								else
									FP_StructXml.CanWrite = false;
								All.Decode = reader.GetAttribute("Decode");
								All.DecodeList = new ArrayList();
								All.IdIndex	= FP_StructXml.IdName;
								All.IdHT = "FP";
								All.FPdata = FP_StructXml;
								R_AllDataHT.Add(All.IdIndex, All);
								break;
							//=====================================================
							//Группа незвязанных друг с другом команд
							case "CmdInd":
								CM_StructXmlInd.IdName = reader.GetAttribute("IdName");
								CM_StructXmlInd.CharStr = reader.GetAttribute("CharStr");
								CM_StructXmlInd.ByteStr = reader.GetAttribute("ByteStr");
								CM_StructXmlInd.OnChar = reader.GetAttribute("OnChar");
								CM_StructXmlInd.Desc = reader.GetAttribute("Desc");
								if (reader.GetAttribute("Retuns") == "1")
									CM_StructXmlInd.Returns = true;
								else
									CM_StructXmlInd.Returns = false;
								All.Decode = reader.GetAttribute("Decode");
								All.DecodeList = new ArrayList();
								All.IdIndex	= CM_StructXmlInd.IdName;
								All.IdHT = "CMind";
								All.CMind = CM_StructXmlInd;
								R_AllDataHT.Add(All.IdIndex, All);
								break;
							//=====================================================
							//Команды Простая каскадная команда
							case "CmdKs":
								//Записываем наименование команды
								CM_StructXml.IdName = reader.GetAttribute("IdName");
								CM_StructXml.IdAddr1 = reader.GetAttribute("IdAddr1");
								CM_StructXml.IdAddr2 = reader.GetAttribute("IdAddr2");
								CM_StructXml.IdAddr3 = reader.GetAttribute("IdAddr3");
								CM_StructXml.Desc = reader.GetAttribute("Desc");
								if (reader.GetAttribute("Retuns") == "1")
									CM_StructXml.Returns = true;
								else
									CM_StructXml.Returns = false;
								All.Decode = reader.GetAttribute("Decode");
								All.DecodeList = new ArrayList();
								All.IdIndex	= CM_StructXml.IdName;
								All.IdHT = "CM";
								All.CMdata = CM_StructXml;
								R_AllDataHT.Add(All.IdIndex, All);
								break;
							//=====================================================
							//Команды для прямого накопления
							case "CmrchData":
								//Записываем наименование команды
								CM_StructXml.IdName = reader.GetAttribute("IdName");
								CM_StructXml.IdAddr1 = reader.GetAttribute("IdAddr1");
								CM_StructXml.IdAddr2 = reader.GetAttribute("IdAddr2");
								CM_StructXml.IdAddr3 = reader.GetAttribute("IdAddr3");
								CM_StructXml.Desc = reader.GetAttribute("Desc");
								// CmrchData differs from CmdKs only in forcing Returns to true;
								// both are stored with IdHT "CM".
								CM_StructXml.Returns = true;
								All.Decode = reader.GetAttribute("Decode");
								All.DecodeList = new ArrayList();
								All.IdIndex	= CM_StructXml.IdName;
								All.IdHT = "CM";
								All.CMdata = CM_StructXml;
								R_AllDataHT.Add(All.IdIndex, All);
								break;
							//=====================================================
							//Данные для расшифровки
							case "StructArr":
								Decode.IdParam = reader.GetAttribute("IdParam");
								Decode.TypeData = reader.GetAttribute("TypeData");
								Decode.StrPoz = reader.GetAttribute("StrPoz");
								Decode.Step = reader.GetAttribute("step");
								// All.IdIndex still names the last record element read, so this
								// StructArr joins that record. If no record element came first,
								// IdIndex is null and the Hashtable indexer throws
								// ArgumentNullException.
								All = (R_AllStruct)R_AllDataHT[All.IdIndex];
								All.DecodeList.Add(Decode);
								// Remove then Add replaces the boxed entry with the current All;
								// calling Add alone would throw on the existing key.
								R_AllDataHT.Remove(All.IdIndex);
								R_AllDataHT.Add(All.IdIndex, All);
								break;
							//=====================================================
							//Данные формирования
							case "TPGetList":
								TPGetList_StructXml.TypeGet = reader.GetAttribute("TypeGet");
								TPGetList_StructXml.DataType = reader.GetAttribute("DataType");
								TPGetList_StructXml.Desc = reader.GetAttribute("Desc");
								TPGetList_StructXml.ArrParamList = new ArrayList();
								TPGetList_StructXml.ArrADDRList = new ArrayList();
								// Starts a group. Following ArrParamList and ArrAddrList elements
								// find it through TPGetList_StructXml.TypeGet, which keeps this
								// key until the next TPGetList.
								R_InternalDataHTKs.Add(TPGetList_StructXml.TypeGet, TPGetList_StructXml);
								break;
							case "ArrParamList":
								ArrayParam_StructXml.DataId = reader.GetAttribute("DataId");
								ArrayParam_StructXml.TimeId = reader.GetAttribute("TimeId");
								ArrayParam_StructXml.Day = Convert.ToInt32(reader.GetAttribute("Day"));
								ArrayParam_StructXml.CSID_A = reader.GetAttribute("CSID_A");
								ArrayParam_StructXml.CSID_B = reader.GetAttribute("CSID_B");
								ArrayParam_StructXml.CSID_C = reader.GetAttribute("CSID_C");
								ArrayParam_StructXml.CSID_D = reader.GetAttribute("CSID_D");
								ArrayParam_StructXml.CSID_E = reader.GetAttribute("CSID_E");
								// CSID_F is fixed here and never read from the file.
								ArrayParam_StructXml.CSID_F = "255";
								// Looks up the group started by the last TPGetList. If none came
								// first, TypeGet is null and the lookup throws
								// ArgumentNullException.
								TPGetList_StructXml = (R_TPGetStruct)R_InternalDataHTKs[TPGetList_StructXml.TypeGet];
								TPGetList_StructXml.ArrParamList.Add(ArrayParam_StructXml);
								R_InternalDataHTKs.Remove(TPGetList_StructXml.TypeGet);
								R_InternalDataHTKs.Add(TPGetList_StructXml.TypeGet, TPGetList_StructXml);
								break;
							case "ArrAddrList":
								ArrayADDR_StructXml.IdADDR = reader.GetAttribute("IdADDR");
								ArrayADDR_StructXml.A1 = reader.GetAttribute("A1");
								ArrayADDR_StructXml.A2 = reader.GetAttribute("A2");
								ArrayADDR_StructXml.Desk = reader.GetAttribute("Desk");
								TPGetList_StructXml = (R_TPGetStruct)R_InternalDataHTKs[TPGetList_StructXml.TypeGet];
								TPGetList_StructXml.ArrADDRList.Add(ArrayADDR_StructXml);
								R_InternalDataHTKs.Remove(TPGetList_StructXml.TypeGet);
								R_InternalDataHTKs.Add(TPGetList_StructXml.TypeGet, TPGetList_StructXml);
								break;
							case "IdParamList":
								IdParam_StructXml.IdName = reader.GetAttribute("IdName");
								IdParam_StructXml.TypeGet = reader.GetAttribute("TypeGet");
								IdParam_StructXml.GetInfo = reader.GetAttribute("GetInfo");
								IdParam_StructXml.ReturnId = reader.GetAttribute("ReturnId");
								IdParam_StructXml.TimeLife = Convert.ToInt32(reader.GetAttribute("TimeLife"));
								IdParam_StructXml.IdParameter = Convert.ToInt32(reader.GetAttribute("IdParameter"));
								IdParam_StructXml.Id_A = Convert.ToInt32(reader.GetAttribute("Id_A"));
								IdParam_StructXml.Id_B = Convert.ToInt32(reader.GetAttribute("Id_B"));
								IdParam_StructXml.Id_C = Convert.ToInt32(reader.GetAttribute("Id_C"));
								IdParam_StructXml.Id_D = Convert.ToInt32(reader.GetAttribute("Id_D"));
								IdParam_StructXml.Id_E = Convert.ToInt32(reader.GetAttribute("Id_E"));
								IdParam_StructXml.Id_F = Convert.ToInt32(reader.GetAttribute("Id_F"));
								R_IdParamListHTKs.Add(IdParam_StructXml.IdName, IdParam_StructXml);
								// The same entry is kept in file order. A duplicate IdName has
								// already thrown on the line above, so it never reaches this list.
								R_IdParamArrList.Add(IdParam_StructXml);
								break;
						}
					}
				}
			}
			finally
			{
				reader.Close();
			}
			// Requires a TOutKs element with IdName TO_TimerThread. Without it the indexer returns
			// null and unboxing throws NullReferenceException. Example: Value="500" gives
			// TO_Thread 500.
			TO_Thread = ((R_TOutKsXml)R_HtTOKs["TO_TimerThread"]).Value;
		}
	}
}
