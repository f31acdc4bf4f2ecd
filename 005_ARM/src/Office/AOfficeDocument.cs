using System;
using System.Windows.Forms;
using System.IO;
using System.Text.RegularExpressions;

namespace Office
{
    /// <summary>
    /// Класс офисного документа.  Реализация выполнена шаблонным методом <see cref="http://www.dofactory.com/Patterns/PatternTemplate.aspx"/>
    /// </summary>
  public abstract class AOfficeDocument
  {        
      /// <summary>
      /// Последнее возникшее исключение или если нет ошибок то null.
      /// </summary>
    public Exception LastException;

    public string Template { get; protected set; }

    public string Name { get; protected set; }    
    public bool Opened { get; protected set; }

    #region Fabric methods ( Static methods )

    /// <summary>
    /// Установлен ли офисный документ в данной ОС.
    /// </summary>
    /// <returns>True - установлен</returns>
    public virtual bool IsInstalled()
    {
        try
        {
            LastException = null;
            Type officeType = Type.GetTypeFromProgID(GetAppId(), true); // May throw exception
            return officeType != null;
        }
        catch (Exception exception)
        {
            LastException = exception;
            return false;
        }
    }

    /// <summary>
    /// Создает пустой офисный документ.
    /// </summary>
    /// <returns>Если все создалось успешно то true иначе false (см. исключение)</returns>
    public bool Create()
    {
        return Create(null, 1);
    }

    /// <summary>
    /// Создает офисный документ.Шаблон.
    /// </summary>
    /// <param name="template">Шаблон документа.Если файла нету то пустой документ</param>
    /// <returns>Если все создалось успешно то true иначе false (см. исключение)</returns>
    public bool Create(string template)
    {
      return Create(template,1);
    }

        /// <summary>
        /// Возвращает экземпляр документа реализующий интерфейс ATableDocument и заполненый данными <paramref name="dg"/>
        /// </summary>
        /// <param name="dg"></param>
        /// <returns>Реализация интерфейса ATableDocument или null - если нету установленных документов</returns>
        public static AOfficeDocument GetInstance(DataGridView dg)
        {
            return dg != null ? new SimpleGrid(dg) : null;        
        }

        /// <summary>
        /// Возвращает соответствующую реализацию интерфейса ATableDocument или ATextDocument.
        /// </summary>
        /// <param name="fileName"> </param>
        /// <returns>Возвращает соответствующую реализацию интерфейса ATableDocument или ATextDocument - см. IsCorrectExt() или null если ни чего не найдено </returns>
        public static AOfficeDocument GetInstance(string fileName)
        {
            if (OOoCalc.IsCorrectExt(fileName))
            {
                return new OOoCalc();
            }
            if (MsExcel.IsCorrectExt(fileName))
            {
                return new MsExcel();
            }
            if (MsWord.IsCorrectExt(fileName))
            {
                return new MsWord();
            }
            return null;
        }        

        #endregion        

        /// <summary>
        /// Создает офисный документ.Шаблон.        
        /// </summary>
        /// <param name="template">Шаблон документа.Если файла нету то пустой документ</param>
        /// <param name="page">Колличество шаблонных информационных страниц.</param>
        /// <returns>Если все создалось успешно то true иначе false (см. исключение)</returns>
        public virtual bool Create(string template,int page)
        {
          try
          {
          LastException = null;
          Template = template; 

          if (!string.IsNullOrEmpty(template))
          {
            Name = Path.GetFileNameWithoutExtension(template);
          }
          else
          {
            Name = GetDefaultDocumentName();
            Template = Path.Combine(Path.GetTempPath(), Name + "." + GetDefaultTemplateExt());
          }          
          return true;
          }
          catch(Exception exception)
          {
              LastException = exception;
          }
          return false;
        }

        /// <summary>
        /// Закрывает создоваемый офисный документ без вывода на экран.
        /// </summary>
        public abstract void Release();

        /// <summary>
        /// Показывает созданый документ
        /// </summary>
        public abstract void Show();

        /// <summary>
        /// Сохраняет документ.
        /// </summary>
        /// <param name="outFile">Имя файла.Если тип файла отличается то документ конвертируется, перенос страницы символы "/r","/n","/r/n", начало файла (null или empty).</param>
        /// <returns>Если сохранилось то true. Если например не хрватает прав на запись то false.</returns>
        public virtual bool Save(string outFile)
        {
          if(string.IsNullOrEmpty(outFile))
            return false;

          try
          {
              // The old file is deleted first, so a failed save in a subclass leaves neither the
              // old nor the new file.
              if (File.Exists(outFile))
                  File.Delete(outFile);

              string dir = Path.GetDirectoryName(outFile);
              if (dir!=null && !Directory.Exists(dir))
                  Directory.CreateDirectory(dir);

              return true;
          }
          catch
          {
            return false;
          }        
        }

