/*
 * Numbers database operations: the first block counts up from 101, and the t_Shina members restart
 * at 151.
 */
namespace ARM
{
    public enum SQL
    {
        sp_Shina_Insert= 101, sp_Shina_Update, sp_Shina_Delete,
        sp_TypeFiders_Insert, sp_TypeFiders_Update, sp_TypeFiders_Delete,
        sp_TypeSchet_Insert, sp_TypeSchet_Update, sp_TypeSchet_Delete,
        sp_GRCom_Insert, sp_GRCom_Update, sp_GRCom_Delete, sp_TypePort_Insert, sp_TypePort_Update, sp_TypePort_Delete, gr_Descr_Insert, gr_Descr_Update, gr_Descr_Delete,
        t_Objects_Insert, t_Objects_Update, t_Objects_Delete,
        t_Schet_Insert, t_Schet_Update,
        t_Schet_Mark_Delete, t_Schet_Delete,
        /// <summary>
        /// The explicit 151 leaves 126 to 150 unused, because the first block ends at
        /// t_Schet_Delete with 125.
        /// </summary>
        t_Shina_Insert = 151, t_Shina_Update, t_Shina_Delete
    };
}
