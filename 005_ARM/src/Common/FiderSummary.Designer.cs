using ARM.Properties;
using ComponentFactory.Krypton.Toolkit;
using System;
using System.Windows.Forms;

namespace Common
{
    public class FiderSummary : ComponentFactory.Krypton.Toolkit.KryptonForm
    {
        #region Переменные класса

        /// <summary>
        /// Признак отсутствия расчетных параметров
        /// </summary>
        private Boolean IsCalcDataAbsent { get { return grdCalcData.Rows.Count == 0; } }

        /// <summary>
        /// Признак отсутствия макетов
        /// </summary>
        private Boolean IsMaketsAbsent { get { return grdMakets.Rows.Count == 0; } }

        /// <summary>
        /// Признак отсутствия точек опроса
        /// </summary>
        private Boolean IsReqPointAbsent { get { return grdReqPoints.Rows.Count == 0; } }

        /// <summary>
        /// Признак отсутствия потерь
        /// </summary>
        private Boolean IsLossesAbsent { get { return grdLosses.Rows.Count == 0; } }

        /// <summary>
        /// Признак отсутствия скриптов
        /// </summary>
        private Boolean IsScriptsAbsent { get { return grdScripts.Rows.Count == 0; } }

        ARM.DM dm;
        int fiderId;

        /// <summary>
        /// Признак точки учета, к которой относится сводка
        /// true - расчетная / false - обычная
        /// </summary>
        Boolean isCalcData;

        #endregion

        #region Конструктор и инициализация формы

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="dm">Менеджер данных</param>
        /// <param name="fiderId">Точка учета</param>
        public FiderSummary(ARM.DM dm, int fiderId)
        {
            InitializeComponent();
            SetLang();
            this.dm = dm;
            this.fiderId = fiderId;

            isCalcData = dm.GetNumberNE("SELECT idtypefider FROM t_fiders WHERE idfiders = {0}", fiderId) == -2;
        }

        /// <summary>
        /// Установка языка интерфейса
        /// </summary>
        public void SetLang()
        {
            this.Text = CommonResource.cFiderSummary;
            lblNoData.Text = CommonResource.lblFiderNotUsed;
            tabCalcData.Text = CommonResource.tabCalcPar;
            colCalcDataPath.HeaderText = CommonResource.cPath;
            colCalcDataName.HeaderText = CommonResource.cName;
            tabMakets.Text = CommonResource.cMakets;
            colMaketPath.HeaderText = CommonResource.cPath;
            colMaketName.HeaderText = CommonResource.cName;
            colMaketCode.HeaderText = CommonResource.colCodeMaket;
            colMaketDirection.HeaderText = CommonResource.cDr;
            colMaketActive.HeaderText = CommonResource.fActiveAbb;
            tabReqPoints.Text = CommonResource.tabTreePort;
            colReqPointPath.HeaderText = CommonResource.cPath;
            colReqPointName.HeaderText = CommonResource.cName;
            colReqPointParent.HeaderText = CommonResource.lblTypeShort;
            colReqPointActive.HeaderText = CommonResource.fActiveAbb;
            tabLosses.Text = CommonResource.tsLoss;
            colLossName.HeaderText = CommonResource.cName;
            colLossType.HeaderText = CommonResource.colScriptType;
            colLossDr.HeaderText = CommonResource.cDr;
            tabScripts.Text = CommonResource.cScripts;
            colScriptName.HeaderText = CommonResource.cName;
            colScriptDescr.HeaderText = CommonResource.colScriptDescr;
            colScriptType.HeaderText = CommonResource.lblTypeShort;
            colScriptActive.HeaderText = CommonResource.fActiveAbb;
        }

        #endregion

        #region События

        /// <summary>
        /// Событие загрузки окна
        /// </summary>
        private void FiderSummary_Load(object sender, System.EventArgs e)
        {
            LoadSummary();

            if (ARM.Config.Instance.FiderSummarySize.Width > 0 && ARM.Config.Instance.FiderSummarySize.Height > 0) this.Size = ARM.Config.Instance.FiderSummarySize;
            if (ARM.Config.Instance.FiderSummaryPoint.X >= 0 && ARM.Config.Instance.FiderSummaryPoint.Y >= 0) this.Location = ARM.Config.Instance.FiderSummaryPoint;
        }

