using ARM.Properties;

namespace ARM
{
    /// <summary>The layouts (ms_maket), to choose the template of a bill, act or letter of the counterparty card.</summary>
    public class VocTemplateSel : Vocab
    {
        public VocTemplateSel(bool ReadOnly, bool Choose) : base(ReadOnly, Choose)
        {
            Text = CommonResource.cTemplates;
            SelectStr = "select idmaket, maketname from ms_maket order by maketname";
            TblName = "ms_maket";
            KeyField = "idmaket";
            Fields = new[] { CommonResource.cName };
        }
    }

    /// <summary>
    /// The companies (ibs_company) of a role (typecomp: 1 supplier, 2 network operator) with their
    /// descriptions; companies lists the ids shown ("0": all).
    /// </summary>
    public class VocCompanySel : Vocab
    {
        public VocCompanySel(bool ReadOnly, bool Choose, int typeComp, string companies) : base(ReadOnly, Choose)
        {
            Text = CommonResource.mnFirma;
            SelectStr = "select idcomp, namecomp, descr from ibs_company where typecomp = " + typeComp
                + (MainVar.FindInList(companies, "0") ? "" : " and idcomp in (" + companies + ")") + " order by namecomp";
            TblName = "ibs_company";
            KeyField = "idcomp";
            Fields = new[] { CommonResource.cName, CommonResource.cDopInfo };
        }
    }

    /// <summary>The managers of the counterparties (ibs_manager).</summary>
    public class VocIBSManager : Vocab
    {
        public VocIBSManager(bool ReadOnly, bool Choose) : base(ReadOnly, Choose)
        {
            Text = CommonResource.colManager;
            SelectStr = "select idmanager, fio, phone, email from ibs_manager order by fio";
            TblName = "ibs_manager";
            KeyField = "idmanager";
            Fields = new[] { CommonResource.colManager, CommonResource.txtTelefon, CommonResource.txtEmail };
        }
    }
}
