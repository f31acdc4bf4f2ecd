using System;
using System.Data;
using System.Collections.Generic;

namespace ARM
{
	/// <summary>
	/// Параметры получения архивов электросчетчиков
	/// </summary>
    public class ExtMeterParam : ICloneable
    {
        /// <summary>
        /// Создает экземпляр новой записи
        /// </summary>
        /// <param name="dm">Менеджер данных</param>
        public ExtMeterParam(DM dm)
        {
            Dm = dm;
        }

        #region Поля и свойства

        /// <summary>
        /// Идентификатор счетчика
        /// </summary>
        public int IdSchet;
        /// <summary>
        /// Идентификатор интерфейса
        /// </summary>
        public int IdPort;
        /// <summary>
        /// Тип опрошенных данных
        /// </summary>
        public int IdTable;
        /// <summary>
        /// Активен ли опрос
        /// </summary>
        public bool Active;
        /// <summary>
        /// Глубина опроса (в днях)
        /// </summary>
        public int Deep;
        public DM Dm;

        #endregion

        /// <summary>
        /// Присваивает полям класса значения из результирующей строки
        /// </summary>
        /// <param name="row">Результирующая строка запроса на выборку информации из БД</param>
        /// <returns>Успешно или нет произошло присваивание</returns>
        public bool SetFields(DataRow row)
        {
            try
            {
                IdSchet = Convert.ToInt32(row["idschet"]);
                IdPort = Convert.ToInt32(row["idport"]);
                // The direct casts require idtable, active and deep to come back as 16-bit
                // integers. Any other column type, or a null value, throws, and the row is then
                // skipped by the caller.
                IdTable = (short) row["idtable"];
                Active = (short) row["active"] == 1;
                Deep = (short) row["deep"];
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Статический метод получения параметров обмена по электросчетчикам для заданных портов
        /// </summary>
        /// <param name="dm">Менеджер данных активной конфигурации</param>
        /// <param name="portId">Идентификатор порта</param>
        /// <param name="meterId">Идентификатор счетчика</param>
        /// <returns>Возвращает список объектов ExtMeterParam для заданных счетчика и порта</returns>
        public static List<ExtMeterParam> GetParams(DM dm, int portId, int meterId)
        {
            List<ExtMeterParam> extparams = new List<ExtMeterParam>();

            // Returns the port-0 rows only when the meter has no rows of its own for portId;
            // otherwise it returns the port's own rows. The two branches never both yield rows, so
            // port-specific settings replace the general ones entirely rather than being merged
            // with them.
            var table = dm.ExecQryNE("select * from t_schetextparam where idPort=0 and idschet = {1} and not exists (select * from t_schetextparam where idPort={0} and idschet = {1})" +
                                     " union all " +
                                     " select * from t_schetextparam where idPort={0} and idschet = {1} and exists (select * from t_schetextparam where idPort={0} and idschet = {1})", portId, meterId);
            foreach (DataRow row in table.Rows)
            {
                ExtMeterParam param = new ExtMeterParam(dm);

                // A row that fails to convert is dropped silently, so the list can hold fewer
                // items than the table returned.
                if (param.SetFields(row))
                {
                    // Rows taken from port 0 are relabelled with the requested port, so a later
                    // CommitUpdate writes them as that port's own settings instead of changing the
                    // general ones.
                    param.IdPort = portId;
                    extparams.Add(param);
                }
            }
            return extparams;
        }

        /// <summary>
        /// Записывает значения полей записи в БД
        /// </summary>
        /// <returns>Успешно выполнена операция записи или нет</returns>
        public bool CommitUpdate()
        {
            try
            {
                // Deleting before inserting keeps at most one row per meter, port and data type.
                // Both statements are sent together in a single command string.
                Dm.ExecCommand(String.Format("delete from t_schetextparam where idschet = {0} and idport = {1} and idtable = {2}; ", IdSchet, IdPort, IdTable) +
                               //Запрос на вставку
                               String.Format(
                                   "insert into t_schetextparam (idschet, idtable, active, deep, idport) values ({0}, {1}, {2}, {3}, {4}); ",
                                   IdSchet, IdTable, Active ? 1 : 0, Deep, IdPort));
                return true;
            }
            catch
            {
                // Any database error is reported only as false; the exception itself is discarded.
                return false;
            }
        }

        #region ICloneable Members

        /// <summary>
        /// Создает объект запись, являющийся копией данной
        /// </summary>
        /// <returns>Клонированный объект</returns>
        public object Clone()
        {
            // The copy shares the same data manager instance as the original.
            return new ExtMeterParam(Dm)
                       {
                           Active = Active,
                           Deep = Deep,
                           IdPort = IdPort,
                           IdSchet = IdSchet,
                           IdTable = IdTable
                       };
        }

        #endregion
    }
}