        /// <summary>
        /// Закрывает созданный документ. Полностью чистит память. После этой операции документ невозможно будет вывести на экран только с помощью команды Show().
        /// </summary>
        public abstract void Close();

        /// <summary>
        /// Закрывате приложение офиса.
        /// </summary>
        public abstract void Quit();      

    #region Abstracts
      /// <summary>
      ///  Найти и заменить. Вставка строки под найденным словом.
      /// </summary>
      /// <param name="findStr">Чего искать</param>
      /// <param name="objects">Что вставлять</param>
      /// <param name="mode"> </param>
      public abstract void Replace(string findStr, object[,] objects, InsertMode mode);

      /// <summary>
      /// Возвращает айди COM.
      /// </summary>
      /// <returns></returns>
      protected abstract string GetAppId();

      /// <summary>
      /// Возвращает раширение used template, вместе с точкой.
      /// </summary>
      /// <returns></returns>
      public abstract string GetDefaultTemplateExt();

      /// <summary>
      /// Возвращает раширение используемого документа, вместе с точкой.
      /// </summary>
      /// <returns></returns>
      public abstract string GetDefaultDocumentExt();
      
      /// <summary>
      /// Возвращает расширение used file, вместе с точкой.
      /// </summary>
      /// <returns></returns>
      public abstract string GetDefaultDocumentName();      

      /// <summary>
      /// Соединяет ячейки таблицы слева направо, сверху вниз. Для объединения ячеек используется текущий лист документа.
      /// </summary>
      /// <param name="topLeftRow">Верхняя левая строка.</param>
      /// <param name="topLeftCol">Верхний левый стобец.</param>
      /// <param name="bottomRightRow">Нижний правый стобец.</param>
      /// <param name="bottomRightCol">Нижний правый столбец.</param>
      public abstract void MergeCells(int topLeftRow, int topLeftCol, int bottomRightRow, int bottomRightCol);

      /// <summary>
      /// Распаивает ячейку.
      /// </summary>
      public abstract void Merge();
      #endregion

      public enum InsertMode
    {
        /// <summary>
        /// Нет вставки
        /// </summary>
        None,
        /// <summary>
        /// Вставка под.
        /// </summary>
        Down,
        /// <summary>
        /// Вставка справа.
        /// </summary>
        Right
    }
  }

  /// <summary>
  /// Класс офисного электронного документа.
  /// </summary>
  public abstract class ATableDocument : AOfficeDocument
  {
    /// <summary>
      /// Имя файла бекапа (резервной копии)
      /// </summary>
    protected const string defaultBackupSheetName = "_backup_";

      /// <summary>
      /// Имя файла по умолчанию
      /// </summary>
    private static readonly string defaultName = ARM.Properties.CommonResource.txtTable;          

    /// <summary>
    /// Tables start with calculation turned off while a sheet is hidden. Callers must clear this
    /// flag to keep it on.
    /// </summary>
    protected ATableDocument()
    {
        DisableCalculationsOnHide = true;
    }

    /// <summary>
    /// Имя используемого файла по умолчанию.
    /// </summary>
    /// <returns></returns>
    public override string GetDefaultDocumentName()
    {
        return defaultName;       
    }    

      /// <summary>
      /// Задает значение выбранной ячейки
      /// </summary>
      /// <param name="row">Строка начала вставки значений</param>
      /// <param name="col">Столбец начала вставки значений</param>
      /// <param name="objects">Вставляемые значения</param>
      /// <param name="insert"></param>
      /// <param name="setVal"> </param>
      public abstract void SetCellValue(int row, int col, object[,] objects, int insert, bool setVal);
      
      /// <summary>
      /// Задает значение выбранной ячейки
      /// </summary>
      public abstract void SetCellValue(int row, int col, object[,] objects, int insert);

    /// <summary>
    /// Задает значение выбранной ячейки
    /// </summary>
    /// <param name="row">Строка начала вставки значений</param>
    /// <param name="col">Столбец начала вставки значений</param>
    /// <param name="value">Задаваемое значение</param>
    public void SetCellValue(int row, int col, object[,] value)
    {
      SetCellValue(row, col, value, (int)InsertMode.None);
    }

    /// <summary>
    /// Задает значение выбранной ячейки
    /// </summary>
    /// <param name="row">Номер строки для записи</param>
    /// <param name="col">Номер столбца для записи</param>
    /// <param name="value">Значение для записи</param>
    public void SetCellValue(int row, int col, object value)
    {
        SetCellValue(row, col, new object[,] { { value } }, (int)InsertMode.None);        
    }      

