using ARM.Properties;

namespace ARM
{
    /// <summary>The current meters (t_schet) with their feeders, to choose one for a scheme element.</summary>
    public class VocSchet : Vocab
    {
        public VocSchet(bool Choose) : base(true, Choose)
        {
            Text = CommonResource.cMeter;
            SelectStr = "select s.idschet, f.namefider, s.serial from t_schet s join t_fiders f on f.idfiders = s.idfiders where s.dt_end is null order by f.namefider, s.serial";
            TblName = "t_schet";
            KeyField = "idschet";
            Fields = new[] { CommonResource.cFider, CommonResource.lblSerial };
        }
    }

    /// <summary>The switches of the schemes (t_switch): name and state (0 off, 1 on).</summary>
    public class VocSwitch : Vocab
    {
        public VocSwitch(bool ReadOnly, bool Choose) : base(ReadOnly, Choose)
        {
            Text = CommonResource.cSwitch;
            SelectStr = "select sw_id, sw_name, sw_state from t_switch order by sw_name";
            TblName = "t_switch";
            KeyField = "sw_id";
            InsStr = "insert into t_switch (sw_id, sw_name, sw_state) values ({0}, '{1}', cast(coalesce(nullif('{2}', ''), '1') as integer))";
            UpdStr = "update t_switch set sw_name = '{1}', sw_state = cast(coalesce(nullif('{2}', ''), '1') as integer) where sw_id = {3}";
            DelStr = "delete from t_switch where sw_id = {0}";
            Fields = new[] { CommonResource.lblName, CommonResource.lblState };
        }
    }

    /// <summary>The feeders (t_fiders) of a resource type (eType; 0 all, a feeder of type 0 counts as 1).</summary>
    public class VocFider : Vocab
    {
        public VocFider(bool Choose, int eType) : base(true, Choose)
        {
            Text = CommonResource.cFider;
            SelectStr = "select idfiders, namefider from t_fiders" + (eType > 0 ? " where coalesce(nullif(etype, 0), 1) = " + eType : "") + " order by namefider";
            TblName = "t_fiders";
            KeyField = "idfiders";
            Fields = new[] { CommonResource.lblName };
        }
    }

    /// <summary>The groups of feeders (gr_descr), to choose one for a scheme element.</summary>
    public class VocGroups : Vocab
    {
        public VocGroups() : base(true, true)
        {
            Text = CommonResource.cGroup;
            SelectStr = "select idgr, namegr from gr_descr order by namegr";
            TblName = "gr_descr";
            KeyField = "idgr";
            Fields = new[] { CommonResource.lblName };
        }
    }
}
