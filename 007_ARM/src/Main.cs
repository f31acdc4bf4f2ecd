/*
 * The MDI main window of the application, with the startup sequence in Load. Load fixes the number
 * format and restores the saved language and window geometry. It then passes a password check,
 * connects the shared MainVar.localDM, checks the database version and opens the accounting
 * window; startup stops early if a check fails. A bottom tab strip mirrors the MDI children, each
 * page's Tag holding its form. A one-second timer reconciles the pages with MdiChildren, and the
 * tab handlers activate the form behind a page. Closing asks for confirmation, saves window
 * geometry to Config, logs the logout and disconnects.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Net.Http;
using Common;
using System.Linq;
using ComponentFactory.Krypton.Toolkit;
using ComponentFactory.Krypton.Navigator;
using static ARM.MainVar;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Data;
using ARM.Properties;
using ARM.DetailVocListForms;
using static System.Windows.Forms.MdiLayout;

namespace ARM
{
	/// <summary>
	/// Описание класса Main.
	/// </summary>
	public class Main : Form
	{
		/// <summary>
		/// Passed to CheckVersion together with the "MIN_VERS_BALANCE" key during Load; if that
		/// check returns false the application exits before any child window opens.
		/// </summary>
		private const string MIN_DB_VERSION = "5.0.0";

		// Переменные класса
		public static bool isShowPan;
		/// <summary>
		/// Set from MainVar.localDM in Load after the password check. It is handed to the AccForm
		/// and Setup constructors and disconnected in Main_FormClosed.
		/// </summary>
		private DM dm;

		/// <summary>
		/// Re-entrancy guard for tcForms_SelectedPageChanged. That handler calls tsButtons_check,
		/// which assigns SelectedPage and can raise the same event again.
		/// </summary>
		private bool tabChanging;
		/// <summary>
		/// Требуется для работы конструктора форм Windows.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MenuStrip mnMain;
		private System.Windows.Forms.ToolStripMenuItem mnGeneral;
		private System.Windows.Forms.ToolStripMenuItem mnConf;
		private ComponentFactory.Krypton.Toolkit.KryptonManager krManager;
		private System.Windows.Forms.ToolStripMenuItem gdfgdToolStripMenuItem;
		private System.Windows.Forms.StatusStrip statusStrip;
		private System.Windows.Forms.ToolStripStatusLabel statusLab;
		private System.Windows.Forms.ToolStrip toolStrip;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
		private System.Windows.Forms.ToolStripButton btAbout;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
		private System.Windows.Forms.ToolStripButton btConf;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
		/// <summary>
		/// Ticks every 1000 ms (set in InitializeComponent). It is started in Load only when the
		/// tab panel is enabled, and it is restarted by tsButtons_check and tsButtons_drop.
		/// </summary>
		public System.Windows.Forms.Timer DropButtonsTimer;
		/// <summary>
		/// Docked at the bottom and hidden until more than one child window is open. Each
		/// KryptonPage's Tag holds the MDI child form it stands for.
		/// </summary>
		public ComponentFactory.Krypton.Navigator.KryptonNavigator tcForms;
		private System.Windows.Forms.ToolStripMenuItem mnSP;
        private System.Windows.Forms.ToolStripMenuItem mnWindows;
        private System.Windows.Forms.ToolStripMenuItem mnCascade;
        private System.Windows.Forms.ToolStripMenuItem mnTileVertical;
        private System.Windows.Forms.ToolStripMenuItem mnTileHorizontal;
        private System.Windows.Forms.ToolStripMenuItem mnCloseAll;
        private System.Windows.Forms.ToolStripMenuItem mnArrangeIcons;
        private System.Windows.Forms.ToolStripMenuItem mnAbout;
        private System.Windows.Forms.ToolStripMenuItem mnExit;
        private System.Windows.Forms.ToolStripMenuItem mnSPSchet;
        private System.Windows.Forms.ToolStripMenuItem mnVocVoc;
        private System.Windows.Forms.ToolStripMenuItem mnTransPower;
        private System.Windows.Forms.ToolStripMenuItem mnTransVolt;
        private System.Windows.Forms.ToolStripMenuItem mnConfNodeParam;
        private ToolStripMenuItem mnSetup;

        // Переменные класса
        public int GlobalRequestID = -1;

		/// <summary>
		/// Конструктор
		/// </summary>
		public Main()
		{
			//
			// Требуется для поддержки Конструктора форм Windows
			//
			InitializeComponent();
		}

		/// <summary>
		/// Обработчик события "Загрузка формы"
		/// </summary>
		private void Main_Load(object sender, EventArgs e)
		{
			// Меняем разделитель целой и дробной части с запятой на точку, что бы Формат('f2')
			// выдавал число с двумя знаками после точки в ГОСТЕ. Иначе пример числа:  '0,64'
			CultureInfo ci = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
			// The culture is cloned first because the object from CurrentCulture can be read-only.
			// Only the current thread's culture is replaced.
			ci.NumberFormat.NumberDecimalSeparator = ".";
			Thread.CurrentThread.CurrentCulture = ci;

			MainVar.mainForm = this;

            // BarTabOnly shows only the tab strip, so the pages work as switch buttons for the MDI
            // children rather than as content areas.
            tcForms.NavigatorMode = ComponentFactory.Krypton.Navigator.NavigatorMode.BarTabOnly;
            // Must run before the Config.Instance reads below: language, window size, location and
            // state.
            Config.Reload();

            // Выбрать нужный язык
            ILanguageTemplate activeLang = Languages.List.Find(element => element.ISOCode == Config.Instance.activeLanguage);

            // Если язык не найден - переключаемся на местный по умолчанию(EN)
            if (activeLang == null)
            {
                // The fallback is written back into Config.Instance, so Config.Save on close
                // stores "en" as the active language.
                Config.Instance.activeLanguage = "en";
                activeLang = Languages.List.Find(element => element.ISOCode == "en");
            }
            // Установить активный язык программы.
            MainVar.SetLanguage(activeLang);
            // Установить язык на форму
            SetLang();

            // Saved bounds are applied only for a non-maximized start. A size needs height over 40
            // and width over 180, so 150x300 is ignored. A location needs both coordinates
            // non-negative, so (-8, -8) is ignored.
            if (Config.Instance.MainConfFormState != FormWindowState.Maximized)
			{
				if (Config.Instance.MainConfSize.Height > 40 && Config.Instance.MainConfSize.Width > 180)
					Size = Config.Instance.MainConfSize;
				if (Config.Instance.MainConfPoint.X >= 0 && Config.Instance.MainConfPoint.Y >= 0)
					Location = Config.Instance.MainConfPoint;
			}
			// The window state is applied after size and location, so a maximized window still
			// keeps the restored bounds underneath.
			WindowState = Config.Instance.MainConfFormState;

            Pwd.showInTaskBar = false;
            // Any non-zero result from the password check ends the application. The return stops
            // the rest of Load, so dm stays null in that case.
            if (Pwd.CheckPwd("", "", true, 5, true, null) != 0)
			{
				Application.Exit();
				return;
			}


			// An already existing localDM is reused; otherwise one is created and connected with a
			// null argument.
			if (MainVar.localDM == null)
			{
				MainVar.localDM = new DM();
				MainVar.localDM.Connect(null);
			}
			dm = MainVar.localDM;

			DB_VERS = GetParamStr("DB_VERSION", false);
			// Placeholders {6}–{10} are resource labels and {0}–{5} are values, giving label-value
			// pairs. The database type and version sit together in parentheses, followed by the
			// assembly version.
			statusLab.Text = string.Format("{6}-{0} {7}-{1} {8}-{2} ({3}, {9}-{4}) {10}-{5}",
				Config.Instance.UserName, Config.Instance.Server, Config.Instance.DataBase, Config.Instance.DB_TYPE, DB_VERS,
				Assembly.GetExecutingAssembly().GetName().Version, CommonResource.cUser, CommonResource.cServer, CommonResource.cDB2, CommonResource.cDBvers, CommonResource.cAppVers);

			// Проверка версии БД
			if (!CheckVersion("MIN_VERS_BALANCE", MIN_DB_VERSION))
			{
				Application.Exit();
				return;
			}

			// SetAccess runs only when useEcRole is false; its body here is empty.
			if (!MainVar.UserInfo.useEcRole)
				SetAccess();

			MainVar.UserInfo.SetAllowedFunctions(this);

			Program.dbManager = global::Common.dbManager.newInstance();

			// ilConfTree is the MainVar static reached through the using static import, so the
			// next line fills the same list through MainVar.ilConfTree.
			ilConfTree = new imListControl().ilConfTree;
			dm.LoadTreeImg(MainVar.ilConfTree);

            Config.Instance.ShowGroup = GetShowGroup();

            // PerformClick runs mnConf_Click, so the accounting window opens automatically only
            // when no child window exists yet.
            if (MdiChildren.Count() == 0)
                mnConf.PerformClick();
    
            // Подгрузка вкладок в TabControl
            isShowPan = Config.Instance.ShowPanForm;
            // The bar needs at least two children as well as the panel option; with a single open
            // window it stays hidden.
            tcForms.Visible = (MdiChildren.Length > 1) && isShowPan;
            if (isShowPan)
                DropButtonsTimer.Start();
        }

        /// <summary>
        /// Перевод формы и её элементов на выбранный пользователем язык.
        /// </summary>
        private void SetLang()
        {
            // Задаём значение LangTitle... примечание: Отображаемые формами заголовки определяются конструктором и локализацию не требуют.
            AboutW.LangTitle = CommonResource.frmBalansMeter;

            this.Text = CommonResource.frmBalansMeter;
            mnGeneral.Text = CommonResource.mnGeneral;
            mnConf.Text = CommonResource.btWork;
            mnSetup.Text = CommonResource.mnConfig;
            mnSP.Text = CommonResource.mnSP;
            mnSPSchet.Text = CommonResource.mnSPSchet;
            mnVocVoc.Text = CommonResource.titleVocabList;
            mnTransPower.Text = CommonResource.vocTransPower;
            mnTransVolt.Text = CommonResource.vocTransVolt;
            mnConfNodeParam.Text = CommonResource.cNodeParamJournal;
            mnWindows.Text = CommonResource.mnWindows;
            mnCascade.Text = CommonResource.mnCascade;
            mnTileVertical.Text = CommonResource.mnTileVertical;
            mnTileHorizontal.Text = CommonResource.mnTileHorizontal;
            mnCloseAll.Text = CommonResource.mnCloseAll;
            mnArrangeIcons.Text = CommonResource.mnArrangeIcons;
            mnAbout.Text = CommonResource.mnAbout;
            mnExit.Text = CommonResource.mnExit;

            // The toolbar buttons copy the menu texts, so they must be set after the menu items
            // have been translated.
            btConf.Text = mnConf.Text;
            btConf.ToolTipText = btConf.Text;
            btAbout.Text = mnAbout.Text;
            btAbout.ToolTipText = btAbout.Text;
        }

		/// <summary>
		/// Обработчик события "Закрытие формы"
		/// </summary>
		private void Main_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			// Only OK lets the close continue. Cancel or dismissing the box cancels it, and when
			// AskExit is false no question is asked.
			if (Config.Instance.AskExit && MessageBox.Show(this, CommonResource.mConfQuitQ, CommonResource.cExit,
				MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation) != DialogResult.OK)
				e.Cancel = true;
		}

		/// <summary>
		/// Обработчик события "Форма закрыта"
		/// </summary>
		private void Main_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
		{
			// Size and location are saved only in the Normal state, so maximized bounds never
			// overwrite the restore bounds.
			if (WindowState == FormWindowState.Normal)
			{
				Config.Instance.MainConfSize = this.Size;
				Config.Instance.MainConfPoint = this.Location;
			}
			// A minimized state is not stored, so the previously saved state stays in Config and
			// the next start does not open minimized.
			if (WindowState != FormWindowState.Minimized)
				Config.Instance.MainConfFormState = WindowState;

			Config.Instance.Save();
			ToDbLog(DbLogMessageType.UserInfo, MainVar.UserInfo.userId, String.Format(CommonResource.logUserLogout, MainVar.UserInfo.userName, MainVar.CurrentAppName));
			// dm is null when Load returned at the password step, before it was assigned.
			if (dm != null)
			{
				dm.Disconnect();
			}
		}


		/// <summary>
		/// Устанавливает разрешения на меню пользветеля
		/// </summary>
		private void SetAccess()
		{
		}

		/// <summary>
		/// Нажатие на кнопку учет
		/// </summary>
		private void mnConf_Click(object sender, System.EventArgs e)
		{
            try
            {
                // Keeps a single AccForm: an existing instance is reused. Activate runs in both
                // branches so the window comes to the front.
                AccForm f = (AccForm)MdiChildren.FirstOrDefault(f1 => f1.GetType() == typeof(AccForm));
                if (f == null)
                {
                    f = new AccForm(dm);
                    f.MdiParent = this;
                    f.Show();
                }
                f.Activate();
            }
            catch (Exception ex)
            {
                Err.ShowError(CommonResource.cError, CommonResource.mCantCreateSetupForm, ex.ToString());
            }
        }
        
        /// <summary>
        /// Нажатие на кнопку Конфигурации рабочего места
        /// </summary>
        private void mnSetup_Click(object sender, System.EventArgs e)
        { }

        /// <summary>
        /// Окно работы с виртуальным типом для узла конфигурации
        /// </summary>
        private void mnTypeConfNode_Click(object sender, EventArgs e)
        {}

        /// <summary>
        /// Обработчик события "Выбор параметров учета для узла"
        /// </summary>
        private void mnConfNodeParam_Click(object sender, EventArgs e)
        {
            // The two false values select the VocTypeNodeParam constructor taking (bool, bool);
            // see ShowSingleWindow.
            ShowSingleWindow(typeof(VocTypeNodeParam), true, false, false);
        }
		private void mnSchetLink_Click(object sender, EventArgs e)
		{}

		private void mnReplaceHistory_Click(object sender, EventArgs e)
		{}

        // Запускает окно в единственном экземпляре, ищет его среди поддочерних, а если отсутствует, создаёт с указанными конструктору параметрами
        private void ShowSingleWindow(Type type, bool confIcon, params object[] parameters)
        {
            try
            {
                // Matching uses the exact runtime type, so a subclass of the requested type is not
                // treated as the same window.
                Form f = MdiChildren.FirstOrDefault(f1 => f1.GetType() == type);
                if (f == null)
                {
                    // The constructor is chosen from the runtime types of the arguments, e.g.
                    // (false, true, false) looks up (Boolean, Boolean, Boolean). When no
                    // constructor matches, GetConstructor returns null, Invoke then throws, and
                    // the empty catch leaves no window and no message.
                    f = (Form)type.GetConstructor(parameters.Select(p => p.GetType()).ToArray()).Invoke(parameters);
                    f.MdiParent = this;
                    if (confIcon)
                        f.Icon = Resources.ConfIcon;
                    f.Show();
                }
                else
                {
                    // An existing instance is brought forward with Refresh and Focus instead of
                    // Activate.
                    Refresh();
                    f.Focus();
                }
            }
            catch { }
        }

        /// <summary>
        /// окно выбора параметров начисления для узла конфигурации
        /// </summary>
        private void mnNodeParam_Click(object sender, EventArgs e)
        {}

        #region Windows

        /// <summary>
        /// Обработчик события "Разместить каскадом"
        /// </summary>
        private void mnCascade_Click(object sender, System.EventArgs e)
        {
            // Cascade and the other layout names come from the using static import of MdiLayout.
            LayoutMdi(Cascade);
        }

        /// <summary>
        /// Обработчик события "Разместить вертикально"
        /// </summary>
        private void mnTileVertical_Click(object sender, System.EventArgs e)
        {
            LayoutMdi(TileVertical);
        }

        /// <summary>
        /// Обработчик события "Разместить горизонтально"
        /// </summary>
        private void mnTileHorizontal_Click(object sender, System.EventArgs e)
        {
            LayoutMdi(TileHorizontal);
        }

        /// <summary>
        /// Обработчик события "Закрыть все"
        /// </summary>
        private void mnCloseAll_Click(object sender, System.EventArgs e)
        {
            // MdiChildren returns an array, so forms closing during the loop do not change the
            // sequence being iterated.
            foreach (Form f in this.MdiChildren)
            {
                f.Close();
            }
        }

        /// <summary>
        /// Обработчик события "Упорядочить иконки"
        /// </summary>
        private void mnArrangeIcons_Click(object sender, System.EventArgs e)
        {
            LayoutMdi(ArrangeIcons);
        }

        private void mnExit_Click(object sender, System.EventArgs e)
        {
            Close();
        }

		/// <summary>
		/// Обработчик события "О программе"
		/// </summary>
		private void mnAbout_Click(object sender, System.EventArgs e)
		{
			// Any exception from the dialog is swallowed, and the finally block disposes the
			// dialog in every case.
			AboutW f = new AboutW();
			try
			{
				f.ShowDialog(this);
			}
			catch
			{
			}
			finally
			{
				f.Dispose();
			}
		}


		/// <summary>
		/// Обработчик события "mnGeneral open"
		/// </summary>
		private void mnGeneral_DropDownOpening(object sender, EventArgs e)
		{
            dm.GetNumber("select val from t_sysParam where paramName='EXTEND_CONF_TREE'");
		}

        #endregion

        #region FormInteraction

        private void Main_KeyDown(object sender, KeyEventArgs e)
		{
		}

		private void mnTheEnd_Click(object sender, EventArgs e)
		{
		}

		private void mnPostach_Click(object sender, EventArgs e)
		{
		}

		private void mnOSR_Click(object sender, EventArgs e)
		{
		}

		private void tsButtons_create(string name, object f)
		{
			// Builds one tab for a child window: the title is the form's Text at creation time and
			// is not updated later. The Tag holds the form, and the page's close button is wired
			// to bt_CloseTabClick.
			KryptonPage kp = new KryptonPage();
			kp.Text = name;
			kp.Tag = f;
			ButtonSpecAny bouton = new ButtonSpecAny();
			bouton.Type = PaletteButtonSpecStyle.Close;
			bouton.Click += new EventHandler(bt_CloseTabClick);
			kp.ButtonSpecs.Add(bouton);
			tcForms.Pages.Add(kp);
		}

		private void bt_CloseTabClick(object sender, System.EventArgs e)
		{
			try
			{
				// The close button's Owner is the page, and the page's Tag is matched by reference
				// against the children. tsButtons_drop then removes pages whose form is gone; a
				// form that cancels its Close keeps its page.
				if (sender != null && ((ButtonSpecAny)sender).Owner is KryptonPage)
				{
					KryptonPage kryptPage = (((ButtonSpecAny)sender).Owner as KryptonPage);

					foreach (Form f in this.MdiChildren)
					{
						if (f == kryptPage.Tag)
						{
							f.Close();
							tsButtons_check();
							break;
						}
					}
					tsButtons_drop();
				}
			}
			catch
			{}
		}

		private void tsButtons_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			tsButtons_Click(e.ClickedItem, null);
		}

		private void tsButtons_Click(object sender, System.EventArgs e)
		{
			foreach (Form f in this.MdiChildren)
			{
				TabPage tp = sender as TabPage;
				if (f == tp.Tag)
				{
					f.Activate();
					tsButtons_check();
					return;
				}
			}
			return;
		}

		public void tsButtons_check()
		{
			try
			{
				// Selects the first page whose Tag is the active child. Errors are ignored and the
				// timer is restarted whether or not a page matched.
				Form afr = this.ActiveMdiChild;
				foreach (KryptonPage kp in tcForms.Pages)
				{
					if ((Form)kp.Tag == afr)
					{
						tcForms.SelectedPage = kp;
						break;
					}
				}
			}
			catch {}
            DropButtonsTimer.Start();
		}

		public void tsButtons_drop()
		{
			// The timer is stopped during reconciliation and restarted at the end, so the next
			// tick comes a full interval after this pass.
			DropButtonsTimer.Stop();
			try
			{
				bool bok = false;
				// The first pass drops pages whose form is no longer a child. The second pass adds
				// a page for each child without one. Example: children A and B with pages A and C
				// removes C, adds nothing, then selects the page of the active child.
				foreach (KryptonPage kp in tcForms.Pages)
				{
					bok = false;
                    Form fr = (Form)kp.Tag;
					foreach (Form f in this.MdiChildren)
					{
						if (fr == f)
						{
							bok = true;
							break;
						}
					}
					if (!bok && tcForms.Pages.Contains(kp))
					{
						// Выброс
						tcForms.Pages.Remove(kp);
					}
				}
				foreach (Form f in this.MdiChildren)
				{
					bok = false;
					foreach (KryptonPage kp in tcForms.Pages)
					{
						if ((Form)kp.Tag == f)
							bok = true;
					}
					if (!bok)
					{
						// Добавление
						tsButtons_create(f.Text, f);
					}
				}
				tsButtons_check();
			} catch {}
            DropButtonsTimer.Start();
		}

		private void DropButtonsTimer_Tick(object sender, System.EventArgs e)
		{
            // Pages are synced only when the panel is on, but visibility is recomputed on every
            // tick. Closing down to one child hides the bar within about a second.
            if (isShowPan)
				tsButtons_drop();
			tcForms.Visible = (MdiChildren.Length > 1) && isShowPan;
		}

		private void tcForms_SelectedPageChanged(object sender, EventArgs e)
		{
			// Ignores the event while this handler's own tsButtons_check call changes the
			// selection.
			if (tabChanging) return;
			tabChanging = true;
			try
			{
				KryptonPage kp = tcForms.SelectedPage;
				foreach (Form f in this.MdiChildren)
				{
					if (f == (Form)kp.Tag)
					{
						f.Activate();
						tsButtons_check();
						break;
					}
				}
			}
			catch { }
			tabChanging = false;
		}
		#endregion FormInteraction

		#region Справочники
		private void mnVocVoc_Click(object sender, EventArgs e)
        {
            // Three bools select DetailVocList's (bool, bool, bool) constructor; only one instance
            // is opened.
            ShowSingleWindow(typeof(DetailVocList), true, false, true, false);
		}

		private void mnSPSchet_Click(object sender, EventArgs e)
		{
		}

		private void mnTransPower_Click(object sender, EventArgs e)
		{
			// Unlike ShowSingleWindow there is no search for an existing instance, so each click
			// opens another VocTrans window.
			VocTrans _frm = new VocTrans(MainVar.localDM, 1) { MdiParent = this };
			_frm.Show();
			this.Refresh();
		}

		private void mnTransVolt_Click(object sender, EventArgs e)
		{
			VocTrans _frm = new VocTrans(MainVar.localDM, 2) { MdiParent = this };
			_frm.Show();
			this.Refresh();
		}
		#endregion

		/// <summary>
		/// Wired to mnSetup, which InitializeComponent makes invisible. It follows the same
		/// single-instance pattern as mnConf_Click, with errors reported through Err.ShowError.
		/// </summary>
		private void mnSetup_Click_1(object sender, EventArgs e)
		{
            try
            {
                Setup f = (Setup)(MdiChildren.FirstOrDefault(f1 => f1.GetType() == typeof(Setup)));
                if (f == null)
                {
                    f = new Setup(dm);
                    f.MdiParent = this;
                    f.Show();
                }
                f.Activate();
            }
            catch (Exception ex)
            {
                Err.ShowError(CommonResource.cError, CommonResource.mCantCreateSetupForm, ex.ToString());
            }
        }

		#region Код, автоматически созданный конструктором форм Windows

		/// <summary>
		/// Освободить все используемые ресурсы.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Disposes the designer container, which also owns krManager and DropButtonsTimer,
			// before the base form disposes its controls.
			if (disposing && components != null)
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
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Main));
			this.mnMain = new System.Windows.Forms.MenuStrip();
			this.mnGeneral = new System.Windows.Forms.ToolStripMenuItem();
			this.mnConf = new System.Windows.Forms.ToolStripMenuItem();
			this.mnSetup = new System.Windows.Forms.ToolStripMenuItem();
			this.mnSP = new System.Windows.Forms.ToolStripMenuItem();
			this.mnSPSchet = new System.Windows.Forms.ToolStripMenuItem();
			this.mnVocVoc = new System.Windows.Forms.ToolStripMenuItem();
			this.mnTransPower = new System.Windows.Forms.ToolStripMenuItem();
			this.mnTransVolt = new System.Windows.Forms.ToolStripMenuItem();
			this.mnConfNodeParam = new System.Windows.Forms.ToolStripMenuItem();
			this.mnWindows = new System.Windows.Forms.ToolStripMenuItem();
			this.mnCascade = new System.Windows.Forms.ToolStripMenuItem();
			this.mnTileVertical = new System.Windows.Forms.ToolStripMenuItem();
			this.mnTileHorizontal = new System.Windows.Forms.ToolStripMenuItem();
			this.mnCloseAll = new System.Windows.Forms.ToolStripMenuItem();
			this.mnArrangeIcons = new System.Windows.Forms.ToolStripMenuItem();
			this.mnAbout = new System.Windows.Forms.ToolStripMenuItem();
			this.mnExit = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
			this.krManager = new ComponentFactory.Krypton.Toolkit.KryptonManager(this.components);
			this.gdfgdToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.statusStrip = new System.Windows.Forms.StatusStrip();
			this.statusLab = new System.Windows.Forms.ToolStripStatusLabel();
			this.toolStrip = new System.Windows.Forms.ToolStrip();
			this.btConf = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
			this.btAbout = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.DropButtonsTimer = new System.Windows.Forms.Timer(this.components);
			this.tcForms = new ComponentFactory.Krypton.Navigator.KryptonNavigator();
			this.mnMain.SuspendLayout();
			this.statusStrip.SuspendLayout();
			this.toolStrip.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.tcForms)).BeginInit();
			this.tcForms.SuspendLayout();
			this.SuspendLayout();
			// 
			// mnMain
			// 
			this.mnMain.BackColor = System.Drawing.Color.LightBlue;
			this.mnMain.Font = new System.Drawing.Font("Segoe UI", 9F);
			this.mnMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.mnGeneral,
			this.mnSP,
			this.mnWindows,
			this.mnAbout,
			this.mnExit});
			this.mnMain.Location = new System.Drawing.Point(0, 0);
			this.mnMain.MdiWindowListItem = this.mnWindows;
			this.mnMain.Name = "mnMain";
			this.mnMain.Size = new System.Drawing.Size(974, 24);
			this.mnMain.TabIndex = 0;
			this.mnMain.Text = "menuStrip1";
			// 
			// mnGeneral
			// 
			this.mnGeneral.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.mnConf,
			this.mnSetup});
			this.mnGeneral.Name = "mnGeneral";
			this.mnGeneral.Size = new System.Drawing.Size(59, 20);
			this.mnGeneral.Text = "Общие";
			this.mnGeneral.DropDownOpening += new System.EventHandler(this.mnGeneral_DropDownOpening);
			// 
			// mnConf
			// 
			this.mnConf.Image = ((System.Drawing.Image)(resources.GetObject("mnConf.Image")));
			this.mnConf.Name = "mnConf";
			this.mnConf.Size = new System.Drawing.Size(180, 22);
			this.mnConf.Text = "Учет";
			this.mnConf.Click += new System.EventHandler(this.mnConf_Click);
			// 
			// mnSetup
			// 
			this.mnSetup.Name = "mnSetup";
			this.mnSetup.Size = new System.Drawing.Size(180, 22);
			this.mnSetup.Text = "Конфигурация";
			this.mnSetup.Visible = false;
			this.mnSetup.Click += new System.EventHandler(this.mnSetup_Click_1);
			// 
			// mnSP
			// 
			this.mnSP.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.mnSPSchet,
			this.mnVocVoc,
			this.mnTransPower,
			this.mnTransVolt,
			this.mnConfNodeParam});
			this.mnSP.Name = "mnSP";
			this.mnSP.Size = new System.Drawing.Size(94, 20);
			this.mnSP.Text = "Справочники";
			// 
			// mnSPSchet
			// 
			this.mnSPSchet.Name = "mnSPSchet";
			this.mnSPSchet.Size = new System.Drawing.Size(273, 22);
			this.mnSPSchet.Text = "Довідник типів лічильників";
			this.mnSPSchet.Visible = false;
			this.mnSPSchet.Click += new System.EventHandler(this.mnSPSchet_Click);
			// 
			// mnVocVoc
			// 
			this.mnVocVoc.Name = "mnVocVoc";
			this.mnVocVoc.Size = new System.Drawing.Size(273, 22);
			this.mnVocVoc.Text = "Каталог довідників";
			this.mnVocVoc.Click += new System.EventHandler(this.mnVocVoc_Click);
			// 
			// mnTransPower
			// 
			this.mnTransPower.Name = "mnTransPower";
			this.mnTransPower.Size = new System.Drawing.Size(273, 22);
			this.mnTransPower.Text = "Довідник силових трансформаторів";
			this.mnTransPower.Click += new System.EventHandler(this.mnTransPower_Click);
			// 
			// mnTransVolt
			// 
			this.mnTransVolt.Name = "mnTransVolt";
			this.mnTransVolt.Size = new System.Drawing.Size(273, 22);
			this.mnTransVolt.Text = "Довідник трансформаторів напруги";
			this.mnTransVolt.Click += new System.EventHandler(this.mnTransVolt_Click);
			this.mnConfNodeParam.Name = "mnConfNodeParam";
			this.mnConfNodeParam.Size = new System.Drawing.Size(273, 22);
			this.mnConfNodeParam.Click += new System.EventHandler(this.mnConfNodeParam_Click);
			// 
			// mnWindows
			// 
			this.mnWindows.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.mnCascade,
			this.mnTileVertical,
			this.mnTileHorizontal,
			this.mnCloseAll,
			this.mnArrangeIcons});
			this.mnWindows.Name = "mnWindows";
			this.mnWindows.Size = new System.Drawing.Size(47, 20);
			this.mnWindows.Text = "&Окна";
			// 
			// mnCascade
			// 
			this.mnCascade.Name = "mnCascade";
			this.mnCascade.Size = new System.Drawing.Size(176, 22);
			this.mnCascade.Text = "&Каскад";
			this.mnCascade.Click += new System.EventHandler(this.mnCascade_Click);
			// 
			// mnTileVertical
			// 
			this.mnTileVertical.Name = "mnTileVertical";
			this.mnTileVertical.Size = new System.Drawing.Size(176, 22);
			this.mnTileVertical.Text = "&Вертикально";
			this.mnTileVertical.Click += new System.EventHandler(this.mnTileVertical_Click);
			// 
			// mnTileHorizontal
			// 
			this.mnTileHorizontal.Name = "mnTileHorizontal";
			this.mnTileHorizontal.Size = new System.Drawing.Size(176, 22);
			this.mnTileHorizontal.Text = "&Горизонтально";
			this.mnTileHorizontal.Click += new System.EventHandler(this.mnTileHorizontal_Click);
			// 
			// mnCloseAll
			// 
			this.mnCloseAll.Name = "mnCloseAll";
			this.mnCloseAll.Size = new System.Drawing.Size(176, 22);
			this.mnCloseAll.Text = "&Закрыть все";
			this.mnCloseAll.Click += new System.EventHandler(this.mnCloseAll_Click);
			// 
			// mnArrangeIcons
			// 
			this.mnArrangeIcons.Name = "mnArrangeIcons";
			this.mnArrangeIcons.Size = new System.Drawing.Size(176, 22);
			this.mnArrangeIcons.Text = "Вы&строить иконки";
			this.mnArrangeIcons.Click += new System.EventHandler(this.mnArrangeIcons_Click);
			// 
			// mnAbout
			// 
			this.mnAbout.Name = "mnAbout";
			this.mnAbout.Size = new System.Drawing.Size(94, 20);
			this.mnAbout.Text = "О программе";
			this.mnAbout.Click += new System.EventHandler(this.mnAbout_Click);
			// 
			// mnExit
			// 
			this.mnExit.Name = "mnExit";
			this.mnExit.Size = new System.Drawing.Size(54, 20);
			this.mnExit.Text = "Выход";
			this.mnExit.Click += new System.EventHandler(this.mnExit_Click);
			// 
			// toolStripMenuItem2
			// 
			this.toolStripMenuItem2.Name = "toolStripMenuItem2";
			this.toolStripMenuItem2.Size = new System.Drawing.Size(320, 6);
			// 
			// krManager
			// 
			this.krManager.GlobalPaletteMode = ComponentFactory.Krypton.Toolkit.PaletteModeManager.Office2007Blue;
			// 
			// gdfgdToolStripMenuItem
			// 
			this.gdfgdToolStripMenuItem.Name = "gdfgdToolStripMenuItem";
			this.gdfgdToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
			this.gdfgdToolStripMenuItem.Text = "gdfgd";
			// 
			// statusStrip
			// 
			this.statusStrip.Font = new System.Drawing.Font("Segoe UI", 9F);
			this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.statusLab});
			this.statusStrip.Location = new System.Drawing.Point(0, 532);
			this.statusStrip.Name = "statusStrip";
			this.statusStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.ManagerRenderMode;
			this.statusStrip.Size = new System.Drawing.Size(974, 22);
			this.statusStrip.TabIndex = 3;
			this.statusStrip.Text = "StatusStrip";
			// 
			// statusLab
			// 
			this.statusLab.Name = "statusLab";
			this.statusLab.Size = new System.Drawing.Size(12, 17);
			this.statusLab.Text = "-";
			// 
			// toolStrip
			// 
			this.toolStrip.BackColor = System.Drawing.Color.LightBlue;
			this.toolStrip.Font = new System.Drawing.Font("Segoe UI", 9F);
			this.toolStrip.ImageScalingSize = new System.Drawing.Size(32, 32);
			this.toolStrip.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.btConf,
			this.toolStripSeparator6,
			this.btAbout,
			this.toolStripSeparator3});
			this.toolStrip.Location = new System.Drawing.Point(0, 24);
			this.toolStrip.Name = "toolStrip";
			this.toolStrip.Size = new System.Drawing.Size(974, 39);
			this.toolStrip.Stretch = true;
			this.toolStrip.TabIndex = 4;
			this.toolStrip.Text = "ToolStrip";
			// 
			// btConf
			// 
			this.btConf.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btConf.Image = ((System.Drawing.Image)(resources.GetObject("btConf.Image")));
			this.btConf.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btConf.Name = "btConf";
			this.btConf.Size = new System.Drawing.Size(36, 36);
			this.btConf.Text = "Конфигурация";
			this.btConf.ToolTipText = "Конфигурация";
			this.btConf.Click += new System.EventHandler(this.mnConf_Click);
			// 
			// toolStripSeparator6
			// 
			this.toolStripSeparator6.AutoSize = false;
			this.toolStripSeparator6.Name = "toolStripSeparator6";
			this.toolStripSeparator6.Size = new System.Drawing.Size(24, 39);
			// 
			// btAbout
			// 
			this.btAbout.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btAbout.Image = ((System.Drawing.Image)(resources.GetObject("btAbout.Image")));
			this.btAbout.ImageTransparentColor = System.Drawing.Color.Transparent;
			this.btAbout.Name = "btAbout";
			this.btAbout.Size = new System.Drawing.Size(36, 36);
			this.btAbout.Text = "О программе ...";
			this.btAbout.Click += new System.EventHandler(this.mnAbout_Click);
			// 
			// toolStripSeparator3
			// 
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			this.toolStripSeparator3.Size = new System.Drawing.Size(6, 39);
			this.toolStripSeparator3.Visible = false;
			// 
			// DropButtonsTimer
			// 
			this.DropButtonsTimer.Interval = 1000;
			this.DropButtonsTimer.Tick += new System.EventHandler(this.DropButtonsTimer_Tick);
			// 
			// tcForms
			// 
			this.tcForms.AutoSize = true;
			this.tcForms.Bar.BarOrientation = ComponentFactory.Krypton.Toolkit.VisualOrientation.Bottom;
			this.tcForms.Button.CloseButtonDisplay = ComponentFactory.Krypton.Navigator.ButtonDisplay.Hide;
			this.tcForms.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.tcForms.Location = new System.Drawing.Point(0, 507);
			this.tcForms.Name = "tcForms";
			this.tcForms.Size = new System.Drawing.Size(974, 25);
			this.tcForms.TabIndex = 12;
			this.tcForms.Visible = false;
			this.tcForms.SelectedPageChanged += new System.EventHandler(this.tcForms_SelectedPageChanged);
			// 
			// Main
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(974, 554);
			this.Controls.Add(this.tcForms);
			this.Controls.Add(this.toolStrip);
			this.Controls.Add(this.statusStrip);
			this.Controls.Add(this.mnMain);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.IsMdiContainer = true;
			this.KeyPreview = true;
			this.MainMenuStrip = this.mnMain;
			this.Name = "Main";
			this.Text = "Учет балансовых счетчиков";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Main_FormClosing);
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Main_FormClosed);
			this.Load += new System.EventHandler(this.Main_Load);
			this.mnMain.ResumeLayout(false);
			this.mnMain.PerformLayout();
			this.statusStrip.ResumeLayout(false);
			this.statusStrip.PerformLayout();
			this.toolStrip.ResumeLayout(false);
			this.toolStrip.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.tcForms)).EndInit();
			this.tcForms.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