    /// <summary>
    /// Удаляет в документе указанный диапозон.
    /// </summary>
    /// <param name="range">Диапозон, например А1:Е10</param>
    /// <param name="mode">Направление преобразование (Удаление вверх, удаление слева)</param>
    /// <returns>Если нет ошибок то true</returns>
    public abstract bool RemoveRange(string range, DeleteMode mode);

    /// <summary>
    /// Копирует диапазон
    /// </summary>
    /// <param name="range">Диапазон, который необходимо скопировать, например А10:Е10</param>
    /// <param name="cnt">Кол-во копирований, если меньше 1, то серым цветом подсвечивается для свидетельствования цены изменения</param>
    /// <param name="mode">Направление преобразования диапазона см. TypeOfConvertingCell</param>
    public abstract void CopyRange(string range, int cnt, InsertMode mode);

    /// <summary>
    /// Копирует диапазон
    /// </summary>
    /// <param name="range">Диапазон, который необходимо скопировать, например А10:Е10</param>
    /// <param name="cnt">Кол-во копирований, если меньше 1, то серым цветом подсвечивается для свидетельствования цены изменения</param>
    /// <param name="mode">Направление преобразования диапазона см. TypeOfConvertingCell</param>
    public abstract void CopyRange(int[] range, int cnt, InsertMode mode);    

    /// <summary>
    /// Возвращает буквенное имя столбца по его номеру.
    /// </summary>
    /// <param name="column">Номер столбца.</param>
    /// <returns>Имя столбца, пример: для номера 4 вернет D</returns>
    public static string Number2CollumnName(int column)
    {
      string columnString = "";
      decimal columnNumber = column;

      while (columnNumber > 0)
      {
        decimal currentLetterNumber = (columnNumber - 1) % 26;
        var currentLetter = (char)(currentLetterNumber + 65);
        columnString = currentLetter + columnString;
        columnNumber = (columnNumber - (currentLetterNumber + 1)) / 26;
      }

      return columnString;
    }


    /// <summary>
    /// Функция преобразоваия имя столбца в номер
    /// </summary>
    /// <param name="columnString">Имя столбца</param>
    /// <returns></returns>
    public static int CollumnName2Number(string columnString)
    {
      int column = 0;
      for (int i = 0; i < columnString.Length; i++)
      {
        column = column + (columnString.ToUpper()[i] - 64) * (int)Math.Pow(26, columnString.Length - (i + 1));
      }
      return column;
    }

      /// <summary>
      /// Диапазон "B3:D5" как { 2, 3, 4, 5 } (столбец, строка, столбец, строка); "J:J" - все строки, "3:5" - все столбцы.
      /// </summary>
      protected int[] ParseRange(string range)
      {
          string[] parts = range.Replace("$", "").Replace(" ", "").Split(':');
          string last = parts[parts.Length - 1];
          string c1 = Regex.Match(parts[0], "^[A-Za-z]*").Value, c2 = Regex.Match(last, "^[A-Za-z]*").Value;
          string r1 = Regex.Match(parts[0], @"\d*$").Value, r2 = Regex.Match(last, @"\d*$").Value;
          int[] used = GetLastUsedCellXY();
          return new[]
          {
              c1 == "" ? 1 : CollumnName2Number(c1), r1 == "" ? 1 : int.Parse(r1),
              c2 == "" ? used[0] : CollumnName2Number(c2), r2 == "" ? used[1] : int.Parse(r2)
          };
      }

      /// <summary>
      /// Создает резернвую копию диапазон
      /// </summary>
      /// <param name="range">Диапазон</param>
      public abstract void BackupRange(string range);

      /// <summary>
      /// Восстанавливает резервную копию диапазона
      /// </summary>
      /// <param name="ragne">Диапазон</param>
      public abstract void RestoreRange(string ragne);

      /// <summary>
      /// Ищет ячейки по указанному критерию
      /// </summary>
      /// <param name="searchString">Маркер поиска (Текст для поиска)</param>
      public abstract int[] SearchCell(string searchString);

      /// <summary>
      /// Очищает выбор
      /// </summary>
      public abstract void ClearSelection();

      /// <summary>
      /// Задает значение энного диапазона
      /// </summary>
      /// <param name="topleftrow">Начальная строка</param>
      /// <param name="topleftcol">Начальный столбец</param>
      /// <param name="bottomrightrow">Конечная строка</param>
      /// <param name="bottomrightrowcol">Конечный столбец</param>
      /// <param name="vals">Многомерный массив значений</param>
      public abstract void SetRangeValue(int topleftrow, int topleftcol, int bottomrightrow, int bottomrightrowcol, object[,] vals);

      /// <summary>
      /// Возвращает координату последней заполненной ячейки
      /// </summary>
      /// <returns>Координата вида: Ax Ay</returns>
      public abstract int[] GetLastUsedCellXY();

