using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Text;
using DataProvider;
using MySqlConnector;
using TelneNor;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TelneNor.Tests
{
    /// <summary>Rows in the stand-in database, and the requests the stand-in servers logged.</summary>
    internal static class Db
    {
        public const string PlatformLog = "/tmp/telnenor/platform.log";

        static Db()
        {
            // Mono's HttpUtility reads the web configuration for its encoder the first time, and
            // that read puts the web configuration in place of the test runner's App.config.
            // An encoder set beforehand spares the read.
            System.Web.Util.HttpEncoder.Current = System.Web.Util.HttpEncoder.Default;
        }

        public static IDataProvider Cloud
        {
            get { return BaseCon.GetDataprovider(DbConnection.BFB2C); }
        }

        public static void Clear(params string[] tables)
        {
            IDataProvider db = Cloud;
            foreach (string table in tables) db.ExecuteNonQuery("delete from " + table);
        }

        /// <summary>Inserts one row: the properties of values are the columns.</summary>
        public static void Insert(string table, object values)
        {
            var props = values.GetType().GetProperties();
            string sql = "insert into " + table + " (" + string.Join(",", props.Select(p => "\"" + p.Name + "\"")) + ") values (" +
                         string.Join(",", props.Select(p => "@" + p.Name)) + ")";
            Cloud.ExecuteNonQuery(sql, props.Select(p => (IDataParameter)new MySqlParameter("@" + p.Name, p.GetValue(values, null))).ToArray());
        }

        public static DataTable Rows(string sql)
        {
            return Cloud.ExecuteTable(sql);
        }

        /// <summary>The rows of a query as text: columns joined by '/', rows by ','.</summary>
        public static string Value(string sql)
        {
            return string.Join(",", Rows(sql).Rows.Cast<DataRow>().Select(r => string.Join("/", r.ItemArray)));
        }

        public delegate bool Job(ref string smsg);

        /// <summary>
        /// Runs a job as the host does, and returns the stand-in servers' log lines for the
        /// requests it made: time, path, op, body, answer.
        /// </summary>
        public static List<string[]> Run(Job job, out bool result, out string smsg)
        {
            long before = File.Exists(PlatformLog) ? new FileInfo(PlatformLog).Length : 0;
            smsg = "";
            result = job(ref smsg);
            using (var stream = new FileStream(PlatformLog, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite))
            {
                stream.Seek(before, SeekOrigin.Begin);
                string text = new StreamReader(stream, Encoding.UTF8).ReadToEnd();
                return text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Split('\t')).ToList();
            }
        }

        /// <summary>Runs a job that must succeed, and returns its requests.</summary>
        public static List<string[]> Run(Job job)
        {
            bool ok;
            string smsg;
            List<string[]> requests = Run(job, out ok, out smsg);
            Assert.True(ok, smsg);
            return requests;
        }

        /// <summary>Points a job class's server setting elsewhere until disposed.</summary>
        public static IDisposable Redirect(Type job, string field, string url)
        {
            FieldInfo setting = job.GetField(field, BindingFlags.NonPublic | BindingFlags.Static);
            object before = setting.GetValue(null);
            setting.SetValue(null, url);
            return new Undo(() => setting.SetValue(null, before));
        }

        private class Undo : IDisposable
        {
            private readonly Action _undo;
            public Undo(Action undo) { _undo = undo; }
            public void Dispose() { _undo(); }
        }
    }

    /// <summary>A server that answers every request with one fixed body, for the jobs' error paths.</summary>
    internal sealed class FakeServer : IDisposable
    {
        public const string Url = "http://127.0.0.1:18099";
        private readonly HttpListener _listener = new HttpListener();

        public FakeServer(string answer)
        {
            _listener.Prefixes.Add(Url + "/");
            _listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext context = _listener.GetContext();
                        byte[] bytes = Encoding.UTF8.GetBytes(answer);
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
