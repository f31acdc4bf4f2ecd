using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ARM;
using Npgsql;
using Tests.Shared;

namespace BaseUpdate.Tests
{
    /// <summary>
    /// BaseUpdate's window on a thread of its own with a message loop, driven the way a user does:
    /// fields filled, handlers called on the window's thread. Message boxes are answered with
    /// their default by closing them. The scripts are read from a stage folder that stands for the
    /// installed DataBase/Update folder (the working directory, as the program is started).
    /// </summary>
    sealed class Window : IDisposable
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
        public MForm Form;
        readonly string oldDir = Environment.CurrentDirectory;

        // One thread with a message loop for all windows: Mono's WinForms posts the continuations
        // of awaits to the thread that first made a control.
        static Control ui;

        static Window()
        {
            var ready = new ManualResetEventSlim();
            Control marshal = null;
            var thread = new Thread(() =>
            {
                marshal = new Control();
                marshal.CreateControl();
                var closer = new System.Windows.Forms.Timer { Interval = 200 };
                closer.Tick += (s, e) =>
                {
                    foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => !(f is MForm)).ToList())
                        f.Close();
                };
                closer.Start();
                ready.Set();
                Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.Wait();
            ui = marshal;
        }

        public Window(string updateDir)
        {
            Environment.CurrentDirectory = updateDir;
            MainVar.localDM = null;
            ui.Invoke(new MethodInvoker(() =>
            {
                Form = new MForm();
                Form.Show();
            }));
        }

        public T OnUi<T>(Func<T> f)
        {
            return (T)ui.Invoke(f);
        }

        public T Field<T>(string name)
        {
            return OnUi(() => (T)typeof(MForm).GetField(name, Any).GetValue(Form));
        }

        public string Info => OnUi(() => Field<Control>("edInfo").Text);

        public void Fill(string server, string dataBase, string user, string password)
        {
            OnUi(() =>
            {
                Field<Control>("edServer").Text = server;
                Field<Control>("edNameDB").Text = dataBase;
                Field<Control>("edSysUser").Text = user;
                Field<Control>("edSysPwd").Text = password;
                return 0;
            });
        }

        public void FillTestServer(string dataBase)
        {
            Fill(TestDb.Host + ":" + TestDb.Port, dataBase, TestDb.User, TestDb.Password);
        }

        /// <summary>Calls a handler or method of the window on its thread and returns its result.</summary>
        public object Call(string method, params object[] args)
        {
            return OnUi(() => typeof(MForm).GetMethod(method, Any).Invoke(Form, args));
        }

        /// <summary>Presses a button: calls its click handler and waits until the job it started ends.</summary>
        public void Press(string handler)
        {
            Call(handler, null, EventArgs.Empty);
            for (int i = 0; i < 600 && !Form.IsDisposed; i++)
            {
                if (!Field<bool>("btUpdatePressed"))
                    return;
                Thread.Sleep(100);
            }
        }

        public bool Closed
        {
            get
            {
                for (int i = 0; i < 100 && !Form.IsDisposed; i++)
                    Thread.Sleep(100);
                return Form.IsDisposed;
            }
        }

        /// <summary>Program.setDbLang: the database language the third argument asks for.</summary>
        public static string DbLang
        {
            set { typeof(MForm).Assembly.GetType("ARM.Program").GetField("setDbLang").SetValue(null, value); }
        }

        public void Dispose()
        {
            ui.Invoke(new MethodInvoker(() => { if (!Form.IsDisposed) Form.Close(); }));
            Environment.CurrentDirectory = oldDir;
            MForm.isAutoMode = MForm.isOnlyCreateMode = false;
            DbLang = "no";
            Environment.ExitCode = 0;
            // Under a test the program folder is the test runner's: its settings are not kept.
            File.Delete(Path.Combine(Application.StartupPath, "BaseUpdate.cfg"));
        }
    }

    static class Stage
    {
        /// <summary>
        /// A fresh copy of the installed database folders: root/DataBase/Update (the update and
        /// language scripts, and the program itself when withProgram), root/DataBase/PostgreSQL
        /// and root/Reports. Returns the Update folder.
        /// </summary>
        public static string Make(string name, bool withProgram = false)
        {
            string root = Path.Combine(Path.GetTempPath(), "bu_" + name);
            if (Directory.Exists(root))
                Directory.Delete(root, true);
            string update = Path.Combine(root, "DataBase", "Update");
            string pg = Path.Combine(root, "DataBase", "PostgreSQL");
            Directory.CreateDirectory(update);
            Directory.CreateDirectory(pg);
            Directory.CreateDirectory(Path.Combine(root, "Reports"));
            foreach (string f in Directory.GetFiles(Path.Combine(TestDb.OutDir, "DataBase", "PostgreSQL"), "*.sql"))
                File.Copy(f, Path.Combine(pg, Path.GetFileName(f)));
            foreach (string f in Directory.GetFiles(Path.Combine(TestDb.OutDir, "DataBase", "Update")))
                if (f.EndsWith(".sql") || withProgram && !f.EndsWith(".log") && !f.EndsWith(".cfg"))
                    File.Copy(f, Path.Combine(update, Path.GetFileName(f)));
            return update;
        }

        public static object Scalar(string dataBase, string sql)
        {
            using (var con = new NpgsqlConnection(TestDb.ConnectionString(dataBase)))
            {
                con.Open();
                using (var cmd = new NpgsqlCommand(sql, con))
                    return cmd.ExecuteScalar();
            }
        }
    }
}
