/*
 * A selection dialog: the caller fills the public lists, shows the form, and after OK reads back
 * the ids the user checked. Load builds the check lists, in style 1 from a query of quality
 * parameters shown twice (text and graphic pages) and in style 2 from the caller's names and ids
 * on one page, pre-checking ids already selected. The Save click rebuilds the selection lists by
 * mapping each checked item's text back to its id. AllIDParams and the name lists are kept
 * parallel by index, which is what makes that mapping work.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using ARM;

namespace ARM.Common
{
    public partial class ChannelsMultiParam : System.Windows.Forms.Form
    {
        DM dm;
        int FormStyle; // 1 - выборка с группировкой, 2 - выбор ТУ для отображения

        /// <summary>
        /// Ids checked on the text page in style 1; read at load to pre-check items and replaced on
        /// save.
        /// </summary>
        public List<int> sSelQualityParams = new List<int>();
        /// <summary>
        /// Ids checked on the graphic page in style 1, handled the same way.
        /// </summary>
        public List<int> sSelQualityParamsGr = new List<int>();
        /// <summary>
        /// Style 2 selection, as ids taken from sSelFidersList.
        /// </summary>
        public List<int> sSelQualityGrFiders = new List<int>();
        /// <summary>
        /// Must be parallel with sSelFidersList, so the name at i pairs with the id at i; Load
        /// walks them up to this list's count.
        /// </summary>
        public List<string> sSelFidersNameList = new List<string>();
        public List<int> sSelFidersList = new List<int>();

        List<string> AllNameParams = new List<string>(); // список наименований выбранных для вывода параметров
        /// <summary>
        /// Holds ids in the same order as the list items, and in style 1 in the same order as
        /// AllNameParams.
        /// </summary>
        List<int> AllIDParams = new List<int>();
        System.Data.DataSet ds = new System.Data.DataSet();


        public ChannelsMultiParam(DM _dm, int _FormStyle)
        {
            InitializeComponent();
            dm = _dm;
            FormStyle = _FormStyle;
        }
        private void ChannelsMultiParam_Load(object sender, EventArgs e)
        {

            lstCheckGrid.Items.Clear();
            lstCheckGraph.Items.Clear();
            cbText.Visible = FormStyle == 1;
            string sql;

            if (FormStyle==1)
            {
                // Only rows with etype 1 and idparam below 100 are listed, in idparam order.
                sql = string.Format("select * from sp_quality where etype = 1 and idparam < 100 order by idparam");
                dm.ExecQry(ds, "d_quality", sql);

                foreach (System.Data.DataRow r in ds.Tables["d_quality"].Rows)
                {
                    int idparam = System.Convert.ToInt32(r["idparam"]);
                    string txt = r["txt"].ToString();
                    // IndexOf returns -1 when the id is not in the caller's selection.
                    int iGrid = sSelQualityParams.IndexOf(idparam); // проверка на выбранность
                    int iGraph = sSelQualityParamsGr.IndexOf(idparam);
                    lstCheckGrid.Items.Add(txt);
                    lstCheckGraph.Items.Add(txt);
                    AllNameParams.Add(txt);
                    AllIDParams.Add(idparam);
                    // Items.Count - 1 is the index of the item just added.
                    if (iGrid > -1) { lstCheckGrid.SetItemChecked(lstCheckGrid.Items.Count - 1, true); }
                    if (iGraph > -1) { lstCheckGraph.SetItemChecked(lstCheckGraph.Items.Count - 1, true); }
                }
 
            }
            if (FormStyle == 2)
            {
                pgTab.NavigatorMode = ComponentFactory.Krypton.Navigator.NavigatorMode.HeaderGroupTab;
                this.Text = "Вибір точок обліку для відображення";

                for (int i = 0; i < sSelFidersNameList.Count; i++)
                {
                    lstCheckGrid.Items.Add(sSelFidersNameList[i]);
                    AllIDParams.Add(sSelFidersList[i]);
                    if (sSelQualityGrFiders.IndexOf(sSelFidersList[i]) > -1) { lstCheckGrid.SetItemChecked(lstCheckGrid.Items.Count - 1, true); }
                }
            }
        }

        /// <summary>
        /// Runs before the form closes, since btnSave carries DialogResult.OK.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            if (FormStyle == 1)
            {
                sSelQualityParams.Clear();
                for (int i = 0; i < lstCheckGrid.CheckedItems.Count; i++)
                {
                    // With duplicate texts, IndexOf returns the first match, so both map to its
                    // id.
                    int j = AllNameParams.IndexOf(lstCheckGrid.CheckedItems[i].ToString());
                    sSelQualityParams.Add(AllIDParams[j]);
                }
                sSelQualityParamsGr.Clear();
                // When checked, the graphic selection copies the text selection and lstCheckGraph
                // is ignored.
                if (cbText.Checked)
                {
                    for (int i = 0; i < lstCheckGrid.CheckedItems.Count; i++)
                    {
                        int j = AllNameParams.IndexOf(lstCheckGrid.CheckedItems[i].ToString());
                        sSelQualityParamsGr.Add(AllIDParams[j]);
                    }
                }
                else
                {
                    for (int i = 0; i < lstCheckGraph.CheckedItems.Count; i++)
                    {
                        int j = AllNameParams.IndexOf(lstCheckGraph.CheckedItems[i].ToString());
                        sSelQualityParamsGr.Add(AllIDParams[j]);
                    }
                }
            }
            if (FormStyle == 2)
            {
                sSelQualityGrFiders.Clear();
                for (int i = 0; i < lstCheckGrid.CheckedItems.Count; i++)
                {
                    // Uses sSelFidersNameList because AllNameParams stays empty in style 2; its
                    // order matches AllIDParams since both were filled in the same loop.
                    int j = sSelFidersNameList.IndexOf(lstCheckGrid.CheckedItems[i].ToString());
                    sSelQualityGrFiders.Add(AllIDParams[j]);
                }
            }

        }


        private void cbText_CheckedChanged(object sender, EventArgs e)
        {
            if (cbText.Checked)
            {
                // Selects the text page before hiding the graphic page.
                pgTab.SelectedIndex = 0;
                pgTab.Pages[1].Visible = false;
            }
            else
            {
                pgTab.Pages[1].Visible = true;
            }
            

        }

    }
}