        /// <summary>
        /// Заполнение сводной статистики
        /// </summary>
        private void LoadSummary()
        {
            Boolean isNewVersion = ARM.MainVar.CompareVersion(ARM.MainVar.DB_VERS, "3.4.3.1") > 0;

            lblFiderName.Text = dm.GetStringNE(
                "SELECT namefider{0} FROM t_fiders WHERE idfiders = {1}",
                isCalcData ? String.Empty : String.Format(" {0} ' (' {0} {1}fgetschetserial(idfiders, null) {0} ')'", ARM.MainVar.DbPlus, ARM.MainVar.FuncPrefix),
                fiderId);

            System.Data.DataTable dtCalcData = dm.ExecQryNE(
@"
SELECT idfiders, {0}fgetfiderpath(idfiders, 0) as path, namefider
FROM t_fiders
WHERE idformula in (SELECT idformula FROM t_formula_member WHERE idfiders = {1} AND idmission <> 2)",
ARM.MainVar.FuncPrefix, fiderId);
            grdCalcData.DataSource = dtCalcData;

            System.Data.DataTable dtMakets = dm.ExecQryNE(
@"
SELECT t.idtask, {0} as path, t.taskname, mf.codeinmaket, {1} as active, tr.direction
FROM ms_tasks t
LEFT JOIN (SELECT idtransport, direction FROM ms_transport) tr ON (tr.idtransport = t.idtransport)
JOIN (SELECT idtask, subelement_id, codeinmaket FROM ms_mailfiders WHERE subelement_type = 'F') mf ON mf.idtask = t.idtask
WHERE mf.subelement_id = {2}
ORDER BY tr.direction",
isNewVersion ? String.Format("{0}getmaketpath(t.idtask, 0)", ARM.MainVar.FuncPrefix) : "''",
ARM.MainVar.cDB_TYPE == "ORA" ? "BitAND(t.combine_bitmap, 1)" : "t.combine_bitmap & 1",
fiderId);
            grdMakets.DataSource = dtMakets;

            System.Data.DataTable dtReqPoints = dm.ExecQryNE(
@"
SELECT idports as id, {0} as path, nameports as name, '{1}' as parent, active
FROM t_ports
WHERE idports in (SELECT idports FROM t_portdescr WHERE idfiders = {2})
UNION ALL
SELECT iduspd as id, '' as path, nameuspd as name, '' as parent, isactive as active
FROM t_systemuspd
WHERE iduspd in (SELECT iduspd FROM t_sostavuspd WHERE idfiders = {2})
UNION ALL
SELECT p.idports as id, {0} as path, nameports as name, sp.nametype {3} ' (' {3} s.serial {3} ')' as parent, isactive as active
FROM t_schet s, sp_typeschet sp, t_ports p
WHERE s.idtypeschet = sp.idtypeschet AND sp.schetmode in (3,5) AND s.idfiders in (SELECT idmaster FROM t_fiderlink WHERE idslave = {2})
	AND p.idports IN (SELECT idports FROM t_portdescr pd WHERE pd.idfiders = s.idfiders)",
isNewVersion ? String.Format("{0}getportpath(idports, 0)", ARM.MainVar.FuncPrefix) : "''",
ARM.Properties.CommonResource.cFiderOne1, fiderId, ARM.MainVar.DbPlus);
            grdReqPoints.DataSource = dtReqPoints;

            System.Data.DataTable dtLossSetting = dm.ExecQryNE(
@"
SELECT idloss, nameloss, CASE m.idmission WHEN 0 THEN '+' ELSE '' END as mission, ch.cname,
	CASE WHEN idformulatemplate is null THEN (SELECT paramdescr FROM t_sysparam WHERE paramname = 'FORMULA_LOSS' AND idparam = typeloss) ELSE nameformulatemplate END as typeloss
FROM t_loss l
LEFT JOIN t_formula f ON f.idformula = l.idformula
LEFT JOIN sp_formulatemplate t on formulatemplateref = idformulatemplate
LEFT JOIN t_formula_member m ON m.idformula = l.idformula
{0}
WHERE m.idfiders = {1}
ORDER BY idloss",
ARM.MainVar.cDB_TYPE == "MS" ? "CROSS APPLY dbo.channels_get(m.idfiders) ch" : "LEFT JOIN channels_get(m.idfiders) ch ON ch.dr = m.dr",
fiderId);
            grdLosses.AutoGenerateColumns = false;
            grdLosses.DataSource = dtLossSetting;

            System.Data.DataTable dtScripts = dm.ExecQryNE(
@"
SELECT s_id, s_name, s_descr, p.paramdescr, s_active
FROM t_script s
LEFT JOIN (SELECT val, paramdescr FROM t_sysparam WHERE paramname = 'SCRIPT_TYPE') p ON s.s_type = p.val
WHERE {0} in (SELECT {1}fgetnodefidersid(idnode) FROM t_script_nodes n WHERE n.s_ref = s.s_id)
ORDER BY s_id",
fiderId, ARM.MainVar.FuncPrefix);
            grdScripts.DataSource = dtScripts;

            // Для старых версий БД скрываем столбцы пути
            grdMakets.Columns["colMaketPath"].Visible = grdReqPoints.Columns["colReqPointPath"].Visible = isNewVersion;

            if (IsCalcDataAbsent && IsMaketsAbsent && IsReqPointAbsent && IsLossesAbsent && IsScriptsAbsent)
            {
                tclMain.Visible = false;
            }
            else
            {
                if (IsCalcDataAbsent) tabCalcData.Visible = false;
                if (IsMaketsAbsent) tabMakets.Visible = false;
                if (IsReqPointAbsent) tabReqPoints.Visible = false;
                if (IsLossesAbsent) tabLosses.Visible = false;
                if (IsScriptsAbsent) tabScripts.Visible = false;
            }
        }

