/*
 * Provides the shared base for data managers: each instance holds an IDataProvider and a DAO taken
 * from it, and managers reach one another through GetManager, which builds the new manager on the
 * same provider. Transaction calls pass straight to that provider, so a caller begins, then
 * commits or aborts around work done through the DAO or the provider's query methods. Numbering
 * draws on a per-name counter row in the bhzt table, optionally prefixed with a store number.
 * Validation helpers return error text instead of throwing, each message ending with str_fd so
 * several can be joined, and the remaining methods wrap DAO list, count, insert, update and delete
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DataProvider;
using System.Reflection;
using System.Data;
using Newtonsoft.Json.Linq;
using System.Web.SessionState;
using System.Data.SqlClient;
using Newtonsoft.Json;

namespace TelneNor
{
    public abstract class ManagerBase
    {
        #region  成员变量
        /// <summary>
        /// Fetched once from the provider in the constructor and used by the list, count, update
        /// and delete helpers.
        /// </summary>
        public DAO dao = null;
        public string ContractFDBH = "0";
        /// <summary>
        /// Appended after each validation message so concatenated messages stay separated.
        /// </summary>
        protected string str_fd = "</br>";
        private IDataProvider _dataProvider = null;
        /// <summary>
        /// 数据源
        /// </summary>
        protected IDataProvider DataProvider
        {
            get { return _dataProvider; }
        }
        #endregion

        /// <summary>
        /// Keeps subclasses from being built without a provider; nothing in this class calls it.
        /// </summary>
        private ManagerBase() { _dataProvider = null; }

        /// <summary>
        /// Internal, so managers are created by code in this assembly, typically through
        /// GetManager; the provider must not be null because GetDao is called on it immediately.
        /// </summary>
        internal ManagerBase(IDataProvider dataProvider)
        {
            _dataProvider = dataProvider;
            dao = dataProvider.GetDao();
            ContractFDBH = "0";
        }

        /// <summary>
        /// 实例化manager
        /// </summary>
        /// <param name="typeDao">manager类型</param>
        protected ManagerBase GetManager(Type typeDao)
        {
            // Searches only non-public instance constructors, so the target type needs a
            // non-public constructor taking an IDataProvider; the new manager shares this
            // manager's provider, and a type not derived from ManagerBase fails the cast.
            return (ManagerBase)Activator.CreateInstance(typeDao,
                BindingFlags.NonPublic | BindingFlags.Instance,
                null, new object[] { _dataProvider }, null);
        }
        /// <summary>
        /// 实例化manager
        /// </summary>
        protected Manager GetManager<Manager>() where Manager : ManagerBase
        {
            // Same construction as the Type overload, with the result typed as the requested
            // manager.
            return (Manager)Activator.CreateInstance(typeof(Manager),
                BindingFlags.NonPublic | BindingFlags.Instance,
                null, new object[] { _dataProvider }, null);
        }
        /// <summary>
        /// 开启事务
        /// </summary>
        public void BeginTransaction()
        {
            // Pair with CommitTransaction or AbortTransaction; all of them act on the provider,
            // which managers from GetManager also use.
            this.DataProvider.BeginTransaction();
        }
        /// <summary>
        /// 开启事务(指定等待时间)
        /// </summary>
        /// <param name="time">超出多少秒等待时间自动释放事务</param>
        public void BeginTransaction(int time)
        {
            this.DataProvider.BeginTransaction(time);
        }
        /// <summary>
        /// 开启事务(指定等待时间、事务隔离级别)
        /// </summary>
        /// <param name="time">超出多少秒等待时间自动释放事务</param>
        /// <param name="iso">事务隔离级别</param>
        public void BeginTransaction(int time, IsolationLevel iso)
        {
            this.DataProvider.BeginTransaction(time, iso);
        }
        /// <summary>
        /// 提交事务
        /// </summary>
        public void CommitTransaction()
        {
            this.DataProvider.CommitTransaction();
        }
        /// <summary>
        /// 回滚事务
        /// </summary>
        public void AbortTransaction()
        {
            this.DataProvider.AbortTransaction();
        }

        /// <summary>
        /// 编号转换
        /// </summary>
        protected string UpdateBHZT(string TblName)
        {
            // Upper-casing makes the counter key case-insensitive, and doubling single quotes lets
            // the name sit inside the SQL string literals below.
            TblName = TblName.ToUpper().Replace("'", "''");
            // Increments the row for this name, or creates it with 1 on first use, so the first
            // call for a name returns 1 and each later call one more.
            string ls_sql = @"merge into bhzt t1
                                        using (select '" + TblName + @"' tblname from dual) t2
                                        on (t1.tblname = t2.tblname)
                                        when matched then
                                          update set t1.rec_num = t1.rec_num + 1
                                        when not matched then
                                          insert (t1.tblname,t1.rec_num) values(t2.tblname, '1') ";
            DataProvider.ExecuteNonQuery(ls_sql, null);

            // Read back after the merge, so the value returned is the one just assigned, as a
            // string.
            ls_sql = "select rec_num from bhzt where tblname='" + TblName + "'";
            return DataProvider.ExecuteTable(ls_sql).Rows[0][0].ToString();
        }

        /// <summary>
        /// 编号转换
        /// </summary>
        public string UpdateBHZTFD(string TblName, int fdbh)
        {
            // Draws the next counter for TblName, which also advances it in the table.
            long rec_num = int.Parse(UpdateBHZT(TblName));
            // Prefixes the counter with the store number in the digits above seven; store 12 with
            // counter 345 gives 120000345, and store 215 with counter 1 gives 2150000001.
            rec_num = fdbh * 10000000L + rec_num;

            return rec_num.ToString();
        }
        /// <summary>
        /// 中文转拼音,需要将中文转化为拼音首字母大写
        /// </summary>
        /// <param name="str">中文字符</param>
        /// <returns></returns>
        public string GetPYM(string str)
        {
            // Collects digits, ASCII letters and one letter per Chinese character, skipping
            // spaces, punctuation and anything else.
            string temp = "";
            for (int i = 0; i < str.Length; i++)
            {
                char ch = str[i];
                if (ch >= '0' && ch <= '9')
                {
                    temp += ch;
                }
                else if ((ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z'))
                {
                    temp += ch;
                }
                else if (ch == ' ')//遇到空格字符跳过
                {
                    continue;
                }
                else
                {
                    if (ch < 0x4E00 || ch > 0X9FA5)
                        continue;//不在汉字范围区域汉字跳过
                    // GetPYChar can also return "_" or an empty string for characters outside its
                    // table, so the result may hold "_" or have fewer letters than characters.
                    temp += GetPYChar(ch.ToString());//取出当前中文编码对应的拼音
                }
            }
            // Keeps at most five characters before upper-casing; for example "Hello World 2024"
            // becomes "HelloWorld2024", then "Hello", then "HELLO".
            if (temp.Length > 5) temp = temp.Substring(0, 5);
            temp = temp.ToUpper();
            return temp;
        }

        /// <summary>
        /// 根据汉字编码返回拼音首字母
        /// </summary>
        /// <param name="c">中文字符</param>
        /// <returns>返回对应的ASCII字符,便于进行判断</returns>
        private string GetPYChar(string c)
        {
            // Encodes with the system's default code page, so the bytes depend on the machine's
            // settings.
            byte[] array = System.Text.Encoding.Default.GetBytes(c);
            // Combines the first two bytes as high byte times 256 plus low byte, e.g. bytes 200
            // and 100 give 51300, and the ascending bounds below pick the lowercase letter of the
            // first bound the number stays under.
            int i = array[0] * 256 + array[1];
            // Values below the lowest bound give "_".
            if (i < 45217) return "_";
            if (i < 45253) return "a";
            if (i < 45761) return "b";
            if (i < 46318) return "c";
            if (i < 46826) return "d";
            if (i < 47010) return "e";
            if (i < 47297) return "f";
            if (i < 47614) return "g";
            if (i < 48119) return "h";
            if (i < 49062) return "j";
            if (i < 49324) return "k";
            if (i < 49896) return "l";
            if (i < 50371) return "m";
            if (i < 50614) return "n";
            if (i < 50622) return "o";
            if (i < 50906) return "p";
            if (i < 51387) return "q";
            if (i < 51446) return "r";
            if (i < 52218) return "s";
            if (i < 52698) return "t";
            if (i < 52980) return "w";
            if (i < 53689) return "x";
            if (i < 54481) return "y";
            if (i < 55290) return "z";
            // Values at or above the highest bound give an empty string.
            return "";
        }

        /// <summary>
        /// 是否都为零
        /// </summary>
        public bool isZero(string data)
        {
            try
            {
                // Returns true only when every comma-separated entry is an integer other than 0
                // and 3858; "1,2" gives true, "1,0" gives false.
                string[] array = data.Split(',');

                for (int i = 0, size = array.Length; i < size; i++)
                {
                    if (Convert.ToInt32(array[i]) == 0)
                    {
                        return false;
                    }

                    //只要包含3858网店，也不进行任何操作
                    if (Convert.ToInt32(array[i]) == 3858)
                    {
                        return false;
                    }
                }
                return true;
            }
            catch
            {
            }

            // Reached through the catch when any entry is not a number, including an empty string
            // or an empty entry as in "1,,2", or when data is null.
            return false;
        }

        #region 批量操作错误检查函数
        /// <summary>
        /// 检查日期
        /// </summary>
        /// <param name="zd">字段值</param>
        /// <param name="zdms">字段描述</param>
        /// <returns>错误信息</returns>
        protected string check_rq(string zd, string zdms)
        {
            // A blank date is not an error here; use check_required as well when the field is
            // mandatory.
            if (string.IsNullOrEmpty(zd)) return "";
            else
            {
                DateTime dt = new DateTime();
                if (DateTime.TryParse(zd, out dt))
                {
                    return "";
                }
                else
                {
                    // TryParse follows the current culture's date formats.
                    return zdms + "不是有效的日期格式" + str_fd;
                }
            }
        }
        /// <summary>
        /// Returns an empty string when the value is present, otherwise the description plus
        /// str_fd, so results can be concatenated.
        /// </summary>
        protected string check_required(string zd, string zdms)
        {
            if (string.IsNullOrEmpty(zd))
            {
                return zdms + "必输" + str_fd;
            }
            else return "";
        }
        protected string check_required(Array zd, string zdms)
        {
            // The Array overload treats null and zero-length arrays alike.
            if (zd == null || zd.Length == 0)
            {
                return zdms + "必输" + str_fd;
            }
            else return "";
        }
        /// <summary>
        /// 检查日期列表
        /// </summary>
        /// <param name="ksrq">开始日期</param>
        /// <param name="jsrq">结束日期</param>
        /// <param name="rqms">日期描述</param>
        /// <param name="rqlist">日期列表</param>
        /// <param name="rqlistms">日期列表描述</param>
        /// <returns>错误信息</returns>
        protected string check_rqlx(string ksrq, string jsrq, string rqms, List<dynamic> rqlist, string rqlistms, bool qj)
        {
            // Each list entry must expose KSRQ and JSRQ as DateTime and KEY as string; an empty or
            // null list passes without the bound strings being checked.
            if (rqlist == null || rqlist.Count < 1) return "";
            else
            {
                DateTime ksrq_t;
                DateTime jsrq_t;
                string str = "";
                if (!DateTime.TryParse(ksrq, out ksrq_t))
                {
                    // Bound format errors return at once and lack the trailing str_fd.
                    return rqms + "的开始日期不能为空或格式不正确";
                }
                else if (!DateTime.TryParse(jsrq, out jsrq_t))
                {
                    return rqms + "的结束日期不能为空或格式不正确";
                }
                else
                {
                    // Sorts the caller's list in place by start date, so adjacent entries can be
                    // compared.
                    rqlist.Sort((a, b) =>
                    {
                        return ((DateTime)a.KSRQ).CompareTo((DateTime)b.KSRQ);
                    });

                    for (int i = 0; i < rqlist.Count - 1 && rqlist.Count > 1; i++)
                    {
                        DateTime from_dt_k = (DateTime)rqlist[i].KSRQ;
                        // Each range is expected to start the day after the previous one ends.
                        DateTime from_dt_j = ((DateTime)rqlist[i].JSRQ).AddDays(1);
                        DateTime to_dt_k = (DateTime)rqlist[i + 1].KSRQ;
                        string from_key = (string)rqlist[i].KEY;
                        string to_key = (string)rqlist[i + 1].KEY;
                        if (from_dt_j.Date != to_dt_k.Date)
                        {
                            from_dt_j = ((DateTime)rqlist[i].JSRQ).Date;
                            // Example: entries ending 10 Jan and starting 15 Jan report a gap from
                            // 11 to 14 Jan; entries ending 10 Jan and starting 8 Jan report an
                            // overlap from 8 to 10 Jan.
                            if (from_dt_j.AddDays(1) < to_dt_k.Date)
                            {
                                str += rqlistms + "中," + from_key + "与" + to_key + "之间有未定义的时间段:" + from_dt_j.Date.AddDays(1).ToShortDateString() + "到" + to_dt_k.Date.AddDays(-1).ToShortDateString() + str_fd;
                            }
                            else
                            {
                                str += rqlistms + "中," + from_key + "与" + to_key + "有重复定义的时间段:" + to_dt_k.Date.ToShortDateString() + "到" + from_dt_j.Date.ToShortDateString() + str_fd;
                            }
                        }
                    }
                    // The end date used is from the entry with the latest start, not necessarily
                    // the latest end.
                    DateTime first_date_k = (DateTime)rqlist[0].KSRQ;
                    DateTime last_date_j = (DateTime)rqlist[rqlist.Count - 1].JSRQ;
                    // With qj the ranges need only fall inside the bounds; otherwise the first
                    // start and last end must equal them exactly.
                    if (qj)
                    {
                        if (first_date_k.Date < ksrq_t || last_date_j.Date > jsrq_t)
                        {
                            str += rqlistms + "日期不在" + rqms + "开始日期" + ksrq_t.ToShortDateString() + "结束日期" + jsrq_t.ToShortDateString() + "区间内" + str_fd;
                        }
                    }
                    else
                    {
                        if (first_date_k.Date != ksrq_t)
                        {
                            str += rqlistms + "开始日期" + first_date_k.ToShortDateString() + "与" + rqms + "开始日期" + ksrq_t.ToShortDateString() + "不匹配" + str_fd;
                        }
                        if (last_date_j.Date != jsrq_t)
                        {
                            str += rqlistms + "结束日期" + last_date_j.ToShortDateString() + "与" + rqms + "结束日期" + jsrq_t.ToShortDateString() + "不匹配" + str_fd;
                        }
                    }


                    return str;
                }
            }
        }
        protected string check_rqlx(string ksrq, string jsrq, string rqms, List<dynamic> rqlist, string rqlistms)
        {
            // Defaults to the exact-match mode.
            return check_rqlx(ksrq, jsrq, rqms, rqlist, rqlistms, false);
        }
        #endregion

        /// <summary>
        /// 根据编码确定是几级
        /// </summary>
        /// <param name="code">实际编码</param>
        /// <param name="levelrule">分级编码标准</param>
        /// <returns></returns>
        public int GetLevelByCode(string code, string levelrule)
        {
            // levelrule is a string of digits, each the length of one level's segment; the running
            // total is compared with the code length.
            int length = code.Length;
            int level = 0;
            int levelno = -1;
            for (int i = 0; i < levelrule.Length; i++)
            {
                // A non-digit character in levelrule throws here.
                int step = int.Parse(levelrule[i].ToString());
                level += step;
                if (length == level)
                {
                    levelno = i + 1;
                    break;
                }
            }
            // Returns a zero-based level: with rule "223", a code of length 4 matches at the
            // second digit and gives 1, and a length with no match, such as 3, gives -2.
            return levelno - 1;
        }

        /// <summary>
        /// 取实体的列表
        /// </summary>
        public List<T> GetObjectList<T>(T obj) where T : class
        {
            List<T> list = new List<T>();
            // obj is handed to the DAO as is; items not of type T are added as null by the as
            // cast.
            Object[] objs = dao.SelectList(obj);

            foreach (var item in objs)
            {
                list.Add(item as T);
            }
            return list;
        }

        /// <summary>
        /// 取实体的列表--按前台指定的行数页数
        /// </summary>
        public List<T> GetObjectList<T>(int pageIndex, int pageSize, T obj) where T : class
        {
            List<T> list = new List<T>();
            // Passes pageSize before pageIndex, the reverse of this method's parameter order.
            Object[] objs = dao.SelectList(pageSize, pageIndex, obj);

            foreach (var item in objs)
            {
                list.Add(item as T);
            }
            return list;
        }


        /// <summary>
        /// 取实体列表计数
        /// </summary>
        public int GetListCnt<T>(T obj) where T : class
        {
            return dao.SelectCnt(obj);
        }

        /// <summary>
        /// 取单个实体
        /// </summary>
        public T GetObject<T>(T obj) where T : class
        {
            // Returns the first row or null; the full result array is loaded to get it.
            T retobj = default(T);
            Object[] objs = dao.SelectList(obj);
            if (objs.Length != 0) retobj = objs[0] as T;
            return retobj;
        }

        /// <summary>
        /// 判断实体是否存在
        /// </summary>
        public bool IsExistObject<T>(T obj) where T : class
        {
            // Runs the same full select as GetObject.
            return GetObject(obj) != null;
        }

        /// <summary>
        /// 插入实体
        /// </summary>
        public int InsertObject<T>(T obj) where T : class
        {
            // Asks the provider for a DAO on each call instead of using the dao field.
            DAO dao = _dataProvider.GetDao();
            return dao.Insert(obj);
        }
        /// <summary>
        /// 更新实体
        /// </summary>
        public int UpdateObject<T>(T obj) where T : class
        {
            // Uses the dao field taken at construction.
            return dao.Update(obj);
        }

        /// <summary>
        /// 删除实体
        /// </summary>
        public int DeleteObject<T>(T obj) where T : class
        {
            return dao.Delete(obj);
        }
    }
}
