using System;
using System.IO;
using ARM;
using Npgsql;

namespace Tests.Shared
{
    /// <summary>
    /// A fresh database of the suite for a test: made on the PostgreSQL that .ci/postgres starts
    /// (EC_PGHOST, EC_PGPORT, EC_PGUSER, EC_PGPASSWORD) from the install scripts the build puts in
    /// out/DataBase/PostgreSQL (Install_Base_2 to _5; _1 only names the database), and set as the
    /// connection of MainVar (ConStr, cDB_TYPE, localDM, DB_VERS).
    /// </summary>
    public static class TestDb
    {
        public static string Host = Environment.GetEnvironmentVariable("EC_PGHOST") ?? "127.0.0.1";
        public static int Port = int.Parse(Environment.GetEnvironmentVariable("EC_PGPORT") ?? "55432");
        public static string User = Environment.GetEnvironmentVariable("EC_PGUSER") ?? "ecadmin";
        public static string Password = Environment.GetEnvironmentVariable("EC_PGPASSWORD") ?? "ecadmin";

        /// <summary>The out/ folder of the build, found upward from the test assembly.</summary>
        public static string OutDir
        {
            get
            {
                var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                while (dir != null && !Directory.Exists(Path.Combine(dir.FullName, "out", "DataBase")))
                    dir = dir.Parent;
                return Path.Combine(dir.FullName, "out");
            }
        }

        public static string ConnectionString(string database)
        {
            return string.Format("Server={0};Port={1};User Id={2};Password={3};Database={4};Timeout=15;Pooling=false", Host, Port, User, Password, database);
        }

        public static void Execute(string database, string sql, params object[] values)
        {
            using (var con = new NpgsqlConnection(ConnectionString(database)))
            {
                con.Open();
                using (var cmd = new NpgsqlCommand(sql, con) { CommandTimeout = 300 })
                {
                    for (int i = 0; i < values.Length; i++)
                        cmd.Parameters.AddWithValue("p" + i, values[i]);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public static void Drop(string name)
        {
            Execute("postgres", "drop database if exists " + name + " with (force)");
        }

        /// <summary>Creates the database anew from the install scripts and connects MainVar to it.</summary>
        public static DM Create(string name)
        {
            Drop(name);
            Execute("postgres", "create database " + name);
            // What BaseUpdate adds to a new database before the scripts.
            Execute(name, "create cast (varchar as integer) with inout as implicit");
            for (int n = 2; n <= 5; n++)
            {
                string script = Path.Combine(OutDir, "DataBase", "PostgreSQL", "Install_Base_" + n + ".sql");
                if (File.Exists(script))
                    Execute(name, File.ReadAllText(script, System.Text.Encoding.GetEncoding(1251)));
            }
            MainVar.cDB_TYPE = "PG";
            MainVar.DbPort = Port;
            MainVar.ConStr = ConnectionString(name);
            MainVar.localDM = new DM();
            MainVar.localDM.Connect();
            MainVar.DB_VERS = MainVar.localDM.GetParamStr("DB_VERSION");
            return MainVar.localDM;
        }
    }
}
