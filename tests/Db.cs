using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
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

        public static IDataProvider Cloud
        {
            get { return BaseCon.GetDataprovider(DbConnection.BFB2C); }
        }

        public static void Clear(params string[] tables)
        {
            foreach (string table in tables) Cloud.ExecuteNonQuery("delete from " + table);
        }

        /// <summary>Inserts one row: the properties of values are the columns.</summary>
        public static void Insert(string table, object values)
        {
            var props = values.GetType().GetProperties();
            string sql = "insert into " + table + " (" + string.Join(",", props.Select(p => p.Name)) + ") values (" +
                         string.Join(",", props.Select(p => "@" + p.Name)) + ")";
            Cloud.ExecuteNonQuery(sql, props.Select(p => (IDataParameter)new MySqlParameter("@" + p.Name, p.GetValue(values, null))).ToArray());
        }

        public static DataTable Rows(string sql)
        {
            return Cloud.ExecuteTable(sql);
        }

        /// <summary>Runs a job and returns the stand-in servers' log lines for the requests it made.</summary>
        public static List<string[]> Requests(Func<bool> job, out bool result)
        {
            long before = File.Exists(PlatformLog) ? new FileInfo(PlatformLog).Length : 0;
            result = job();
            using (var stream = new FileStream(PlatformLog, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite))
            {
                stream.Seek(before, SeekOrigin.Begin);
                string text = new StreamReader(stream, Encoding.UTF8).ReadToEnd();
                return text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Split('\t')).ToList();
            }
        }
    }
}
