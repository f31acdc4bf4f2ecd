/*
 * Builds language submenus for the interface, the database and all modules, each offering uk, en
 * and ru, and handles clicks on their items. CreateLangMenu stores the root item for its type, so
 * a click handler can rebuild that same menu and move the checkmark. An interface click sets
 * Config.Instance.activeLanguage, applies the language and calls the constructor's callback. A
 * database click runs a confirmed SQL script. An all-modules click also runs the interface change,
 * so the Module menu must be created first, or its rebuild gets a null root.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace ARM
{
    public class LangMenu
    {
        private ToolStripMenuItem dbRoot;
        private ToolStripMenuItem appRoot;
        private ToolStripMenuItem allRoot;
        /// <summary>
        /// Callback run after the interface language is applied and before the Module menu is
        /// rebuilt.
        /// </summary>
        private Action setLandFunc;

        public enum LangType { DataBase, Module, AllModules }

        public LangMenu(Action setLang)
        {
            setLandFunc = setLang;
        }

        private ToolStripMenuItem CreateItem(string text, string tag, string currLang, LangType type)
        {
            ToolStripMenuItem newItem = new ToolStripMenuItem(text);
            newItem.Tag = tag;
            // AllModules menus pass an empty current language, so none of their items is ever
            // checked.
            newItem.Checked = currLang == tag;
            switch (type)
            {
                case LangType.DataBase:
                    newItem.Click += new System.EventHandler(mnDBLangClick);
                    break;
                case LangType.Module:
                    newItem.Click += new System.EventHandler(mnLangClick);
                    break;
                case LangType.AllModules:
                    newItem.Click += new System.EventHandler(mnAllLangClick);
                    break;
            }
            return newItem;
        }

        /// <summary>
        /// Создание меню для языков
        /// </summary>
        /// <param name="root">Корневой пункт меню</param>
        /// <param name="type">Тип меню</param>
        public void CreateLangMenu(ToolStripMenuItem root, LangType type)
        {
            switch (type)
            {
                case LangType.DataBase:
                    dbRoot = root;
                    break;
                case LangType.Module:
                    appRoot = root;
                    break;
                case LangType.AllModules:
                    allRoot = root;
                    break;
            }
            root.DropDownItems.Clear();
            // Every LangType case below replaces this default.
            string currLang = "ru";
            switch (type)
            {
                case LangType.DataBase:
                    currLang = MainVar.localDM.GetParamStr("DB_LANG");
                    break;
                case LangType.Module:
                    currLang = Config.Instance.activeLanguage;
                    break;
                case LangType.AllModules:
                    currLang = string.Empty;
                    break;
            }
            // Item order is fixed, and each Tag holds the ISO code the handlers read back.
            root.DropDownItems.Add(CreateItem(Properties.CommonResource.mnUkLang, "uk", currLang, type));
            root.DropDownItems.Add(CreateItem(Properties.CommonResource.mnEnLang, "en", currLang, type));
            root.DropDownItems.Add(CreateItem(Properties.CommonResource.mnRuLang, "ru", currLang, type));
        }

        /// <summary>
        /// Выбор языка интерфейса
        /// </summary>
        private void mnLangClick(object sender, EventArgs e)
        {
            // Clicking the item that is already checked changes nothing.
            if ((sender as ToolStripMenuItem).Checked) return;
            string lang = (sender as ToolStripMenuItem).Tag.ToString();

            ILanguageTemplate temoLng = Languages.List.Find(element => element.ISOCode == lang);

            // A code with no matching template falls back to English, and Config stores "en"
            // instead of the clicked code.
            if (temoLng == null)
            {
                Config.Instance.activeLanguage = "en";
                temoLng = Languages.List.Find(element => element.ISOCode == "en");
            }
            else
            {
                Config.Instance.activeLanguage = lang;
            }

            MainVar.SetLanguage(temoLng);
            setLandFunc();
            // The rebuild rereads Config.Instance.activeLanguage, so the checkmark moves to the
            // new item.
            CreateLangMenu(appRoot, LangType.Module);
        }

        /// <summary>
        /// Выбор языка базы
        /// </summary>
        private void mnDBLangClick(object sender, EventArgs e)
        {
            if ((sender as ToolStripMenuItem).Checked) return;
            string lang = (sender as ToolStripMenuItem).Tag.ToString();

            // The script folder is relative to the working directory. The menu is rebuilt only
            // when every step reports success.
            if (SetDataBaseLanguage(lang, @".\DataBase\Update\", (sender as ToolStripMenuItem).Text))
                CreateLangMenu(dbRoot, LangType.DataBase);
        }

        /// <summary>
        /// Выбор языка базы
        /// </summary>
        /// <param name="dbLang">код</param>
        /// <param name="scriptPath">папка со скриптами</param>
        /// <param name="descr">описание</param>
        private bool SetDataBaseLanguage(string dbLang, string scriptPath, string descr)
        {
            // With no local data manager or no script named like dblang_en.sql, the method returns
            // false before asking the user.
            if (MainVar.localDM == null) return false;
            try
            {
                string trFile = scriptPath + "dblang_" + dbLang + ".sql";
                if (!File.Exists(trFile)) return false;

                string oldDBLang = MainVar.localDM.GetParamStr("DB_LANG");
                // No is the default button, so pressing Enter cancels.
                if (MessageBox.Show(string.Format(Properties.CommonResource.wQLang, descr), Properties.CommonResource.wSetLang, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                    return false;

                if (MainVar.cDB_TYPE == "PG")
                {//если PG
                    // For PG, the whole file is decoded as code page 1251 and sent as one command.
                    string allTXT = File.ReadAllText(trFile, Encoding.GetEncoding(1251));
                    return MainVar.localDM.ExecCommand(allTXT);
                }
                //если MSQ или ORA
                StreamReader sr = new StreamReader(trFile, Encoding.GetEncoding(1251));
                string qs = "";
                // Lines are collected until one ends with ';'. For example, "UPDATE t SET a=1"
                // then "WHERE id=2;" become "UPDATE t SET a=1 WHERE id=2; ", and for ORA the trim
                // leaves "UPDATE t SET a=1 WHERE id=2".
                while (!sr.EndOfStream)
                {
                    string s = sr.ReadLine();

                    if (s != null && s.Trim().Length > 0)
                    {
                        // A line ending with ";" ends a statement; lines are joined with a
                        // space between them.
                        bool emptyLn = s[s.Length - 1] == ';';
                        qs += s + " ";
                        if (emptyLn)
                        {
                            //если Oracle убираем ";" в конце
                            if (MainVar.cDB_TYPE == "ORA")
                                qs = qs.TrimEnd(' ', ';');

                            // The first failed statement stops the script. Statements already run
                            // stay applied.
                            if (!MainVar.localDM.ExecCommand(qs))
                                return false;

                            qs = "";
                        }
                        // Keeps the window responsive while a long script runs line by line.
                        Application.DoEvents();
                    }
                }//end while
                return true;

            }
            catch { return false; }
        }

        /// <summary>
        /// Выбор языка для всех модулей
        /// </summary>
        private void mnAllLangClick(object sender, EventArgs e)
        {
            // No is the default button. Cancelling leaves both this module and the other configs
            // unchanged.
            if (MessageBox.Show(Properties.CommonResource.wQLangAll, Properties.CommonResource.wSetLangAll, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes) return;
            string lang = (sender as ToolStripMenuItem).Tag.ToString();
            // Applies the language to the running module. Because AllModules items are never
            // checked, the Checked guard in mnLangClick does not block it.
            mnLangClick(sender, e);
            try
            {
                // Scans every *.cfg file below the executable's folder, skipping files named
                // Conf.cfg. In each, the first activeLanguage element gets the clicked code, even
                // when the running module fell back to en. Files without that element are not
                // saved.
                Directory.GetFiles(Path.GetDirectoryName(Application.ExecutablePath), "*.cfg", SearchOption.AllDirectories).Where(f => Path.GetFileName(f) != "Conf.cfg").ToList().ForEach(delegate(string f)
                {
                    XmlDocument xmlConf = new XmlDocument();
                    xmlConf.Load(f);
                    XmlNodeList nodes = xmlConf.GetElementsByTagName("activeLanguage");
                    if (nodes.Count > 0)
                    {
                        nodes.Cast<XmlNode>().First().InnerText = lang;
                        xmlConf.Save(f);
                    }
                });
            }
            catch { }
        }
    }
}
