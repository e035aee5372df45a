/*
 * Builds data-access providers for two numbered connections. GetDataprovider fills a shared,
 * lock-guarded table of connection details: the main DSN and login come from app settings, and a
 * second login is read from a system-info row through a provider on the first connection.
 * InitProvider turns a DSN and credentials into an Oracle descriptor string and creates the
 * configured provider type by reflection. GetManager wraps a provider in a manager.
 * VELNORELMananger reads the system-info table, caching it for ten minutes when running under
 * ASP.NET.
 */
using BaseUtilsNew;

using System;
using System.Configuration;
using System.Data;
using System.Reflection;
using System.Web;
using System.Web.Script.Serialization;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace TelneNor
{
    public class DbConnectionInfo
    {
        public string dsn;
        public string mc;
        public string psw;
    }
    public class BaseCon
    {
        public static string Dateformat;
        public static string AppDSN = "";
        /// <summary>
        /// Keyed by the integer value of a DbConnection member; each entry holds a DSN, login name
        /// and password.
        /// </summary>
        public static Dictionary<int, DbConnectionInfo> DbConnInfo;
        private static object lockObj = new object();

        public static DataProvider.IDataProvider GetDataprovider(DbConnection dbname)
        {
            lock (lockObj)//实现线程安全
            {
                // The table is rebuilt from scratch when it is absent or has fewer than two
                // entries, so a partly filled table is replaced whole.
                if (DbConnInfo == null || DbConnInfo.Count < 2)
                {
                    DbConnInfo = new Dictionary<int, DbConnectionInfo>();
                    string DSNstr = ConfigurationManager.AppSettings["SERVER"];
                    if (DbConnInfo.ContainsKey((int)DbConnection.VELNOREL))
                    {
                        DbConnInfo.Remove((int)DbConnection.VELNOREL);
                    }
                    DbConnInfo.Add((int)DbConnection.VELNOREL, new DbConnectionInfo() { dsn = DSNstr, mc = ConfigurationManager.AppSettings["USER"], psw = ConfigurationManager.AppSettings["PWD"] });

                    // The second login is read through a provider on the first connection, so the
                    // first entry's settings must already work before the second entry exists.
                    DataProvider.IDataProvider dp = InitProvider(DSNstr, ConfigurationManager.AppSettings["USER"], ConfigurationManager.AppSettings["PWD"]);
                    VELNORELMananger mana = (VELNORELMananger)GetManager(typeof(VELNORELMananger), dp);
                    SYSTEMINFOInfo b2cLogin = mana.GetSysteminfo("420");
                    if (DbConnInfo.ContainsKey((int)DbConnection.BFB2C))
                    {
                        DbConnInfo.Remove((int)DbConnection.BFB2C);
                    }
                    DbConnInfo.Add((int)DbConnection.BFB2C, new DbConnectionInfo() { dsn = DSNstr, mc = b2cLogin.MC, psw = b2cLogin.PWD });
                }
                // A DbConnection value with no entry makes the dictionary indexer throw
                // KeyNotFoundException.
                DbConnectionInfo dbInfoNow = DbConnInfo[(int)dbname];
                // A new provider is built on every call; the lock covers both the refill and this
                // construction.
                return InitProvider(dbInfoNow.dsn, dbInfoNow.mc, dbInfoNow.psw);
            }
        }

        /// <summary>
        /// Accepts three DSN forms. "alias" gives "data source=alias; ". "h,1521,SVC" gives one TCP
        /// address with SERVICE_NAME SVC. "h1,1521;h2,1521,SVC" gives two addresses.
        /// </summary>
        private static string GetORACLEConnstr(string DSNstr, string user, string pwd)
        {
            string pooling = ConfigurationManager.AppSettings["POOL"];
            string ora_conn = "data source=";
            string[] str_arr = DSNstr.Split(new char[] { ';' });
            // A DSN whose only semicolon is at index 0 also takes this branch.
            if (DSNstr.IndexOf(';') <= 0)
            {
                if (DSNstr.IndexOf(',') <= 0)
                {
                    ora_conn += DSNstr + "; ";
                }
                else
                {
                    string[] c = DSNstr.Split(new char[] { ',' });
                    string host = c[0], port = c[1], service = c[2];
                    ora_conn += "(DESCRIPTION =" +
  "(ADDRESS_LIST =" +
    "      (ADDRESS = (PROTOCOL = TCP)(HOST = " + host + ")(PORT = " + port + ")))" +
  "(CONNECT_DATA =" +
    "      (SERVICE_NAME = " + service + ")));";
                }
            }
            else
            {
                string service = "";
                ora_conn += " (DESCRIPTION =(ADDRESS_LIST =";
                for (int k = 0; k < str_arr.Length; ++k)
                {
                    string[] c = str_arr[k].Split(new char[] { ',' });
                    // Segments without both a host and a port, such as an empty one after a
                    // trailing semicolon, are skipped.
                    if (c.Length <= 1)
                    {
                        continue;
                    }
                    string host = c[0], port = c[1];
                    if (c.Length == 3)
                    {
                        // The service name comes from the last segment that has three parts; if
                        // none has three, SERVICE_NAME stays empty.
                        service = c[2];
                    }
                    ora_conn += "      (ADDRESS = (PROTOCOL = TCP)(HOST = " + host + ")(PORT = " + port + "))";
                }
                ora_conn += ")(CONNECT_DATA =" +
    "      (SERVICE_NAME = " + service + ")));";
            }
            ora_conn += "user id=" + user + ";Password=" + pwd + ";";
            // The POOL setting is appended verbatim, so it must already be in "key=value;" form.
            ora_conn += pooling;
            return ora_conn;
        }
        /// <summary>
        /// 初始化数据库访问对象
        /// </summary>
        /// <param name="DSNstr"></param>
        /// <returns></returns>
        public static DataProvider.IDataProvider InitProvider(string DSNstr, string USER, string PWD)
        {

            string providerName = ConfigurationManager.AppSettings["providerName"];
            // The provider class name comes from app settings and is resolved in the DataProvider
            // assembly; it needs a public constructor taking the connection string as a single
            // string.
            Type dbClass = Type.GetType(providerName + ",DataProvider");
            string dsn = "";
            // An empty DSN falls back to the shared AppDSN value.
            if (DSNstr == "")
            {
                dsn = AppDSN;
            }
            else
            {
                dsn = DSNstr;
            }
            string ora_conn = GetORACLEConnstr(dsn, USER, PWD);

            return (DataProvider.IDataProvider)dbClass.GetConstructor(new Type[] { typeof(string) }).Invoke(new object[] { ora_conn });
        }
        /// <summary>
        /// 创建管理器或访问对象
        /// </summary>
        /// <param name="t"></param>
        /// <param name="dataProvider"></param>
        /// <returns></returns>
        public static object GetManagerOrDAO(Type t, DataProvider.IDataProvider dataProvider)
        {
            // Including non-public constructors lets this reach internal ones such as
            // VELNORELMananger's; the type needs a constructor with one IDataProvider parameter.
            return Activator.CreateInstance(t, System.Reflection.BindingFlags.Instance |
                                               System.Reflection.BindingFlags.NonPublic,
                                               null, new object[] { dataProvider }, null);
        }
        public static ManagerBase GetManager(Type typeManager, DataProvider.IDataProvider DB)
        {
            return ((ManagerBase)(GetManagerOrDAO(typeManager, DB)));
        }

    }
    public class VELNORELMananger : ManagerBase
    {
        internal VELNORELMananger(DataProvider.IDataProvider dataProvider) : base(dataProvider) { }

        public DataTable GetSYSTEMInfoCache()
        {
            DataTable data = null;
            // Outside a web request the table is queried on every call and returned uncached.
            if (HttpContext.Current == null || HttpContext.Current.Cache["APPSYSTEMINFO"] == null)
            {
                string SQL = " select * from VELNOREL10.SYSTEMINFO ";
                data = DataProvider.ExecuteTable(SQL);
                if (HttpContext.Current != null)
                {
                    // Absolute expiry of ten minutes with no sliding window, so the table is
                    // reloaded at most every ten minutes per application.
                    HttpContext.Current.Cache.Insert("APPSYSTEMINFO", data, null, DateTime.UtcNow.AddMinutes(10), TimeSpan.Zero);
                }
            }
            if (HttpContext.Current != null)
            {
                data = (DataTable)HttpContext.Current.Cache["APPSYSTEMINFO"];
            }
            return data;
        }

        /// <summary>
        /// 查询指定编号的系统配置信息
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public SYSTEMINFOInfo GetSysteminfo(string id)
        {
            DataTable dt = GetSYSTEMInfoCache();
            if (string.IsNullOrEmpty(id))
                return new SYSTEMINFOInfo();
            // The id is placed into the DataTable filter expression as-is, so "420" becomes
            // "ID=420".
            DataRow[] dr = dt.Select("ID=" + id);
            if (dr == null || dr.Length == 0)
            {
                return new SYSTEMINFOInfo();
            }
            DataTable dtb = dt.Clone();
            if (dr.Length != 0)
            {
                dtb = dr.CopyToDataTable();
            }
            SYSTEMINFOInfo systeminfo = new SYSTEMINFOInfo();
            systeminfo.ID = id;
            // Only the first matching row is used.
            systeminfo.MC = dtb.Rows[0]["MC"].ToString();
            systeminfo.VAL = dtb.Rows[0]["VAL"].ToString();
            // The VAL column must hold a byte array; otherwise this cast throws.
            byte[] val = (byte[])dtb.Rows[0]["VAL"];
            byte[] key = new byte[8] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            byte[] decrypted = Security.DesDecrypt(key, val);
            // Decrypted bytes are decoded with the system default encoding, and trailing NUL
            // padding is removed before whitespace is trimmed.
            systeminfo.PWD = System.Text.Encoding.Default.GetString(decrypted).TrimEnd('\0');
            systeminfo.PWD = systeminfo.PWD.Trim();
            return systeminfo;
        }
    }
}