      /// <summary>
      /// Возвращает значение энного диапазона
      /// </summary>
      /// <param name="topleftcol">Начальный столбец</param>
      /// <param name="topleftrow">Начальная строка</param>
      /// <param name="bottomrightcol">Конечный столбец</param>
      /// <param name="bottomrightrow">Конечная строка</param>
      /// <returns>Многомерный массив</returns>
      public abstract object[,] GetRangeValues(int topleftcol, int topleftrow, int bottomrightcol, int bottomrightrow);

      /// <summary>
      /// Копирует указанную колонку и вставляет её слева
      /// </summary>
      /// <param name="index">Номер столбца</param>
      public abstract void CopyCol(int index);

    /// <summary>
    /// Отключает автоматический подсчет после скрытия листа Excel
    /// </summary>
    public bool DisableCalculationsOnHide { get; set; }

      /// <summary>
      /// Создает новый лист
      /// </summary>
      /// <param name="name">Имя листа</param>
      /// <param name="hidden">Скрыть</param>
      /// <returns>Созданный лист</returns>
      public abstract object CreateSheet(string name, bool hidden);

      /// <summary>
      /// Удаляет столбец
      /// </summary>
      /// <param name="findMarker">Искомое значение - если в ячейке искомое значение, то весь столбец будет удален</param>
      public abstract void RemoveColumn(string findMarker);

      /// <summary>
      /// Удаляет строку
      /// </summary>
      /// <param name="findMarker">Искомое значение - если в ячейке искомое значение, то вся строка будет удалена</param>
      public abstract void RemoveRow(string findMarker);

      /// <summary>
      /// Устанавливает числовой формат для ячейки
      /// </summary>
      /// <param name="row">Сток</param>
      /// <param name="col">Столбец</param>
      /// <param name="decPlaces">Кол-во знаков после запятой</param>
      public abstract void SetCellNumberFormat(int row, int col, int decPlaces);

      /// <summary>
      /// Устанавливает текстовое формат для ячейки
      /// </summary>
      /// <param name="row">Строка</param>
      /// <param name="col">Столбец</param>
      public abstract void SetCellTextFormat(int row, int col);

      /// <summary>
      /// Производит синхронную загрузку и выполнение макроса
      /// </summary>
      /// <param name="makroName">Путь к макросу внутри оболочки Excel в формате 'имя документа'!'имя макроса'</param>
      public abstract void ExecMacro(string makroName);

      /// <summary>
      /// Устанавливает заголовок для столбца
      /// </summary>
      /// <param name="header">Заголовок</param>
      /// <param name="col">Столбец</param>
      public abstract void SetColumnHeader(string header, int col);

      /// <summary>
      /// Открывает указанный лист.
      /// </summary>
      /// <param name="page">Лист, который необходимо открыть.</param>
      public abstract void OpenSheet(int page);

      /// <summary>
      /// Обводит границей ячейки строки со столбца 1 по столбец <paramref name="colCount"/>.
      /// </summary>
      /// <param name="row">Строка</param>
      /// <param name="colCount">Последний столбец</param>
      /// <param name="lineStyle">Тип линии Excel: 1 - xlContinuous, -4119 - xlDouble</param>
      public abstract void SetRangeBorder(int row, int colCount, int lineStyle);

      /// <summary>
      /// Закрашивает ячейку цветом (Color.Empty - без заливки).
      /// </summary>
      public abstract void SetCellColor(int row, int col, System.Drawing.Color color);

      /// <summary>
      /// Расширение шаблона нового формата (xlsx), без точки.
      /// </summary>
      public virtual string GetDefaultTemplateExtX()
      {
          return GetDefaultTemplateExt();
      }
    
    public enum DeleteMode
    { 
        /// <summary>
        /// Нет удаления
        /// </summary>
        None, 
        /// <summary>
        /// Удаляет строку и перемещает нижний диапазон вверх
        /// </summary>
        Up,
        /// <summary>
        /// Удаляет столбец
        /// </summary>
        Left 
    }

      /// <summary>
      /// Tries MsExcel first and then OOoCalc. It returns null when neither COM program is
      /// registered.
      /// </summary>
      public static ATableDocument GetInstance()
      {
          ATableDocument td = new MsExcel();
          if (!td.IsInstalled())
          {
              td = new OOoCalc();
              if (!td.IsInstalled())
                  td = null;
          }
          return td;
      }

  }

  /// <summary>
  /// Класс текстового электронного документа.  
  /// </summary>
  public abstract class ATextDocument:AOfficeDocument
  {
    /// <summary>
    /// Имя текстового файла по умолчанию.
    /// </summary>
    private static readonly string defaultName = ARM.Properties.CommonResource.txtDoc;

    /// <summary>
    /// Возвращает имя документа используемое по дефолту.
    /// </summary>
    /// <returns></returns>
    public override string GetDefaultDocumentName()
    {
        return defaultName;
    }

  }
}