        /// <summary>
        /// Раскрашиваем ячейки 'Направление' в таблице Макеты
        /// </summary>
        private void grdMakets_CellFormatting(object sender, System.Windows.Forms.DataGridViewCellFormattingEventArgs e)
        {
            if (e.ColumnIndex == grdMakets.Columns[colMaketDirection.Name].Index)
            {
                string TaskDirection = grdMakets[colMaketDirection.Name, e.RowIndex].Value.ToString();

                e.Value = TaskDirection == "I" ? ARM.MainVar.ilConfTree.Images["MSTASKIN"] :
                          TaskDirection == "O" ? ARM.MainVar.ilConfTree.Images["MSTASKOUT"] :
                          ARM.MainVar.ilConfTree.Images["MSTASK"];
            }
        }

        /// <summary>
        /// Событие закрытия окна
        /// Сохраняем размер и координаты окна
        /// </summary>
        private void FiderSummary_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            ARM.Config.Instance.FiderSummarySize = this.Size;
            ARM.Config.Instance.FiderSummaryPoint = this.Location;
        }

        #endregion

        #region Визуальные компоненты

        /// <summary>
        /// Обязательная переменная конструктора
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Освобождение используемых в форме ресурсов
        /// </summary>
        /// <param name="disposing">true, если управляемый ресурс должен быть удален, в противном случае - false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Обязательный метод для поддержки конструктора - не изменяйте
        /// содержимое данного метода при помощи редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FiderSummary));
            this.panFiderName = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.lblFiderName = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.lblNoData = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.tclMain = new ComponentFactory.Krypton.Navigator.KryptonNavigator();
            this.tabCalcData = new ComponentFactory.Krypton.Navigator.KryptonPage();
            this.grdCalcData = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.colCalcDataId = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colCalcDataPath = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colCalcDataName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.tabMakets = new ComponentFactory.Krypton.Navigator.KryptonPage();
            this.grdMakets = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.colMaketId = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colMaketPath = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colMaketName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colMaketCode = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colMaketDirection = new System.Windows.Forms.DataGridViewImageColumn();
            this.colMaketActive = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.tabReqPoints = new ComponentFactory.Krypton.Navigator.KryptonPage();
            this.grdReqPoints = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.colReqPointId = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colReqPointPath = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colReqPointName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colReqPointParent = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colReqPointActive = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.tabLosses = new ComponentFactory.Krypton.Navigator.KryptonPage();
            this.grdLosses = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.colLossId = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colLossName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colLossType = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colLossDr = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colLossMission = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.tabScripts = new ComponentFactory.Krypton.Navigator.KryptonPage();
            this.grdScripts = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.colScriptId = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colScriptName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colScriptDescr = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colScriptType = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colScriptActive = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn4 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn5 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn6 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn7 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn8 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn9 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn10 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn11 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn12 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn16 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn17 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.panFiderName)).BeginInit();
            this.panFiderName.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tclMain)).BeginInit();
            this.tclMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tabCalcData)).BeginInit();
            this.tabCalcData.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grdCalcData)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tabMakets)).BeginInit();
            this.tabMakets.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grdMakets)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tabReqPoints)).BeginInit();
            this.tabReqPoints.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grdReqPoints)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tabLosses)).BeginInit();
            this.tabLosses.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grdLosses)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tabScripts)).BeginInit();
            this.tabScripts.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grdScripts)).BeginInit();
            this.SuspendLayout();
            // 
            // panFiderName
            // 
            this.panFiderName.Controls.Add(this.lblFiderName);
            this.panFiderName.Dock = System.Windows.Forms.DockStyle.Top;
            this.panFiderName.Location = new System.Drawing.Point(0, 0);
            this.panFiderName.Name = "panFiderName";
            this.panFiderName.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelAlternate;
            this.panFiderName.Size = new System.Drawing.Size(570, 25);
            this.panFiderName.StateNormal.Color1 = System.Drawing.Color.PaleGoldenrod;
            this.panFiderName.StateNormal.Color2 = System.Drawing.Color.LightBlue;
            this.panFiderName.TabIndex = 103;
            // 
            // lblFiderName
            // 
            this.lblFiderName.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblFiderName.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblFiderName.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalPanel;
            this.lblFiderName.Location = new System.Drawing.Point(0, 0);
            this.lblFiderName.Name = "lblFiderName";
            this.lblFiderName.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.lblFiderName.Size = new System.Drawing.Size(570, 25);
            this.lblFiderName.StateNormal.ShortText.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblFiderName.StateNormal.ShortText.TextH = ComponentFactory.Krypton.Toolkit.PaletteRelativeAlign.Center;
            this.lblFiderName.TabIndex = 1;
            this.lblFiderName.Values.Text = "";
            // 
            // lblNoData
            // 
            this.lblNoData.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblNoData.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblNoData.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalPanel;
            this.lblNoData.Location = new System.Drawing.Point(0, 25);
            this.lblNoData.Name = "lblNoData";
            this.lblNoData.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.lblNoData.Size = new System.Drawing.Size(570, 352);
            this.lblNoData.StateNormal.ShortText.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblNoData.StateNormal.ShortText.TextH = ComponentFactory.Krypton.Toolkit.PaletteRelativeAlign.Center;
            this.lblNoData.TabIndex = 105;
            this.lblNoData.Values.Text = "Точка учета не используется";
            // 
            // tclMain
            // 
            this.tclMain.Button.CloseButtonDisplay = ComponentFactory.Krypton.Navigator.ButtonDisplay.Hide;
            this.tclMain.Button.ContextButtonDisplay = ComponentFactory.Krypton.Navigator.ButtonDisplay.Hide;
            this.tclMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tclMain.Location = new System.Drawing.Point(0, 25);
            this.tclMain.Margin = new System.Windows.Forms.Padding(0);
            this.tclMain.Name = "tclMain";
            this.tclMain.Pages.AddRange(new ComponentFactory.Krypton.Navigator.KryptonPage[] {
            this.tabCalcData,
            this.tabMakets,
            this.tabReqPoints,
            this.tabLosses,
            this.tabScripts});
            this.tclMain.SelectedIndex = 0;
            this.tclMain.Size = new System.Drawing.Size(570, 352);
            this.tclMain.TabIndex = 106;
            // 
            // tabCalcData
            // 
            this.tabCalcData.AutoHiddenSlideSize = new System.Drawing.Size(200, 200);
            this.tabCalcData.Controls.Add(this.grdCalcData);
            this.tabCalcData.Flags = 65534;
            this.tabCalcData.LastVisibleSet = true;
            this.tabCalcData.Margin = new System.Windows.Forms.Padding(0);
            this.tabCalcData.MinimumSize = new System.Drawing.Size(50, 50);
            this.tabCalcData.Name = "tabCalcData";
            this.tabCalcData.Size = new System.Drawing.Size(568, 325);
            this.tabCalcData.Text = "Расчетные параметры";
            this.tabCalcData.ToolTipTitle = "Page ToolTip";
            this.tabCalcData.UniqueName = "3D8C0050A636467E26B4DDBFD4A37325";
            // 
            // grdCalcData
            // 
            this.grdCalcData.AllowUserToAddRows = false;
            this.grdCalcData.AllowUserToDeleteRows = false;
            this.grdCalcData.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.grdCalcData.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colCalcDataId,
            this.colCalcDataPath,
            this.colCalcDataName});
            this.grdCalcData.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grdCalcData.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.grdCalcData.Location = new System.Drawing.Point(0, 0);
            this.grdCalcData.Name = "grdCalcData";
            this.grdCalcData.RowHeadersVisible = false;
            this.grdCalcData.RowHeadersWidth = 32;
            this.grdCalcData.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.grdCalcData.Size = new System.Drawing.Size(568, 325);
            this.grdCalcData.StandardTab = true;
            this.grdCalcData.TabIndex = 104;
            // 
            // colCalcDataId
            // 
            this.colCalcDataId.DataPropertyName = "idfiders";
            this.colCalcDataId.HeaderText = "";
            this.colCalcDataId.Name = "colCalcDataId";
            this.colCalcDataId.Visible = false;
            // 
            // colCalcDataPath
            // 
            this.colCalcDataPath.DataPropertyName = "path";
            this.colCalcDataPath.FillWeight = 150F;
            this.colCalcDataPath.HeaderText = "Расположение";
            this.colCalcDataPath.Name = "colCalcDataPath";
            // 
            // colCalcDataName
            // 
            this.colCalcDataName.DataPropertyName = "namefider";
            this.colCalcDataName.HeaderText = "Название";
            this.colCalcDataName.Name = "colCalcDataName";
            // 
            // tabMakets
            // 
            this.tabMakets.AutoHiddenSlideSize = new System.Drawing.Size(200, 200);
            this.tabMakets.Controls.Add(this.grdMakets);
            this.tabMakets.Flags = 65534;
            this.tabMakets.LastVisibleSet = true;
            this.tabMakets.MinimumSize = new System.Drawing.Size(50, 50);
            this.tabMakets.Name = "tabMakets";
            this.tabMakets.Padding = new System.Windows.Forms.Padding(3);
            this.tabMakets.Size = new System.Drawing.Size(526, 210);
            this.tabMakets.Text = "Макеты";
            this.tabMakets.ToolTipTitle = "Page ToolTip";
            this.tabMakets.UniqueName = "0565F8CDA706454B9482427EFA85481F";
            // 
            // grdMakets
            // 
            this.grdMakets.AllowUserToAddRows = false;
            this.grdMakets.AllowUserToDeleteRows = false;
            this.grdMakets.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.grdMakets.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colMaketId,
            this.colMaketPath,
            this.colMaketName,
            this.colMaketCode,
            this.colMaketDirection,
            this.colMaketActive});
            this.grdMakets.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grdMakets.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.grdMakets.Location = new System.Drawing.Point(3, 3);
            this.grdMakets.Name = "grdMakets";
            this.grdMakets.RowHeadersVisible = false;
            this.grdMakets.RowHeadersWidth = 32;
            this.grdMakets.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.grdMakets.Size = new System.Drawing.Size(520, 204);
            this.grdMakets.StandardTab = true;
            this.grdMakets.TabIndex = 105;
            this.grdMakets.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.grdMakets_CellFormatting);
            // 
            // colMaketId
            // 
            this.colMaketId.DataPropertyName = "idtask";
            this.colMaketId.HeaderText = "";
            this.colMaketId.Name = "colMaketId";
            this.colMaketId.Visible = false;
            // 
            // colMaketPath
            // 
            this.colMaketPath.DataPropertyName = "path";
            this.colMaketPath.FillWeight = 130F;
            this.colMaketPath.HeaderText = "Расположение";
            this.colMaketPath.Name = "colMaketPath";
            // 
            // colMaketName
            // 
            this.colMaketName.DataPropertyName = "taskname";
            this.colMaketName.HeaderText = "Название";
            this.colMaketName.Name = "colMaketName";
            // 
            // colMaketCode
            // 
            this.colMaketCode.DataPropertyName = "codeinmaket";
            this.colMaketCode.HeaderText = "Код в макете";
            this.colMaketCode.Name = "colMaketCode";
            // 
            // colMaketDirection
            // 
            this.colMaketDirection.DataPropertyName = "direction";
            this.colMaketDirection.FillWeight = 75F;
            this.colMaketDirection.HeaderText = "Направление";
            this.colMaketDirection.ImageLayout = System.Windows.Forms.DataGridViewImageCellLayout.Zoom;
            this.colMaketDirection.Name = "colMaketDirection";
            this.colMaketDirection.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            // 
            // colMaketActive
            // 
            this.colMaketActive.DataPropertyName = "active";
            this.colMaketActive.FalseValue = "0";
            this.colMaketActive.FillWeight = 35F;
            this.colMaketActive.HeaderText = "Акт.";
            this.colMaketActive.Name = "colMaketActive";
            this.colMaketActive.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.colMaketActive.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            this.colMaketActive.TrueValue = "1";
            // 
            // tabReqPoints
            // 
            this.tabReqPoints.AutoHiddenSlideSize = new System.Drawing.Size(200, 200);
            this.tabReqPoints.Controls.Add(this.grdReqPoints);
            this.tabReqPoints.Flags = 65534;
            this.tabReqPoints.LastVisibleSet = true;
            this.tabReqPoints.Margin = new System.Windows.Forms.Padding(0);
            this.tabReqPoints.MinimumSize = new System.Drawing.Size(50, 50);
            this.tabReqPoints.Name = "tabReqPoints";
            this.tabReqPoints.Size = new System.Drawing.Size(526, 210);
            this.tabReqPoints.Text = "Точки опроса";
            this.tabReqPoints.ToolTipTitle = "Page ToolTip";
            this.tabReqPoints.UniqueName = "4CDB68D3510B43DD869D46A3001733B9";
            // 
            // grdReqPoints
            // 
            this.grdReqPoints.AllowUserToAddRows = false;
            this.grdReqPoints.AllowUserToDeleteRows = false;
            this.grdReqPoints.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.grdReqPoints.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colReqPointId,
            this.colReqPointPath,
            this.colReqPointName,
            this.colReqPointParent,
            this.colReqPointActive});
            this.grdReqPoints.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grdReqPoints.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.grdReqPoints.Location = new System.Drawing.Point(0, 0);
            this.grdReqPoints.Name = "grdReqPoints";
            this.grdReqPoints.RowHeadersVisible = false;
            this.grdReqPoints.RowHeadersWidth = 32;
            this.grdReqPoints.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.grdReqPoints.Size = new System.Drawing.Size(526, 210);
            this.grdReqPoints.StandardTab = true;
            this.grdReqPoints.TabIndex = 104;
            // 
            // colReqPointId
            // 
            this.colReqPointId.DataPropertyName = "id";
            this.colReqPointId.HeaderText = "";
            this.colReqPointId.Name = "colReqPointId";
            this.colReqPointId.Visible = false;
            // 
            // colReqPointPath
            // 
            this.colReqPointPath.DataPropertyName = "path";
            this.colReqPointPath.HeaderText = "Расположение";
            this.colReqPointPath.Name = "colReqPointPath";
            // 
            // colReqPointName
            // 
            this.colReqPointName.DataPropertyName = "name";
            this.colReqPointName.HeaderText = "Название";
            this.colReqPointName.Name = "colReqPointName";
            // 
            // colReqPointParent
            // 
            this.colReqPointParent.DataPropertyName = "parent";
            this.colReqPointParent.HeaderText = "Тип";
            this.colReqPointParent.Name = "colReqPointParent";
            // 
            // colReqPointActive
            // 
            this.colReqPointActive.DataPropertyName = "active";
            this.colReqPointActive.FalseValue = "0";
            this.colReqPointActive.FillWeight = 40F;
            this.colReqPointActive.HeaderText = "Акт.";
            this.colReqPointActive.Name = "colReqPointActive";
            this.colReqPointActive.TrueValue = "1";
            // 
            // tabLosses
            // 
            this.tabLosses.AutoHiddenSlideSize = new System.Drawing.Size(200, 200);
            this.tabLosses.Controls.Add(this.grdLosses);
            this.tabLosses.Flags = 65534;
            this.tabLosses.LastVisibleSet = true;
            this.tabLosses.MinimumSize = new System.Drawing.Size(50, 50);
            this.tabLosses.Name = "tabLosses";
            this.tabLosses.Size = new System.Drawing.Size(526, 210);
            this.tabLosses.Text = "Потери";
            this.tabLosses.ToolTipTitle = "Page ToolTip";
            this.tabLosses.UniqueName = "7395C13119814EFC47803E8508CCF439";
            // 
            // grdLosses
            // 
            this.grdLosses.AllowUserToAddRows = false;
            this.grdLosses.AllowUserToDeleteRows = false;
            this.grdLosses.AllowUserToResizeRows = false;
            this.grdLosses.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.grdLosses.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colLossId,
            this.colLossName,
            this.colLossType,
            this.colLossDr,
            this.colLossMission});
            this.grdLosses.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grdLosses.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.grdLosses.Location = new System.Drawing.Point(0, 0);
            this.grdLosses.Name = "grdLosses";
            this.grdLosses.RowHeadersVisible = false;
            this.grdLosses.RowHeadersWidth = 32;
            this.grdLosses.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.grdLosses.Size = new System.Drawing.Size(526, 210);
            this.grdLosses.StandardTab = true;
            this.grdLosses.TabIndex = 105;
            // 
            // colLossId
            // 
            this.colLossId.DataPropertyName = "idloss";
            this.colLossId.HeaderText = "";
            this.colLossId.Name = "colLossId";
            this.colLossId.Visible = false;
            // 
            // colLossName
            // 
            this.colLossName.DataPropertyName = "nameloss";
            this.colLossName.HeaderText = "Название";
            this.colLossName.Name = "colLossName";
            // 
            // colLossType
            // 
            this.colLossType.DataPropertyName = "typeloss";
            this.colLossType.HeaderText = "Тип";
            this.colLossType.Name = "colLossType";
            // 
            // colLossDr
            // 
            this.colLossDr.DataPropertyName = "cname";
            this.colLossDr.HeaderText = "Направление";
            this.colLossDr.Name = "colLossDr";
            // 
            // colLossMission
            // 
            this.colLossMission.DataPropertyName = "mission";
            this.colLossMission.FillWeight = 35F;
            this.colLossMission.HeaderText = "";
            this.colLossMission.Name = "colLossMission";
            // 
            // tabScripts
            // 
            this.tabScripts.AutoHiddenSlideSize = new System.Drawing.Size(200, 200);
            this.tabScripts.Controls.Add(this.grdScripts);
            this.tabScripts.Flags = 65534;
            this.tabScripts.LastVisibleSet = true;
            this.tabScripts.MinimumSize = new System.Drawing.Size(50, 50);
            this.tabScripts.Name = "tabScripts";
            this.tabScripts.Size = new System.Drawing.Size(526, 210);
            this.tabScripts.Text = "Скрипты";
            this.tabScripts.ToolTipTitle = "Page ToolTip";
            this.tabScripts.UniqueName = "BFAFF986E4C24333E69782F5A3D9D5B3";
            // 
            // grdScripts
            // 
            this.grdScripts.AllowUserToAddRows = false;
            this.grdScripts.AllowUserToDeleteRows = false;
            this.grdScripts.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.grdScripts.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colScriptId,
            this.colScriptName,
            this.colScriptDescr,
            this.colScriptType,
            this.colScriptActive});
            this.grdScripts.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grdScripts.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.grdScripts.Location = new System.Drawing.Point(0, 0);
            this.grdScripts.Name = "grdScripts";
            this.grdScripts.RowHeadersVisible = false;
            this.grdScripts.RowHeadersWidth = 32;
            this.grdScripts.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.grdScripts.Size = new System.Drawing.Size(526, 210);
            this.grdScripts.StandardTab = true;
            this.grdScripts.TabIndex = 105;
            // 
            // colScriptId
            // 
            this.colScriptId.DataPropertyName = "s_id";
            this.colScriptId.HeaderText = "";
            this.colScriptId.Name = "colScriptId";
            this.colScriptId.Visible = false;
            // 
            // colScriptName
            // 
            this.colScriptName.DataPropertyName = "s_name";
            this.colScriptName.FillWeight = 75F;
            this.colScriptName.HeaderText = "Название";
            this.colScriptName.Name = "colScriptName";
            // 
            // colScriptDescr
            // 
            this.colScriptDescr.DataPropertyName = "s_descr";
            this.colScriptDescr.FillWeight = 75F;
            this.colScriptDescr.HeaderText = "Описание";
            this.colScriptDescr.Name = "colScriptDescr";
            // 
            // colScriptType
            // 
            this.colScriptType.DataPropertyName = "paramdescr";
            this.colScriptType.HeaderText = "Тип";
            this.colScriptType.Name = "colScriptType";
            // 
            // colScriptActive
            // 
            this.colScriptActive.DataPropertyName = "s_active";
            this.colScriptActive.FalseValue = "0";
            this.colScriptActive.FillWeight = 30F;
            this.colScriptActive.HeaderText = "Акт.";
            this.colScriptActive.Name = "colScriptActive";
            this.colScriptActive.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.colScriptActive.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            this.colScriptActive.TrueValue = "1";
            // 
            // dataGridViewTextBoxColumn1
            // 
            this.dataGridViewTextBoxColumn1.DataPropertyName = "idtask";
            this.dataGridViewTextBoxColumn1.HeaderText = "";
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn1.Visible = false;
            // 
            // dataGridViewTextBoxColumn2
            // 
            this.dataGridViewTextBoxColumn2.DataPropertyName = "nametask";
            this.dataGridViewTextBoxColumn2.FillWeight = 150F;
            this.dataGridViewTextBoxColumn2.HeaderText = "Название";
            this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
            this.dataGridViewTextBoxColumn2.Visible = false;
            this.dataGridViewTextBoxColumn2.Width = 128;
            // 
            // dataGridViewTextBoxColumn3
            // 
            this.dataGridViewTextBoxColumn3.DataPropertyName = "direction";
            this.dataGridViewTextBoxColumn3.FillWeight = 150F;
            this.dataGridViewTextBoxColumn3.HeaderText = "";
            this.dataGridViewTextBoxColumn3.Name = "dataGridViewTextBoxColumn3";
            this.dataGridViewTextBoxColumn3.Visible = false;
            this.dataGridViewTextBoxColumn3.Width = 128;
            // 
            // dataGridViewTextBoxColumn4
            // 
            this.dataGridViewTextBoxColumn4.DataPropertyName = "idfiders";
            this.dataGridViewTextBoxColumn4.FillWeight = 150F;
            this.dataGridViewTextBoxColumn4.HeaderText = "";
            this.dataGridViewTextBoxColumn4.Name = "dataGridViewTextBoxColumn4";
            this.dataGridViewTextBoxColumn4.Visible = false;
            this.dataGridViewTextBoxColumn4.Width = 173;
            // 
            // dataGridViewTextBoxColumn5
            // 
            this.dataGridViewTextBoxColumn5.DataPropertyName = "path";
            this.dataGridViewTextBoxColumn5.FillWeight = 150F;
            this.dataGridViewTextBoxColumn5.HeaderText = "Расположение";
            this.dataGridViewTextBoxColumn5.Name = "dataGridViewTextBoxColumn5";
            this.dataGridViewTextBoxColumn5.Visible = false;
            this.dataGridViewTextBoxColumn5.Width = 173;
            // 
            // dataGridViewTextBoxColumn6
            // 
            this.dataGridViewTextBoxColumn6.DataPropertyName = "namefider";
            this.dataGridViewTextBoxColumn6.FillWeight = 150F;
            this.dataGridViewTextBoxColumn6.HeaderText = "Название";
            this.dataGridViewTextBoxColumn6.Name = "dataGridViewTextBoxColumn6";
            this.dataGridViewTextBoxColumn6.Visible = false;
            this.dataGridViewTextBoxColumn6.Width = 116;
            // 
            // dataGridViewTextBoxColumn7
            // 
            this.dataGridViewTextBoxColumn7.DataPropertyName = "path";
            this.dataGridViewTextBoxColumn7.FillWeight = 150F;
            this.dataGridViewTextBoxColumn7.HeaderText = "Расположение";
            this.dataGridViewTextBoxColumn7.Name = "dataGridViewTextBoxColumn7";
            this.dataGridViewTextBoxColumn7.Visible = false;
            this.dataGridViewTextBoxColumn7.Width = 173;
            // 
            // dataGridViewTextBoxColumn8
            // 
            this.dataGridViewTextBoxColumn8.DataPropertyName = "namefider";
            this.dataGridViewTextBoxColumn8.FillWeight = 150F;
            this.dataGridViewTextBoxColumn8.HeaderText = "Название";
            this.dataGridViewTextBoxColumn8.Name = "dataGridViewTextBoxColumn8";
            this.dataGridViewTextBoxColumn8.Width = 116;
            // 
            // dataGridViewTextBoxColumn9
            // 
            this.dataGridViewTextBoxColumn9.DataPropertyName = "namefider";
            this.dataGridViewTextBoxColumn9.HeaderText = "Название";
            this.dataGridViewTextBoxColumn9.Name = "dataGridViewTextBoxColumn9";
            this.dataGridViewTextBoxColumn9.Width = 115;
            // 
            // dataGridViewTextBoxColumn10
            // 
            this.dataGridViewTextBoxColumn10.DataPropertyName = "idloss";
            this.dataGridViewTextBoxColumn10.HeaderText = "";
            this.dataGridViewTextBoxColumn10.Name = "dataGridViewTextBoxColumn10";
            this.dataGridViewTextBoxColumn10.Visible = false;
            // 
            // dataGridViewTextBoxColumn11
            // 
            this.dataGridViewTextBoxColumn11.DataPropertyName = "nameloss";
            this.dataGridViewTextBoxColumn11.HeaderText = "Название";
            this.dataGridViewTextBoxColumn11.Name = "dataGridViewTextBoxColumn11";
            this.dataGridViewTextBoxColumn11.Width = 127;
            // 
            // dataGridViewTextBoxColumn12
            // 
            this.dataGridViewTextBoxColumn12.DataPropertyName = "typeloss";
            this.dataGridViewTextBoxColumn12.HeaderText = "Тип";
            this.dataGridViewTextBoxColumn12.Name = "dataGridViewTextBoxColumn12";
            this.dataGridViewTextBoxColumn12.Width = 127;
            // 
            // dataGridViewTextBoxColumn16
            // 
            this.dataGridViewTextBoxColumn16.DataPropertyName = "path";
            this.dataGridViewTextBoxColumn16.FillWeight = 150F;
            this.dataGridViewTextBoxColumn16.HeaderText = "Расположение";
            this.dataGridViewTextBoxColumn16.Name = "dataGridViewTextBoxColumn16";
            this.dataGridViewTextBoxColumn16.Width = 255;
            // 
            // dataGridViewTextBoxColumn17
            // 
            this.dataGridViewTextBoxColumn17.DataPropertyName = "namefider";
            this.dataGridViewTextBoxColumn17.HeaderText = "Название";
            this.dataGridViewTextBoxColumn17.Name = "dataGridViewTextBoxColumn17";
            this.dataGridViewTextBoxColumn17.Visible = false;
            this.dataGridViewTextBoxColumn17.Width = 170;
            // 
            // FiderSummary
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(570, 377);
            this.Controls.Add(this.tclMain);
            this.Controls.Add(this.lblNoData);
            this.Controls.Add(this.panFiderName);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FiderSummary";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Сводная статистика по точке учета";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FiderSummary_FormClosing);
            this.Load += new System.EventHandler(this.FiderSummary_Load);
            ((System.ComponentModel.ISupportInitialize)(this.panFiderName)).EndInit();
            this.panFiderName.ResumeLayout(false);
            this.panFiderName.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tclMain)).EndInit();
            this.tclMain.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.tabCalcData)).EndInit();
            this.tabCalcData.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.grdCalcData)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tabMakets)).EndInit();
            this.tabMakets.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.grdMakets)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tabReqPoints)).EndInit();
            this.tabReqPoints.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.grdReqPoints)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tabLosses)).EndInit();
            this.tabLosses.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.grdLosses)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tabScripts)).EndInit();
            this.tabScripts.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.grdScripts)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn3;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn4;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn5;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn6;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn7;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn8;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel panFiderName;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lblFiderName;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lblNoData;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn9;

        #region Элементы окна

        private ComponentFactory.Krypton.Navigator.KryptonNavigator tclMain;

        private ComponentFactory.Krypton.Navigator.KryptonPage tabCalcData;
        private ComponentFactory.Krypton.Navigator.KryptonPage tabMakets;
        private ComponentFactory.Krypton.Navigator.KryptonPage tabReqPoints;
        private ComponentFactory.Krypton.Navigator.KryptonPage tabLosses;
        private ComponentFactory.Krypton.Navigator.KryptonPage tabScripts;

        public KryptonDataGridView grdCalcData;
        private DataGridViewTextBoxColumn colCalcDataId;
        private DataGridViewTextBoxColumn colCalcDataPath;
        private DataGridViewTextBoxColumn colCalcDataName;

        public KryptonDataGridView grdMakets;
        public KryptonDataGridView grdReqPoints;
        public KryptonDataGridView grdLosses;
        public KryptonDataGridView grdScripts;
        private DataGridViewTextBoxColumn colLossId;
        private DataGridViewTextBoxColumn colLossName;
        private DataGridViewTextBoxColumn colLossType;
        private DataGridViewTextBoxColumn colLossDr;
        private DataGridViewTextBoxColumn colLossMission;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn10;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn11;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn12;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn16;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn17;
        private DataGridViewTextBoxColumn colScriptId;
        private DataGridViewTextBoxColumn colScriptName;
        private DataGridViewTextBoxColumn colScriptDescr;
        private DataGridViewTextBoxColumn colScriptType;
        private DataGridViewCheckBoxColumn colScriptActive;
        private DataGridViewTextBoxColumn colReqPointId;
        private DataGridViewTextBoxColumn colReqPointPath;
        private DataGridViewTextBoxColumn colReqPointName;
        private DataGridViewTextBoxColumn colReqPointParent;
        private DataGridViewCheckBoxColumn colReqPointActive;
        private DataGridViewTextBoxColumn colMaketId;
        private DataGridViewTextBoxColumn colMaketPath;
        private DataGridViewTextBoxColumn colMaketName;
        private DataGridViewTextBoxColumn colMaketCode;
        private DataGridViewImageColumn colMaketDirection;
        private DataGridViewCheckBoxColumn colMaketActive;
        #endregion

    }
}
