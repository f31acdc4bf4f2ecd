using ARM.Properties;

namespace ARM
{
    /// <summary>
    /// The dictionary of the transformers of one kind (sp_trans.transtype: 1 power, 2 voltage): the
    /// name, the type designation (parameter SH, which the balance report shows beside a substation)
    /// and the rated value (parameter NOM: the power in kVA, or the voltage ratio). A power
    /// transformer is given to a feeder by its node parameter ACC_TRANS_POWER (a voltage one by
    /// ACC_TRANS_VOLT).
    /// </summary>
    public class VocTrans : Vocab
    {
        public VocTrans(DM dm, int transType) : base(false, false)
        {
            VocDM = dm;
            Text = transType == 1 ? CommonResource.vocTransPower : CommonResource.vocTransVolt;
            TblName = "sp_trans";
            KeyField = "idtrans";
            SelectStr = "select t.idtrans, t.nametrans, (select min(p.paramval) from sp_transparam p where p.idtrans = t.idtrans and p.paramdenom = 'SH') as sh, "
                + "(select min(p.paramval) from sp_transparam p where p.idtrans = t.idtrans and p.paramdenom = 'NOM') as nom from sp_trans t where t.transtype = " + transType + " order by t.nametrans";
            Fields = new[] { CommonResource.cName, CommonResource.lblTransType, transType == 1 ? CommonResource.lblTransPowerNom : CommonResource.lblTransVoltNom };
            InsStr = "insert into sp_trans (idtrans, transtype, nametrans) values ({0}, " + transType + ", '{1}'); "
                + "insert into sp_transparam (idtrans, paramdenom, paramval) values ({0}, 'SH', '{2}'); insert into sp_transparam (idtrans, paramdenom, paramval) values ({0}, 'NOM', '{3}')";
            UpdStr = "update sp_trans set nametrans = '{1}' where idtrans = {4}; delete from sp_transparam where idtrans = {4} and paramdenom in ('SH', 'NOM'); "
                + "insert into sp_transparam (idtrans, paramdenom, paramval) values ({4}, 'SH', '{2}'); insert into sp_transparam (idtrans, paramdenom, paramval) values ({4}, 'NOM', '{3}')";
            DelStr = "delete from sp_transparam where idtrans = {0}; delete from sp_trans where idtrans = {0}";
        }

        public override void LoadFormParam()
        {
            MainVar.SetFormConfigParam(this, "VocTrans");
        }

        public override void SaveFormParam()
        {
            MainVar.SaveFormParamInConfig(this, "VocTrans");
        }
    }
}
