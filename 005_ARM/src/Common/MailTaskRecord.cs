using System;
using System.Collections.Generic;
using ESignLib;

using ARM;

namespace Common
{
	/// <summary>
	/// Settings for one mailing task: which layout, template, transport and feeders to use, and how
	/// numbers, dates, units and empty values are written in the output.
	/// </summary>
	public struct MailTaskRecord
	{
            public DateTime ReportTime;
            public UPPDManualStep UPPDManualStep;
            /// <summary>
            /// Список присоединений для почтовой задачи. 
            /// Если оставить его равным NULL - то выбирая все (a.f. - b.end IS NULL) фидера, описанные по модулю @Data.Maket (как было последние несколько версий).
            /// </summary>
            public List<int> FidersList;
            public string MaketName;
            public string Template;
            public bool IsSql;
            public int IdSession;
            public int TaskId;
            public string TaskName;
            /// <summary>
            /// ссылка на макет.
            /// </summary>
            public int MaketId;
            public int TransportId;
            public bool IsActive;
            public TransferDirections Direct;
            /// <summary>
            /// Наименование файла (если это файл) или имя файла в архиве.
            /// </summary>
            public string FileMask;
            /// <summary>
            /// Объект электросети.
            /// </summary>
            public string ObjectId;
            public int SortNum;
            public bool UseKoef;
            public bool SendFullDataOnly;
            /// <summary>
            /// Исключить строку для <tt>READ_TYPE=4950 READ_INDEX=HH</tt>.
            /// </summary>
            public bool Without4950HH;
            /// <summary>
            /// Формат 162.
            /// </summary>
            public bool FinalColon;
            public bool FinalCR;
            public EnergyUnits EnergyUnit;
            public bool UseLoss;
            public bool LossOnly;
            public string DateMask;
            /// <summary>
            /// The separator character written between the integer and fractional parts of numbers.
            /// </summary>
            public char DecimalSeparator;
            /// <summary>
            /// ZeroValue and NullValue are the text written for zero and for missing values.
            /// </summary>
            public string ZeroValue;
            public string NullValue;
            public bool IsForecast;
            public bool DisablePokazRecalc;
            public int TextEncoding;
            public ERoundType RoundingType;
            /// <summary>
            /// RoundingPlace works together with RoundingType to set how output numbers are
            /// rounded.
            /// </summary>
            public int RoundingPlace;
            public string NumberMask;
            public DirectionMask DrMask;
            public SQuadrant QuadrantMask;
            public int SourceType;
            public bool RawIdAsGroupId;
            public string EmailAddressList;
            public string EmailSubject;
            public string EmailBodyText;
            public bool UseESign;
            public int ESignId;
            public bool ConvertToPDF;

            //Визард отчетов
            public bool UseTemplateParser;
            public string SelectNodeDenom;
            public string SendingNodeDenom;
            public string EmailParamDenom;
            public bool RevertDr;
            public bool AutoCompensation;
            public bool IsManual;

            /// <summary>
            /// Only null counts as "no template". An empty string still reports a template.
            /// </summary>
            public bool HasTemplate { get { return Template != null; } }
	}
}
