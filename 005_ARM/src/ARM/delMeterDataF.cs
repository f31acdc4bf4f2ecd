/*
 * Deletes one meter's stored measurement data for one accounting point, either over a chosen date
 * range or over the meter's whole installation period. The constructor reads the point's fixing
 * settings and the meter's installation window from the database. It limits both date pickers to
 * that window and shows the earliest stored record. Both delete buttons and the public
 * DellAllMeterData lead into delData. That method checks the fixed date and a six-month limit,
 * asks for confirmation, builds a source-type filter, runs one delete per checked data kind and
 * then writes a log entry. Checkbox handlers keep the buttons and the source list enabled
 * consistently.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows.Forms;

using ARM.Properties;

namespace ARM
{
	public class delMeterDataF : Form
	{
		/// <summary>
		/// Stays DateTime.MinValue unless the point is fixed; delData compares the deletion start
		/// against it.
		/// </summary>
		private readonly DateTime dtFix = DateTime.MinValue;

		private readonly DM dm;
		private readonly int idFider;
		private readonly int idMeter;
		private readonly bool isFix;

		private const string cIS_FIXED = "IS_FIXED";
		private const string cFIXED_DAY = "FIXED_DAY";
		/// <summary>
		/// Reads one parameter of a point; coalesce substitutes the third argument when no row
		/// exists, so a missing IS_FIXED reads as 0.
		/// </summary>
		private const string sqlGetParam = "SELECT coalesce ((SELECT val FROM t_fidersparam WHERE idfiders = {0} AND paramname = '{1}'), '{2}')";

		private System.ComponentModel.IContainer components;
		private ComponentFactory.Krypton.Toolkit.KryptonPanel p;
		private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel2;
		private ComponentFactory.Krypton.Toolkit.KryptonButton btDelPer;
		private ComponentFactory.Krypton.Toolkit.KryptonButton btCancel;
		private ComponentFactory.Krypton.Toolkit.KryptonLabel lMeter;
		private ComponentFactory.Krypton.Toolkit.KryptonLabel lFider;
		private DateTimePicker dtBeg;
		private TextBox txtFid;
		private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel3;
		private ComponentFactory.Krypton.Toolkit.KryptonButton btDelAll;
		private TextBox txtMeter;
		private ComponentFactory.Krypton.Toolkit.KryptonCheckBox cbAll;
		private ComponentFactory.Krypton.Toolkit.KryptonLabel lInfo;
		private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel4;
		private DateTimePicker dtEnd;
		private ComponentFactory.Krypton.Toolkit.KryptonCheckBox cbGr;
		private ComponentFactory.Krypton.Toolkit.KryptonCheckBox cbReport;
		private ComponentFactory.Krypton.Toolkit.KryptonCheckBox cbJournal;
		private ComponentFactory.Krypton.Toolkit.KryptonCheckBox cbMultim;
		private ComponentFactory.Krypton.Toolkit.KryptonCheckBox cbAutoread;
		private ComponentFactory.Krypton.Toolkit.KryptonCheckBox cbPrognosis;
		private ComponentFactory.Krypton.Toolkit.KryptonLabel lblSourceType;
		private DataSourcesListControl dslSourceType;

		public delMeterDataF(DM dm, int idFider, int idMeter)
		{
			InitializeComponent();
			SetLang();
			this.dm = dm;
			this.idFider = idFider;
			this.idMeter = idMeter;
			// The point counts as fixed only when IS_FIXED is exactly 1, and FIXED_DAY is read
			// only in that case.
			isFix = dm.GetNumberNE(sqlGetParam, idFider, cIS_FIXED, 0) == 1;
			if (isFix)
			{
				dtFix = dm.GetDateTime(sqlGetParam, idFider, cFIXED_DAY, DateTime.MinValue.ToString());
			}
			var dtStart = dm.GetDateTime("select dt_start from t_schet where idschet={0}", idMeter);
			// The Tag keeps the full start timestamp including its time of day, while MinDate
			// keeps only the date; btDelPer_Click and both delete-all paths use the Tag as the
			// real lower bound.
			dtBeg.MinDate = dtStart.Date;
			dtBeg.Tag = dtStart;
			dtEnd.MinDate = dtStart.Date.AddDays(1);

			var dt_end = dm.GetObject("select dt_end from t_Schet where idSchet={0}", idMeter);
			// An empty end means the meter is still installed: the end picker shows tomorrow and
			// its Tag is DateTime.MaxValue, so btDelPer_Click never clamps the end.
			if (dt_end == null || dt_end.ToString() == "")
			{
				dtEnd.Value = DateTime.Today.AddDays(1);
				dtEnd.Tag = DateTime.MaxValue;

				dtBeg.Value = DateTime.Today >= dtBeg.MinDate ? DateTime.Today : dtBeg.MinDate;
				dtBeg.MaxDate = DateTimePicker.MaximumDateTime;
			}
			else
			{
				// For a removed meter both pickers are pinned: the end at the removal date (or its
				// minimum) and the begin one day earlier. For example, a removal on 10 March gives
				// 9 to 10 March, raised to the installation date if that is later.
				dtEnd.Value = (DateTime) dt_end >= dtEnd.MinDate ? (DateTime) dt_end : dtEnd.MinDate;
				dtEnd.MaxDate = dtEnd.Value;
				dtEnd.Tag = (DateTime) dt_end;

				dtBeg.Value = (dtEnd.Value.Date.AddDays(-1) >= dtBeg.MinDate ? dtEnd.Value.Date.AddDays(-1) : dtBeg.MinDate);
				dtBeg.MaxDate = dtBeg.Value;
			}

			txtFid.Text = dm.GetString("select NameFider from t_Fiders where idfiders={0}", idFider);
			txtMeter.Text = dm.GetString("select b.NameType from t_Schet a ,sp_UserTypeSchet b where a.idSchet={0} and a.idSubtypeschet=b.idSubtype and a.idTypeSchet=b.idBasicType", idMeter);
			txtMeter.Text += " (" + dm.GetString("select Serial from t_Schet where idSchet={0}", idMeter) + ")";
			// Earliest record since installation across four tables; min over no rows is NULL,
			// which the check below reports as no data.
			var minDt = dm.GetObject(
				"select min(dt) from (select min(dt) as dt from d_gr where idFiders={0} and dt>={1} union select min(dt) as dt from d_autoread where idFiders={0} and dt>={1} union select min(dt) as dt from d_jurnal where idFiders={0} and dt>={1} union select min(dt) as dt from d_multim where idFiders={0} and dt>={1}) a",
				idFider,
				MainVar.DateToDateTimeFormat(dtStart));
			if (minDt == null || minDt.ToString() == "")
			{
				lInfo.Text = CommonResource.infoNoDataMet;
			}
			else
			{
				lInfo.Text = CommonResource.infoDataMet + " " + ((DateTime) minDt).ToString(MainVar.cDTime);
			}
			MainVar.LoadSourceTypes(true, dslSourceType, MainVar.SourceGroup.All, true, lblSourceType, dslSourceType);
		}

		public void SetLang()
		{
			Text = CommonResource.btDelDataMeter;
			lFider.Text = CommonResource.cPoint;
			lMeter.Text = CommonResource.cMeter;
			cbGr.Text = CommonResource.cbDelDayGraph;
			cbAutoread.Text = CommonResource.cbDelData;
			cbMultim.Text = CommonResource.cbDelParamM;
			cbJournal.Text = CommonResource.cbDelJournal;
			cbReport.Text = CommonResource.cbDelJournal2;
			cbPrognosis.Text = CommonResource.cbDelPrognosis;
			kryptonLabel3.Text = CommonResource.lblDelFrom;
			kryptonLabel4.Text = CommonResource.lblTo;
			cbAll.Text = CommonResource.cbDelAll;
			lblSourceType.Text = CommonResource.txtDataSource;
			btDelPer.Text = CommonResource.btDelete;
			btDelAll.Text = CommonResource.btDelAll;
			btCancel.Text = CommonResource.btnClose;
		}

		/// <summary>
		/// Deletes from the meter's installation timestamp with no upper bound and without any
		/// dialog, using whatever checkboxes are currently set; silent also forces the unfiltered
		/// "1 = 1" source condition.
		/// </summary>
		public void DellAllMeterData()
		{
			delData(Convert.ToDateTime(dtBeg.Tag), DateTime.MaxValue, true, true);
		}

		private void kryptonButton1_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void delData(DateTime dtS, DateTime dtE, bool all, bool silent)
		{
			// This guard and the six-month checks apply only to interactive calls; a silent call
			// goes straight to the deletions.
			if (!silent && isFix && dtS < dtFix)
			{
				if (cbGr.Checked || cbAutoread.Checked)
				{
					MessageBox.Show(String.Format(CommonResource.mCantDelDataFix, dtFix.ToString()), CommonResource.cWarning + "!", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}
			}
			DateTime dtSFix = dtS;
			// When the start equals the fixed moment, readings are deleted from one second later
			// so the reading at that moment survives; every other table still uses dtS.
			if (isFix && dtS == dtFix)
			{
				dtSFix = dtS.AddSeconds(1);
			}
			// проверим, нет ли чего лишнего
			if (!silent && !all)
			{
				// A period delete may not start more than six months before today, e.g. on 15 July
				// nothing before 15 January can be removed this way.
				if (DateTime.Today.AddMonths(-6) > dtS)
				{
					MessageBox.Show(CommonResource.mCantDelData, CommonResource.cWarning + "!", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}
			}
			// A delete-all starting more than six months ago needs an extra Yes before the two
			// general confirmations.
			if (!silent & all)
			{
				// неаоходимо подтверждение на удаление всех данных
				if (DateTime.Today.AddMonths(-6) > dtS && MessageBox.Show(CommonResource.isDelAllDataMet, CommonResource.cWarning + "!",
				                                                         MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
				{
					return;
				}
			}
			// Пользователь подтверждает удаление данных?
			if (!silent && MessageBox.Show(CommonResource.msgConfDelDataMeter, CommonResource.cWarning + "!",
			                               MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
			{
				return;
			}
			if (!silent && MessageBox.Show(CommonResource.msgConfDelDataMeter2, CommonResource.cWarning + "!", MessageBoxButtons.YesNo,
			                               MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
			{
				return;
			}
			// An exception stops here: deletions already executed stay, and the error is shown
			// instead of the log entry and success message.
			try
			{
				string dt_min = MainVar.DateToDateTimeFormat(dtS);
				string dt_max = MainVar.DateToDateTimeFormat(dtE);
				string dt_min_plus_t = MainVar.DateToDateTimeFormat(dtSFix);
				// Sorted distinct source codes without -1; 10000 is added as a final boundary so
				// each selected code has a successor.
				var allSources = dslSourceType.AllDataSourcesList.Distinct().Where(s => s != -1 /* Нет данных */).OrderBy(i => i).ToList();
				if (!allSources.Contains(10000))
				{
					allSources.Add(10000);
					allSources.Sort();
				}
				// Each selected code i covers dr from i-4 up to the next code minus 4. With
				// sources [0, 100, 10000] and 100 selected, the condition is "(dr >= 96 AND dr <
				// 9996)". The last code is bounded only by int.MaxValue-4.
				string sqlWhere = !MainVar.UseSourceTypes || dslSourceType.DataSourcesList.Contains(-1) || silent
					? "1 = 1" // удаляем все данные (в т. ч. с NULL в поле dr)
					: string.Join(" OR ", dslSourceType.DataSourcesList.Distinct().OrderBy(i => i).Select(i => string.Format("(dr >= {0} AND dr < {1})",
					                                                                                                       i - 4,
					                                                                                                       (allSources.IndexOf(i) == allSources.Count - 1
						                                                                                                       ? int.MaxValue
						                                                                                                       : allSources[allSources.IndexOf(i) + 1]) - 4)).ToArray()); // НЕ удаляем записи с NULL

				if (cbGr.Checked)
				{
					// Every range here is half-open: dt from dt_min inclusive up to dt_max
					// exclusive.
					dm.ExecCommand("delete from d_gr where idFiders={0} and dt>={1} and dt<{2} AND ({3})", idFider, dt_min, dt_max, sqlWhere);
					dm.ExecCommand("delete from d_gr30 where idFiders={0} and dt>={1} and dt<{2} AND ({3})", idFider, dt_min, dt_max, sqlWhere);
				}
				if (cbAutoread.Checked)
				{
					// Rows with rcode 211 or 212 are never removed by this statement.
					dm.ExecCommand("delete from d_autoread where idFiders={0} and dt>={1} and dt<{2} and rcode<>211 and rcode<>212 AND ({3})", idFider, dt_min_plus_t, dt_max,
					               sqlWhere);
				}
				// The tables below ignore the source filter, so they are touched only when the
				// selection includes 0 or -1.
				bool checkAll = dslSourceType.DataSourcesList.Contains(0) || dslSourceType.DataSourcesList.Contains(-1);
				if (checkAll)
				{
					if (cbMultim.Checked)
					{
						dm.ExecCommand("delete from d_quality where idFiders={0} and dt>={1} and dt<{2}", idFider, dt_min, dt_max);
					}
					if (cbJournal.Checked)
					{
						dm.ExecCommand("delete from d_jurnal where idFiders={0} and dt>={1} and dt<{2}", idFider, dt_min, dt_max);
					}
					if (cbReport.Checked)
					{
						dm.ExecCommand("DELETE FROM d_report WHERE idfiders = {0} AND dt>={1} and dt<{2}", idFider, dt_min, dt_max);
					}
					if (cbPrognosis.Checked)
					{
						// In d_gr30 the period's rows with rcode 113 are removed and pr_val is
						// cleared on the rows that remain.
						dm.ExecCommand("DELETE FROM d_gr30 WHERE idfiders = {0} AND dt>={1} and dt<{2} and rcode={3}", idFider, dt_min, dt_max, 113);
						dm.ExecCommand("UPDATE d_gr30 set pr_val=null WHERE idfiders = {0} AND dt>={1} and dt<{2}", idFider, dt_min, dt_max);
					}
					// For interactive calls with Gr or Autoread checked, the earlier guard has
					// already returned, so only silent calls reach the parameter cleanup below.
					if (isFix && dtS < dtFix)
					{
						if (cbGr.Checked || cbAutoread.Checked)
						{
							DateTime maxDt = DateTime.MinValue;
							// Крайняя дата расчета
							for (int i = 1; i <= 4; i++)
							{
								DateTime curDt = DateTime.MinValue;
								// TryParse leaves curDt at DateTime.MinValue when a parameter is
								// missing or unparsable, so such a value never raises maxDt.
								DateTime.TryParse(dm.GetStringNE("select val from t_fidersParam where idFiders={0} and paramName='COMP_DAY_DR_{1}'", idFider, i), out curDt);
								if (curDt > maxDt)
								{
									maxDt = curDt;
								}
							}
							// If any of the four COMP_DAY_DR_ dates is later than the deletion
							// start, every COMP_DAY_DR_ parameter of the point is removed.
							if (maxDt > dtS)
							{
								// если есть параметры расчета, относящиеся к удаляемым данным - удалим их
								dm.ExecCommand("DELETE FROM t_fidersparam WHERE idfiders = {0} AND paramname like 'COMP_DAY_DR_%'", idFider, cFIXED_DAY);
							}
						}
					}
				}


				// пишем в лог
				string m = dm.GetString("select nametype from sp_typeschet where idtypeschet in (select idtypeschet from t_schet where idschet={0})", idMeter);
				m += "(" + dm.GetString("select serial from t_schet where idschet={0}", idMeter) + ")";
				// The message carries the meter id, type, serial and the requested range; for a
				// delete-all the end prints as DateTime.MaxValue.
				string message = String.Format(CommonResource.mComDelMeter2, idMeter, m, dtS.ToString(MainVar.cDTime), dtE.ToString(MainVar.cDTime));
				MainVar.ToDbLog(MainVar.DbLogMessageType.DeleteData, idFider, message);
				// The log entry is written for silent calls too; only the confirmation box is
				// suppressed.
				if (!silent)
				{
					MessageBox.Show(this, CommonResource.txtDelDataMet, CommonResource.cInformation, MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
			}
			catch (Exception ex)
			{
				// Errors are shown even for silent calls.
				MessageBox.Show(this, ex.Message, CommonResource.cError, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void SetSourceTypeEnable()
		{
			// The source filter affects only graph and reading deletions, so the list is enabled
			// only while one of those is checked.
			dslSourceType.Enabled = cbGr.Checked || cbAutoread.Checked;
		}

		private void cbAll_CheckedChanged(object sender, EventArgs e)
		{
			// The two delete buttons are mutually exclusive; both start disabled in the designer.
			btDelAll.Enabled = cbAll.Checked;
			btDelPer.Enabled = !btDelAll.Enabled;
		}

		private void btDelAll_Click(object sender, EventArgs e)
		{
			// The Tag round-trips through ToString and Parse to recover the installation
			// timestamp.
			delData(DateTime.Parse(dtBeg.Tag.ToString()), DateTime.MaxValue, true, false);
		}

		private void btDelPer_Click(object sender, EventArgs e)
		{
			// Picker values are clamped to the meter's window: the start is no earlier than the
			// installation Tag and the end no later than the removal Tag.
			DateTime dtS = dtBeg.Value;
			if (dtS < DateTime.Parse(dtBeg.Tag.ToString()))
			{
				dtS = DateTime.Parse(dtBeg.Tag.ToString());
			}
			DateTime dtE = dtEnd.Value;
			if (dtE > DateTime.Parse(dtEnd.Tag.ToString()))
			{
				dtE = DateTime.Parse(dtEnd.Tag.ToString());
			}
			delData(dtS, dtE, false, false);
		}

		private void dtBeg_ValueChanged(object sender, EventArgs e)
		{
			// Setting dtBeg.Value in the constructor raises this event when the value changes,
			// which first enables btDelPer while btDelAll is off.
			btDelPer.Enabled = !btDelAll.Enabled;
		}

		private void cbGr_CheckedChanged(object sender, EventArgs e)
		{
			// Checking Gr forces Prognosis on and locks it; unchecking Gr unlocks Prognosis but
			// leaves its state unchanged.
			cbPrognosis.Checked = cbGr.Checked || cbPrognosis.Checked;
			cbPrognosis.Enabled = !cbGr.Checked;
			 
			SetSourceTypeEnable();
		}

		private void cbAutoread_CheckedChanged(object sender, EventArgs e)
		{ 
			SetSourceTypeEnable();
		}

		/// <summary>
		///     Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// components holds designer-created components and may be null.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		///     Required method for Designer support - do not modify
		///     the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(delMeterDataF));
			this.p = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
			this.btCancel = new ComponentFactory.Krypton.Toolkit.KryptonButton();
			this.kryptonPanel2 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
			this.lblSourceType = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
			this.cbPrognosis = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
			this.cbReport = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
			this.cbJournal = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
			this.cbMultim = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
			this.cbAutoread = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
			this.cbGr = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
			this.kryptonLabel4 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
			this.dtEnd = new System.Windows.Forms.DateTimePicker();
			this.dtBeg = new System.Windows.Forms.DateTimePicker();
			this.lInfo = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
			this.txtMeter = new System.Windows.Forms.TextBox();
			this.btDelAll = new ComponentFactory.Krypton.Toolkit.KryptonButton();
			this.btDelPer = new ComponentFactory.Krypton.Toolkit.KryptonButton();
			this.kryptonLabel3 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
			this.txtFid = new System.Windows.Forms.TextBox();
			this.lMeter = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
			this.lFider = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
			this.cbAll = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
			this.dslSourceType = new ARM.DataSourcesListControl();
			((System.ComponentModel.ISupportInitialize)(this.p)).BeginInit();
			this.p.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.kryptonPanel2)).BeginInit();
			this.kryptonPanel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// p
			// 
			this.p.Controls.Add(this.btCancel);
			this.p.Controls.Add(this.kryptonPanel2);
			this.p.Dock = System.Windows.Forms.DockStyle.Fill;
			this.p.Location = new System.Drawing.Point(0, 0);
			this.p.Name = "p";
			this.p.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.ControlToolTip;
			this.p.Size = new System.Drawing.Size(376, 399);
			this.p.TabIndex = 0;
			// 
			// btCancel
			// 
			this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btCancel.Location = new System.Drawing.Point(262, 367);
			this.btCancel.Name = "btCancel";
			this.btCancel.Size = new System.Drawing.Size(100, 25);
			this.btCancel.TabIndex = 1;
			this.btCancel.Values.Image = ((System.Drawing.Image)(resources.GetObject("btCancel.Values.Image")));
			this.btCancel.Values.Text = "Закрыть";
			this.btCancel.Click += new System.EventHandler(this.kryptonButton1_Click);
			// 
			// kryptonPanel2
			// 
			this.kryptonPanel2.Controls.Add(this.dslSourceType);
			this.kryptonPanel2.Controls.Add(this.lblSourceType);
			this.kryptonPanel2.Controls.Add(this.cbPrognosis);
			this.kryptonPanel2.Controls.Add(this.cbReport);
			this.kryptonPanel2.Controls.Add(this.cbJournal);
			this.kryptonPanel2.Controls.Add(this.cbMultim);
			this.kryptonPanel2.Controls.Add(this.cbAutoread);
			this.kryptonPanel2.Controls.Add(this.cbGr);
			this.kryptonPanel2.Controls.Add(this.kryptonLabel4);
			this.kryptonPanel2.Controls.Add(this.dtEnd);
			this.kryptonPanel2.Controls.Add(this.dtBeg);
			this.kryptonPanel2.Controls.Add(this.lInfo);
			this.kryptonPanel2.Controls.Add(this.txtMeter);
			this.kryptonPanel2.Controls.Add(this.btDelAll);
			this.kryptonPanel2.Controls.Add(this.btDelPer);
			this.kryptonPanel2.Controls.Add(this.kryptonLabel3);
			this.kryptonPanel2.Controls.Add(this.txtFid);
			this.kryptonPanel2.Controls.Add(this.lMeter);
			this.kryptonPanel2.Controls.Add(this.lFider);
			this.kryptonPanel2.Controls.Add(this.cbAll);
			this.kryptonPanel2.Location = new System.Drawing.Point(12, 12);
			this.kryptonPanel2.Name = "kryptonPanel2";
			this.kryptonPanel2.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelAlternate;
			this.kryptonPanel2.Size = new System.Drawing.Size(350, 349);
			this.kryptonPanel2.TabIndex = 0;
			// 
			// lblSourceType
			// 
			this.lblSourceType.Location = new System.Drawing.Point(12, 236);
			this.lblSourceType.Name = "lblSourceType";
			this.lblSourceType.Size = new System.Drawing.Size(110, 20);
			this.lblSourceType.TabIndex = 20;
			this.lblSourceType.Values.Text = "Источник данных";
			// 
			// cbPrognosis
			// 
			this.cbPrognosis.Checked = true;
			this.cbPrognosis.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbPrognosis.Enabled = false;
			this.cbPrognosis.Location = new System.Drawing.Point(13, 209);
			this.cbPrognosis.Name = "cbPrognosis";
			this.cbPrognosis.Size = new System.Drawing.Size(263, 20);
			this.cbPrognosis.TabIndex = 19;
			this.cbPrognosis.Values.Text = "Удалить данные коммерческого прогноза";
			// 
			// cbReport
			// 
			this.cbReport.Checked = true;
			this.cbReport.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbReport.Location = new System.Drawing.Point(13, 185);
			this.cbReport.Name = "cbReport";
			this.cbReport.Size = new System.Drawing.Size(189, 20);
			this.cbReport.TabIndex = 18;
			this.cbReport.Values.Text = "Удалить журналы (газ, тепло)";
			// 
			// cbJournal
			// 
			this.cbJournal.Checked = true;
			this.cbJournal.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbJournal.Location = new System.Drawing.Point(13, 161);
			this.cbJournal.Name = "cbJournal";
			this.cbJournal.Size = new System.Drawing.Size(220, 20);
			this.cbJournal.TabIndex = 17;
			this.cbJournal.Values.Text = "Удалить журнал событий счетчика";
			// 
			// cbMultim
			// 
			this.cbMultim.Checked = true;
			this.cbMultim.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbMultim.Location = new System.Drawing.Point(13, 137);
			this.cbMultim.Name = "cbMultim";
			this.cbMultim.Size = new System.Drawing.Size(188, 20);
			this.cbMultim.TabIndex = 16;
			this.cbMultim.Values.Text = "Удалить параметры качества";
			// 
			// cbAutoread
			// 
			this.cbAutoread.Checked = true;
			this.cbAutoread.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbAutoread.Location = new System.Drawing.Point(13, 113);
			this.cbAutoread.Name = "cbAutoread";
			this.cbAutoread.Size = new System.Drawing.Size(131, 20);
			this.cbAutoread.TabIndex = 15;
			this.cbAutoread.Values.Text = "Удалить показания";
			this.cbAutoread.CheckedChanged += new System.EventHandler(this.cbAutoread_CheckedChanged);
			// 
			// cbGr
			// 
			this.cbGr.Checked = true;
			this.cbGr.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbGr.Location = new System.Drawing.Point(13, 89);
			this.cbGr.Name = "cbGr";
			this.cbGr.Size = new System.Drawing.Size(176, 20);
			this.cbGr.TabIndex = 14;
			this.cbGr.Values.Text = "Удалить суточные графики";
			this.cbGr.CheckedChanged += new System.EventHandler(this.cbGr_CheckedChanged);
			// 
			// kryptonLabel4
			// 
			this.kryptonLabel4.Location = new System.Drawing.Point(205, 265);
			this.kryptonLabel4.Name = "kryptonLabel4";
			this.kryptonLabel4.Size = new System.Drawing.Size(25, 20);
			this.kryptonLabel4.TabIndex = 13;
			this.kryptonLabel4.Values.Text = "по";
			// 
			// dtEnd
			// 
			this.dtEnd.CustomFormat = "";
			this.dtEnd.Format = System.Windows.Forms.DateTimePickerFormat.Short;
			this.dtEnd.Location = new System.Drawing.Point(234, 262);
			this.dtEnd.MinDate = new System.DateTime(2000, 1, 1, 0, 0, 0, 0);
			this.dtEnd.Name = "dtEnd";
			this.dtEnd.Size = new System.Drawing.Size(100, 20);
			this.dtEnd.TabIndex = 12;
			this.dtEnd.Value = new System.DateTime(2010, 1, 14, 0, 0, 0, 0);
			// 
			// dtBeg
			// 
			this.dtBeg.CustomFormat = "";
			this.dtBeg.Format = System.Windows.Forms.DateTimePickerFormat.Short;
			this.dtBeg.Location = new System.Drawing.Point(99, 262);
			this.dtBeg.MinDate = new System.DateTime(2000, 1, 1, 0, 0, 0, 0);
			this.dtBeg.Name = "dtBeg";
			this.dtBeg.Size = new System.Drawing.Size(100, 20);
			this.dtBeg.TabIndex = 4;
			this.dtBeg.Value = new System.DateTime(2010, 1, 14, 0, 0, 0, 0);
			this.dtBeg.ValueChanged += new System.EventHandler(this.dtBeg_ValueChanged);
			// 
			// lInfo
			// 
			this.lInfo.Location = new System.Drawing.Point(13, 63);
			this.lInfo.Name = "lInfo";
			this.lInfo.Size = new System.Drawing.Size(15, 20);
			this.lInfo.TabIndex = 11;
			this.lInfo.Values.Text = "-";
			// 
			// txtMeter
			// 
			this.txtMeter.Location = new System.Drawing.Point(98, 33);
			this.txtMeter.Name = "txtMeter";
			this.txtMeter.ReadOnly = true;
			this.txtMeter.Size = new System.Drawing.Size(235, 20);
			this.txtMeter.TabIndex = 9;
			// 
			// btDelAll
			// 
			this.btDelAll.Enabled = false;
			this.btDelAll.Location = new System.Drawing.Point(205, 319);
			this.btDelAll.Name = "btDelAll";
			this.btDelAll.Size = new System.Drawing.Size(129, 25);
			this.btDelAll.TabIndex = 8;
			this.btDelAll.Values.Image = ((System.Drawing.Image)(resources.GetObject("btDelAll.Values.Image")));
			this.btDelAll.Values.Text = "Удалить все";
			this.btDelAll.Click += new System.EventHandler(this.btDelAll_Click);
			// 
			// btDelPer
			// 
			this.btDelPer.Enabled = false;
			this.btDelPer.Location = new System.Drawing.Point(205, 288);
			this.btDelPer.Name = "btDelPer";
			this.btDelPer.Size = new System.Drawing.Size(129, 25);
			this.btDelPer.TabIndex = 2;
			this.btDelPer.Values.Image = ((System.Drawing.Image)(resources.GetObject("btDelPer.Values.Image")));
			this.btDelPer.Values.Text = "Удалить";
			this.btDelPer.Click += new System.EventHandler(this.btDelPer_Click);
			// 
			// kryptonLabel3
			// 
			this.kryptonLabel3.Location = new System.Drawing.Point(12, 265);
			this.kryptonLabel3.Name = "kryptonLabel3";
			this.kryptonLabel3.Size = new System.Drawing.Size(179, 36);
			this.kryptonLabel3.TabIndex = 7;
			this.kryptonLabel3.Values.Text = "Удалить       с\r\n(но не более, чем за полгода)";
			// 
			// txtFid
			// 
			this.txtFid.Location = new System.Drawing.Point(98, 7);
			this.txtFid.Name = "txtFid";
			this.txtFid.ReadOnly = true;
			this.txtFid.Size = new System.Drawing.Size(236, 20);
			this.txtFid.TabIndex = 3;
			// 
			// lMeter
			// 
			this.lMeter.Location = new System.Drawing.Point(12, 33);
			this.lMeter.Name = "lMeter";
			this.lMeter.Size = new System.Drawing.Size(57, 20);
			this.lMeter.TabIndex = 1;
			this.lMeter.Values.Text = "Счетчик";
			// 
			// lFider
			// 
			this.lFider.Location = new System.Drawing.Point(12, 7);
			this.lFider.Name = "lFider";
			this.lFider.Size = new System.Drawing.Size(78, 20);
			this.lFider.TabIndex = 0;
			this.lFider.Values.Text = "Точка учета";
			// 
			// cbAll
			// 
			this.cbAll.Location = new System.Drawing.Point(12, 312);
			this.cbAll.Name = "cbAll";
			this.cbAll.Size = new System.Drawing.Size(157, 36);
			this.cbAll.TabIndex = 10;
			this.cbAll.Values.Text = "Удалить за весь период\r\nустановки счетчика";
			this.cbAll.CheckedChanged += new System.EventHandler(this.cbAll_CheckedChanged);
			// 
			// dslSourceType
			// 
			this.dslSourceType.DataSourcesList = ((System.Collections.Generic.List<int>)(resources.GetObject("dslSourceType.DataSourcesList")));
			this.dslSourceType.DataSourcesListArr = new int[] {
        0};
			this.dslSourceType.DataSourcesListStr = "0";
			this.dslSourceType.Location = new System.Drawing.Point(128, 235);
			this.dslSourceType.Name = "dslSourceType";
			this.dslSourceType.Size = new System.Drawing.Size(205, 21);
			this.dslSourceType.TabIndex = 21;
			// 
			// delMeterDataF
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btCancel;
			this.ClientSize = new System.Drawing.Size(376, 399);
			this.Controls.Add(this.p);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = global::ARM.Properties.Resources.ConfIcon;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "delMeterDataF";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Удаление данных по счетчику";
			((System.ComponentModel.ISupportInitialize)(this.p)).EndInit();
			this.p.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.kryptonPanel2)).EndInit();
			this.kryptonPanel2.ResumeLayout(false);
			this.kryptonPanel2.PerformLayout();
			this.ResumeLayout(false);

		}

		#endregion
	}
}
