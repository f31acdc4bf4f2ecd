/*
 * Windows form that picks a saved database entry, connects to it and, on databases of version 4.3
 * or later, manages the Windows services that each service-manager module recorded in that
 * database reports. Entries come from Schemas.xml and its schema file Schemas_.xml in the startup
 * folder, and are bound to cbSchema. Control flows in a chain of events: choosing an entry
 * connects and fills grManagers, the current grid row loads that module's active services into
 * cbServices, and the chosen service becomes currentServ, from which UpdateButtons sets every
 * action button. Each action sends a command through DBCommandManager using the shared localDM and
 * managID, copies the returned status into the selected combo item, and then calls UpdateButtons
 * again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;
using ecServicesManager;
using System.ServiceProcess;

namespace ARM
{
    public partial class RemoteServicesManagerF : KryptonForm
    {
        /// <summary>
        /// Folder holding the entry files; the initializer is empty, so the constructor always
        /// replaces it with the startup folder.
        /// </summary>
        readonly string SchemaPath = "";

        /// <summary>
        /// Rebuilt on every LoadDbList call and used as the data source of cbSchema.
        /// </summary>
        private DataSet dsSchemas;
        /// <summary>
        /// Created on the first accepted entry, then disconnected and reconnected on each later
        /// one; every DBCommandManager call uses it.
        /// </summary>
        private DM localDM;
        /// <summary>
        /// Serves as both the table name and the base name of the two XML files.
        /// </summary>
        private static string cSchemas = "Schemas";
        private bool useServManager;
        /// <summary>
        /// Shown in lDbVers; empty whenever no entry is connected.
        /// </summary>
        private string dbVers = "";
        /// <summary>
        /// Module id of the current grid row; UpdateManagers and every failure path reset it to 0.
        /// </summary>
        private int managID;
        /// <summary>
        /// Null disables all service buttons in UpdateButtons; the command handlers read it without
        /// a null check.
        /// </summary>
        private ecServicesManager.ecServiceDescr currentServ;

        public RemoteServicesManagerF()
        {
            InitializeComponent();
            // A readonly field can only be assigned in the constructor, which is why the fallback
            // is set here.
            if (string.IsNullOrEmpty(SchemaPath))
            {
                SchemaPath = Application.StartupPath;
            }
        }

        private void RemoteServicesManagerF_Load(object sender, EventArgs e)
        {
            // Called with no selection text, so the list starts with nothing selected and no
            // connection is made until the user picks an entry.
            LoadDbList();
        }

        private void LoadDbList(string selText = null)
        {
            dsSchemas = new DataSet();
            // With a startup folder D, the data file is D plus separator plus Schemas.xml, and the
            // schema file is the same path ending in Schemas_.xml.
            string FullFileName = SchemaPath + Path.DirectorySeparatorChar + cSchemas + ".xml";
            string FullFileNameSchema = SchemaPath + Path.DirectorySeparatorChar + cSchemas + "_.xml";

            // If either the schema file or the data file is missing, both are rewritten from the
            // built-in column list, keeping the rows of an existing data file.
            if (!File.Exists(FullFileNameSchema) || !File.Exists(FullFileName))
            {
                // Every column is a string; BS is the key that cbSchema shows and that the
                // selection handler filters on.
                dsSchemas.Tables.Add(cSchemas);
                dsSchemas.Tables[cSchemas].Columns.Add("BS", Type.GetType("System.String"));
                dsSchemas.Tables[cSchemas].Columns.Add("Server", Type.GetType("System.String"));
                dsSchemas.Tables[cSchemas].Columns.Add("BaseName", Type.GetType("System.String"));
                dsSchemas.Tables[cSchemas].Columns.Add("BaseType", Type.GetType("System.String"));
                dsSchemas.Tables[cSchemas].Columns.Add("UserName", Type.GetType("System.String"));
                dsSchemas.Tables[cSchemas].Columns.Add("Passw", Type.GetType("System.String"));
                dsSchemas.Tables[cSchemas].Columns.Add("StorePassw", Type.GetType("System.String"));
                if (File.Exists(FullFileName))
                    dsSchemas.ReadXml(FullFileName);
                // Writing both files here means the next call takes the else branch.
                dsSchemas.Tables[cSchemas].WriteXmlSchema(FullFileNameSchema);
                dsSchemas.Tables[cSchemas].WriteXml(FullFileName);
            }
            else
            {
                try
                {
                    // Reading the schema creates the Schemas table with its columns before any
                    // rows are read.
                    dsSchemas.ReadXmlSchema(FullFileNameSchema);
                }
                catch
                {
                    // If the schema file cannot be read, the table is rebuilt from the built-in
                    // columns and the schema file is overwritten.
                    dsSchemas.Tables.Add(cSchemas);
                    dsSchemas.Tables[cSchemas].Columns.Add("BS", Type.GetType("System.String"));
                    dsSchemas.Tables[cSchemas].Columns.Add("Server", Type.GetType("System.String"));
                    dsSchemas.Tables[cSchemas].Columns.Add("BaseName", Type.GetType("System.String"));
                    dsSchemas.Tables[cSchemas].Columns.Add("BaseType", Type.GetType("System.String"));
                    dsSchemas.Tables[cSchemas].Columns.Add("UserName", Type.GetType("System.String"));
                    dsSchemas.Tables[cSchemas].Columns.Add("Passw", Type.GetType("System.String"));
                    dsSchemas.Tables[cSchemas].Columns.Add("StorePassw", Type.GetType("System.String"));
                    dsSchemas.Tables[cSchemas].WriteXmlSchema(FullFileNameSchema);
                }
                try
                {
                    dsSchemas.ReadXml(FullFileName);
                }
                catch
                {
                    // If the data cannot be read, the data file is rewritten from the table as it
                    // stands at that point.
                    dsSchemas.Tables[cSchemas].WriteXml(FullFileName);
                }
            }
            // The handler is detached while rebinding, so setting DataSource, SelectedIndex or
            // Text cannot trigger a password check and connection; it is reattached at the end.
            cbSchema.SelectedIndexChanged -= cbSchema_SelectedIndexChanged;
            cbSchema.DataSource = dsSchemas.Tables[cSchemas];
            cbSchema.DisplayMember = "BS";
            cbSchema.ValueMember = "BS";
            if (string.IsNullOrEmpty(selText))
            {
                cbSchema.SelectedIndex = -1;
            }
            else
            {
                // After a refresh this reselects the entry that has the previous text.
                cbSchema.Text = selText;
            }
            cbSchema.SelectedIndexChanged += cbSchema_SelectedIndexChanged;
        }

        /// <summary>
        /// Maps a display name to a short code without regard to case: "Ms Sql" becomes "MS SQL"
        /// and then "MS". Any unmatched name gives "PG".
        /// </summary>
        private string getDbType(string db)
        {
            switch (db.ToUpper())
            {
                case "POSTGRESQL":
                    return "PG";
                case "MS SQL":
                    return "MS";
                case "ORACLE":
                    return "ORA";
                case "MYSQL":
                    return "MYSQL";
                default:
                    return "PG";
            }
        }

        
        /// <summary>
        /// Authenticates against the chosen entry, connects, reads the database version and loads
        /// the managers. An exception clears the version, flags and lists and is shown; the cursor is
        /// still restored.
        /// </summary>
        private void cbSchema_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // The cursor is only changed when MainVar.isService is false; the finally block
                // follows the same rule.
                if (!MainVar.isService)
                    Cursor = Cursors.WaitCursor;
                // Single quotes are doubled to escape them in the DataTable filter, so O'Hara
                // becomes BS='O''Hara'. Only the first matching row is used.
                DataRow[] dr = dsSchemas.Tables[cSchemas].Select("BS='" + cbSchema.Text.Replace("'", "''") + "'");
                if (dr.Length > 0)
                {
                    // проверим пароль пользователя взависимости от параметров загрузим уже имеющиесы установки
                    if (Pwd.CheckPwd("", "", true, 5, true, -1, dr[0]["BS"]) == 0)
                    {
                        if (localDM == null)
                        {
                            localDM = new DM();
                        }
                        else
                        {
                            localDM.Disconnect();
                        }
                        // The same DM object is reused, so a disconnect always comes before a
                        // reconnect on a later selection.
                        localDM.Connect();
                        dbVers = localDM.GetStringNE("select val from t_SysParam where ParamName='{0}'", "DB_VERSION");
                        // A comparison result of zero or more enables the manager features, so
                        // version "4.3" qualifies and "4.2" does not.
                        useServManager = MainVar.CompareVersion(dbVers, "4.3") >= 0;
                        UpdateManagers();
                    }
                    else
                    {
                        dbVers = "";
                        useServManager = false;
                        managID = 0;
                        currentServ = null;
                    }
                    lDbVers.Text = "DB vers: " + dbVers;
                }
            }
            catch (Exception ex)
            {
                // With useServManager false and currentServ null, the two calls below empty the
                // grid and services and disable every service button before the message appears.
                dbVers = "";
                useServManager = false;
                managID = 0;
                currentServ = null;
                lDbVers.Text = "DB vers: " + dbVers;
                UpdateManagers();
                UpdateButtons();
                MessageBox.Show(this, ex.Message, "Exception", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                if (!MainVar.isService)
                    Cursor = Cursors.Default;
            }
        }

        private void UpdateManagers()
        {
            // The id is cleared before reloading so that a stale module id cannot reach a later
            // command.
            managID = 0;
            grManagers.Rows.Clear();
            cbServices.Items.Clear();
            // When the version check failed or nothing is connected, the grid and service list
            // stay empty.
            if (useServManager && (localDM != null))
            {
                List<ecDBCommanModule> mods = DBCommandManager.GetDBCommandManagers(localDM);
                // заполним список менеджеров служб
                foreach (ecDBCommanModule mod in mods)
                {
                    // ModId goes in the first cell, which grManagers_SelectionChanged reads back
                    // as the module id.
                    grManagers.Rows.Add(mod.ModId, mod.ModName, mod.DtStart, mod.Info);
                }
                if (grManagers.Rows.Count == 1)
                {
                    // When there is exactly one module, it is made current so that its services
                    // load without a click.
                    grManagers.CurrentCell = grManagers.Rows[0].Cells[0];
                }
            }
        }

        /// <summary>
        /// The list is cleared before the await, so earlier services disappear at once. If the
        /// reply is not a service list, or anything throws, the list stays empty.
        /// </summary>
        private async void UpdateServicesList(object modId)
        {
            cbServices.Items.Clear();
            if ((modId == null) || (!useServManager))
            {
                return;
            }
            // Stored before the command so that later action buttons address this module.
            managID = Convert.ToInt32(modId);
            try
            {
                string serr;
                object reply = await DBCommandManager.ExecuteCommand(localDM, managID, eCmdManager.GetServicesList, null, out serr);
                if (reply is List<ecServicesManager.ecServiceDescr>)
                {
                    foreach (ecServicesManager.ecServiceDescr serv in (List<ecServicesManager.ecServiceDescr>)reply)
                    {
                        // Inactive services are left out of the combo.
                        if (serv.Active)
                        {
                            cbServices.Items.Add(serv);
                        }
                    }
                }
                if (cbServices.Items.Count > 0)
                {
                    // Selecting the first item raises cbServices_SelectedIndexChanged, which sets
                    // currentServ and updates the buttons.
                    cbServices.SelectedIndex = 0;
                }
            }
            catch { }
        }

        private void grManagers_SelectionChanged(object sender, EventArgs e)
        {
            if (grManagers.CurrentRow != null)
            {
                // The first cell holds the ModId written by UpdateManagers.
                UpdateServicesList(grManagers.CurrentRow.Cells[0].Value);
            }
            else
            {
                cbServices.Items.Clear();
            }
        }

        private void cbServices_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cbServices.SelectedIndex >= 0)
            {
                // The as-cast gives null if the item is not a service descriptor, and null
                // disables the buttons.
                currentServ = cbServices.SelectedItem as ecServicesManager.ecServiceDescr;
            }
            else
            {
                currentServ = null;
            }
            UpdateButtons();
        }

        /// <summary>
        /// Derives every control state from currentServ alone. The StartType-to-index mapping (0
        /// AutomaticDelayed, 1 Automatic, 2 Manual, 3 Disabled) must stay in step with
        /// btStartType_Click; any other type clears the selection. Exceptions are swallowed,
        /// leaving controls partly updated.
        /// </summary>
        private void UpdateButtons()
        {
            try
            {
                btGetInfo.Enabled = (currentServ != null);
                gbApp.Enabled = btGetInfo.Enabled;
                if (btGetInfo.Enabled)
                {
                    lServInfo.Text = currentServ.FullInfo;
                    // The install button reads Uninstall or Install, matching the command
                    // btInstallS_Click picks from the same Installed flag.
                    btInstallS.Enabled = true;
                    if (currentServ.Installed)
                    {
                        btInstallS.Text = "Uninstall";
                        btStartType.Enabled = true;
                        cbStartType.Enabled = true;
                        switch (currentServ.StartType)
                        {
                            case ecServicesManager.ServicesFunc.eServiceStartType.AutomaticDelayed:
                                cbStartType.SelectedIndex = 0;
                                break;
                            case ecServicesManager.ServicesFunc.eServiceStartType.Automatic:
                                cbStartType.SelectedIndex = 1;
                                break;
                            case ecServicesManager.ServicesFunc.eServiceStartType.Manual:
                                cbStartType.SelectedIndex = 2;
                                break;
                            case ecServicesManager.ServicesFunc.eServiceStartType.Disabled:
                                cbStartType.SelectedIndex = 3;
                                break;
                            default:
                                cbStartType.SelectedIndex = -1;
                                break;
                        }

                        btStartS.Enabled = true;
                        // Only Running shows "Stop"; btStartS_Click, by contrast, sends
                        // StopService for every status other than Stopped.
                        if (currentServ.Status == ServiceControllerStatus.Running)
                        {
                            btStartS.Text = "Stop";
                        }
                        else
                        {
                            btStartS.Text = "Start";
                        }
                    }
                    else
                    {
                        // A service that is not installed cannot be started or have its start type
                        // changed.
                        btInstallS.Text = "Install";
                        cbStartType.SelectedIndex = -1;
                        btStartS.Enabled = false;
                        btStartS.Text = "Start";
                        btStartType.Enabled = false;
                        cbStartType.Enabled = false;
                    }
                }
                else
                {
                    lServInfo.Text = "-";
                    btInstallS.Enabled = false;
                    btStartS.Enabled = false;
                    btStartType.Enabled = false;
                    cbStartType.Enabled = false;
                }

            }
            catch { }
        }

        private void btRefreshMan_Click(object sender, EventArgs e)
        {
            // Reloads the modules from the already connected localDM without reconnecting.
            UpdateManagers();
        }

        private void btRefreshDB_Click(object sender, EventArgs e)
        {
            // Rereads the files and keeps the current entry; because the handler is detached
            // during the reload, no reconnect happens.
            LoadDbList(cbSchema.Text);
        }

        private async void btGetInfo_Click(object sender, EventArgs e)
        {
            try
            {
                string serr;
                // Queries by ServiceName only; on any reply other than a descriptor, the cached
                // data stays as it was.
                var reply = await DBCommandManager.ExecuteCommand(localDM, managID, eCmdManager.GetServiceInfo, currentServ.ServiceName, out serr);
                if (reply is ecServiceDescr)
                {
                    ecServiceDescr sq = reply as ecServiceDescr;
                    ecServiceDescr srd = cbServices.Items[cbServices.SelectedIndex] as ecServiceDescr;
                    // Installed, StartType and Status are copied into the selected item in place.
                    // FileName is copied only for an installed service, so an uninstalled reply
                    // keeps the old path.
                    srd.Installed = sq.Installed;
                    srd.StartType = sq.StartType;
                    srd.Status = sq.Status;
                    if (sq.Installed)
                    {
                        srd.FileName = sq.FileName;
                    }
                    // Reassigning the item refreshes its displayed text in the combo.
                    cbServices.Items[cbServices.SelectedIndex] = srd;
                }
            }
            catch { }
            // Runs even after a swallowed exception, so the buttons always reflect the cached
            // descriptor.
            UpdateButtons();
        }

        private async void btInstallS_Click(object sender, EventArgs e)
        {
            try
            {
                string serr;
                // The command comes from the cached Installed flag, so a stale flag sends the
                // opposite operation; the whole descriptor is passed.
                var reply = await DBCommandManager.ExecuteCommand(localDM, managID, currentServ.Installed ? eCmdManager.UninstallService : eCmdManager.InstallService, currentServ, out serr);
                if (reply is ecServiceDescr)
                {
                    ecServiceDescr sq = reply as ecServiceDescr;
                    ecServiceDescr srd = cbServices.Items[cbServices.SelectedIndex] as ecServiceDescr;
                    srd.Installed = sq.Installed;
                    srd.StartType = sq.StartType;
                    srd.Status = sq.Status;
                    if (sq.Installed)
                    {
                        srd.FileName = sq.FileName;
                    }
                    cbServices.Items[cbServices.SelectedIndex] = srd;
                    // On success serr is shown in dark blue; any reply that is not a descriptor
                    // shows serr in red instead.
                    lInstallS.Text = serr;
                    lInstallS.ForeColor = System.Drawing.Color.MidnightBlue;
                }
                else
                {
                    lInstallS.Text = serr;
                    lInstallS.ForeColor = System.Drawing.Color.Red;
                }
            }
            catch { }
            UpdateButtons();
        }

        private async void btStartS_Click(object sender, EventArgs e)
        {
            try
            {
                string serr;
                // StartService is sent only when the cached status is exactly Stopped; every other
                // status, pending states included, sends StopService.
                var reply = await DBCommandManager.ExecuteCommand(localDM, managID,
                    (currentServ.Status == ServiceControllerStatus.Stopped) ? eCmdManager.StartService : eCmdManager.StopService,
                        currentServ, out serr);
                if (reply is ecServiceDescr)
                {
                    ecServiceDescr sq = reply as ecServiceDescr;
                    ecServiceDescr srd = cbServices.Items[cbServices.SelectedIndex] as ecServiceDescr;
                    srd.Installed = sq.Installed;
                    srd.StartType = sq.StartType;
                    srd.Status = sq.Status;
                    if (sq.Installed)
                    {
                        srd.FileName = sq.FileName;
                    }
                    cbServices.Items[cbServices.SelectedIndex] = srd;
                    // Shows the name of the status returned, for example Running.
                    lStartS.Text = srd.Status.ToString();
                    lStartS.ForeColor = System.Drawing.Color.MidnightBlue;

                }
                else
                {
                    lStartS.Text = serr;
                    lStartS.ForeColor = System.Drawing.Color.Red;
                }
            }
            catch { }
            UpdateButtons();
        }

        private async void btStartType_Click(object sender, EventArgs e)
        {
            // Hidden at the start of each attempt, so only the latest error stays visible.
            lStError.Visible = false;
            try
            {
                // Nothing is sent unless the cached service is installed and a start type is
                // chosen.
                if (currentServ.Installed && (cbStartType.SelectedIndex >= 0))
                {
                    ecServicesManager.ServicesFunc.eServiceStartType sType = ecServicesManager.ServicesFunc.eServiceStartType.Unknown;
                    // Inverse of the UpdateButtons mapping: index 2 becomes Manual. An index
                    // outside 0 to 3 leaves Unknown, which the next check rejects.
                    switch (cbStartType.SelectedIndex)
                    {
                        case 0:
                            sType = ecServicesManager.ServicesFunc.eServiceStartType.AutomaticDelayed;
                            break;
                        case 1:
                            sType = ecServicesManager.ServicesFunc.eServiceStartType.Automatic;
                            break;
                        case 2:
                            sType = ecServicesManager.ServicesFunc.eServiceStartType.Manual;
                            break;
                        case 3:
                            sType = ecServicesManager.ServicesFunc.eServiceStartType.Disabled;
                            break;
                    }
                    if (sType != ecServicesManager.ServicesFunc.eServiceStartType.Unknown)
                    {
                        string serr;
                        // The argument joins the service name and the enum's integer value with a
                        // semicolon.
                        var reply = await DBCommandManager.ExecuteCommand(localDM, managID, eCmdManager.SetServiceStartType, currentServ.ServiceName + ";" + ((int)sType).ToString(), out serr);
                        if (reply is ecServiceDescr)
                        {
                            ecServiceDescr sq = reply as ecServicesManager.ecServiceDescr;
                            ecServiceDescr srd = cbServices.Items[cbServices.SelectedIndex] as ecServiceDescr;
                            srd.Installed = sq.Installed;
                            srd.StartType = sq.StartType;
                            srd.Status = sq.Status;
                            if (sq.Installed) srd.FileName = sq.FileName;
                            cbServices.Items[cbServices.SelectedIndex] = srd;
                        }
                        else
                        {
                            // The error label is shown only when the reply is not a descriptor.
                            lStError.Text = serr;
                            lStError.Visible = true;
                        }
                    }
                }
            }
            catch { }
            UpdateButtons();
        }

        private async void btShowLog_Click(object sender, EventArgs e)
        {
            try
            {
                string serr;
                // The log is requested by FileName, which is set only once a service has been
                // reported as installed.
                var reply = await DBCommandManager.ExecuteCommand(localDM, managID, eCmdManager.GetServiceLog, currentServ.FileName+";"+30.ToString(), out serr);
                // A string reply opens in a modal log window. An error box appears only for a null
                // reply with a non-empty serr, so any other reply shows nothing.
                if ((reply != null) && (reply is string))
                {
                    using (ShowLogF frm = new ShowLogF(null, reply.ToString()))
                    {
                        await frm.ShowDialogAsync();
                    }
                }
                else if ((reply == null) && (!string.IsNullOrEmpty(serr)))
                {
                    MessageBox.Show(this, serr, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Exception", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            UpdateButtons();
        }

        private async void btEditConf_Click(object sender, EventArgs e)
        {
            try
            {
                string serr;
                // The configuration is read by FileName; the string reply is opened for editing.
                var reply = await DBCommandManager.ExecuteCommand(localDM, managID, eCmdManager.GetServiceConfig, currentServ.FileName, out serr);
                if ((reply != null) && (reply is string))
                {
                    using (EditConfF frm = new EditConfF(null,reply.ToString()))
                    {
                        if(await frm.ShowDialogAsync()==DialogResult.OK)
                        {
                            // The edited text is sent in a one-entry dictionary keyed by the name
                            // GetConfName derives from FileName.
                            string confName = ecServicesManager.ServicesFunc.GetConfName(currentServ.FileName);
                            string cConf = frm.EditText;
                            Dictionary<string, string> data = new Dictionary<string, string>();
                            data.Add(confName, cConf);
                            // Reassigning reply means the error check below applies to the save
                            // when one happens, and to the read otherwise.
                            reply = await DBCommandManager.ExecuteCommand(localDM, managID, eCmdManager.SetServiceConfig, data, out serr);
                        }
                    }
                }
                if ((reply == null) && (!string.IsNullOrEmpty(serr)))
                {
                    MessageBox.Show(this, serr, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                // Unlike the other action handlers, this one and btShowLog_Click show exceptions
                // instead of swallowing them.
                MessageBox.Show(this, ex.Message, "Exception", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            UpdateButtons();
        }
    }
}
