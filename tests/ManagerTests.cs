/*
 * Exercises VELNORELMananger, obtained from BaseCon over the data provider of a chosen
 * DbConnection: the connection's credentials, per-table counters, initials of mixed text, the
 * generic entity calls on SYSTEMINFOInfo, transactions, code levels, a value check and the private
 * period check reached through reflection. The entity tests delete their own ids first, so they
 * can run again against the same database.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace TelneNor.Tests
{
    public class ManagerTests
    {
        private static VELNORELMananger Manager(DbConnection connection)
        {
            return (VELNORELMananger)BaseCon.GetManager(typeof(VELNORELMananger), BaseCon.GetDataprovider(connection));
        }

        [Fact]
        public void ConnectionChainReachesTheCloudUserThroughSysteminfo420()
        {
            // Row 420 of systeminfo holds the user name and password the BFB2C connection logs in
            // with; the last check reads the session user back from the server and keeps the part
            // before "@".
            SYSTEMINFOInfo info = Manager(DbConnection.VELNOREL).GetSysteminfo("420");
            Assert.Equal("BFB2C", info.MC);
            Assert.Equal("Bfb2c_2026", info.PWD);
            Assert.Equal("BFB2C", Db.Rows("select user() u from dual").Rows[0][0].ToString().Split('@')[0]);
        }

        [Fact]
        public void UpdateBHZTFDCountsEachTableFromOne()
        {
            // Emptying bhzt makes every counter below start from 1.
            Db.Clear("bhzt");
            var manager = Manager(DbConnection.BFB2C);
            // Prefix 12 followed by a seven-digit counter gives 120000001; the table name is
            // matched regardless of case, so B2C_DHD continues at 2.
            Assert.Equal("120000001", manager.UpdateBHZTFD("b2c_dhd", 12));
            Assert.Equal("120000002", manager.UpdateBHZTFD("B2C_DHD", 12));
            // A table name containing a quote gets its own counter; with prefix 0 the bare counter
            // is returned.
            Assert.Equal("1", manager.UpdateBHZTFD("o'brien", 0));
            // Same counter as above whatever the prefix, so b2c_dhd's third number is 3.
            Assert.Equal("3", manager.UpdateBHZTFD("b2c_dhd", 0));
            // 215 followed by 0000001.
            Assert.Equal("2150000001", manager.UpdateBHZTFD("b2c_thd", 215));
        }

        [Fact]
        public void GetPYMTakesInitialsOfChineseAndKeepsLettersAndDigits()
        {
            var manager = Manager(DbConnection.BFB2C);
            // Chinese characters give their initials, latin letters are upper-cased, and spaces
            // and hyphens are dropped.
            Assert.Equal("ABZW1", manager.GetPYM("ab中文12"));
            Assert.Equal("PGSG", manager.GetPYM("苹果 水果"));
            Assert.Equal("X1", manager.GetPYM("x-1"));
        }

        [Fact]
        public void EntityCallsGoThroughTheModelAttributes()
        {
            var manager = Manager(DbConnection.VELNOREL);
            // Removing ids 9001 to 9003 first makes the test repeatable on a database that keeps
            // its rows.
            foreach (string id in new[] { "9001", "9002", "9003" }) manager.DeleteObject(new SYSTEMINFOInfo(id));
            // InsertObject returns the number of rows written.
            Assert.Equal(1, manager.InsertObject(new SYSTEMINFOInfo("9001") { MC = "a", TM = "5", VAL = "0A0B" }));
            manager.InsertObject(new SYSTEMINFOInfo("9002") { MC = "a", TM = "6" });
            manager.InsertObject(new SYSTEMINFOInfo("9003") { MC = "b", TM = "6" });

            SYSTEMINFOInfo got = manager.GetObject(new SYSTEMINFOInfo("9001"));
            Assert.Equal(new[] { "a", "5", "0A0B" }, new[] { got.MC, got.TM, got.VAL });
            // Non-key fields set on the probe act as filters; unset ones are ignored.
            Assert.True(manager.IsExistObject(new SYSTEMINFOInfo { MC = "b" }));
            Assert.Equal(new[] { "9001", "9002" }, manager.GetObjectList(new SYSTEMINFOInfo { MC = "a" }).Select(s => s.ID).OrderBy(s => s));
            // TM 6 matches 9002 and 9003; the arguments 2 and 1 bring back only 9003, while
            // GetListCnt counts both.
            Assert.Equal("9003", manager.GetObjectList(2, 1, new SYSTEMINFOInfo { TM = "6" }).Single().ID);
            Assert.Equal(2, manager.GetListCnt(new SYSTEMINFOInfo { TM = "6" }));

            // Only MC is set, and TM is still 6 afterwards, so unset properties are not written.
            manager.UpdateObject(new SYSTEMINFOInfo("9002") { MC = "c" });
            Assert.Equal("6", manager.GetObject(new SYSTEMINFOInfo { MC = "c" }).TM);
            // 9002 no longer has MC "a", so only 9001 is deleted and the TM 6 count stays at 2.
            manager.DeleteObject(new SYSTEMINFOInfo { MC = "a" });
            Assert.Null(manager.GetObject(new SYSTEMINFOInfo("9001")));
            Assert.Equal(2, manager.GetListCnt(new SYSTEMINFOInfo { TM = "6" }));
        }

        [Fact]
        public void AbortedTransactionLeavesNothing()
        {
            var manager = Manager(DbConnection.VELNOREL);
            manager.DeleteObject(new SYSTEMINFOInfo("9010"));
            manager.BeginTransaction(5);
            manager.InsertObject(new SYSTEMINFOInfo("9010") { MC = "t" });
            // The row is visible to the same manager inside the transaction and gone once it is
            // aborted.
            Assert.True(manager.IsExistObject(new SYSTEMINFOInfo("9010")));
            manager.AbortTransaction();
            Assert.False(manager.IsExistObject(new SYSTEMINFOInfo("9010")));
        }

        [Fact]
        public void CallProcess3WritesTwoEntriesToTheTestLog()
        {
            string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", "TEST.log");
            // Lines already in the log are counted so that only those the call adds are checked.
            int before = File.Exists(log) ? File.ReadAllLines(log).Length : 0;
            string smsg = "";
            Assert.True(S_CallProcess3.S_CallProcess(ref smsg));
            string[] added = File.ReadAllLines(log).Skip(before).ToArray();
            Assert.Equal(2, added.Length);
            Assert.EndsWith("INFO 1", added[0]);
            Assert.EndsWith("INFO 2", added[1]);
        }

        [Fact]
        public void GetLevelByCodeCountsLevelsFromZero()
        {
            var manager = Manager(DbConnection.BFB2C);
            // Each longer code is one level deeper; "010" fits no level and gives -2.
            Assert.Equal(0, manager.GetLevelByCode("01", "224"));
            Assert.Equal(1, manager.GetLevelByCode("0101", "224"));
            Assert.Equal(2, manager.GetLevelByCode("01010001", "224"));
            Assert.Equal(-2, manager.GetLevelByCode("010", "224"));
        }

        [Fact]
        public void IsZeroIsTrueOnlyForNonzeroValuesOtherThan3858()
        {
            var manager = Manager(DbConnection.BFB2C);
            // Two nonzero numbers give true; a zero, 3858 in first place, a non-number or null
            // give false.
            Assert.True(manager.isZero("1,2"));
            Assert.False(manager.isZero("1,0"));
            Assert.False(manager.isZero("3858,1"));
            Assert.False(manager.isZero("1,x"));
            Assert.False(manager.isZero(null));
        }

        private static string CheckRqlx(string ksrq, string jsrq, bool qj, params string[] periods)
        {
            // Each "start~end" string becomes a dynamic object with KEY and its parsed KSRQ and
            // JSRQ.
            var list = periods.Select(p =>
            {
                dynamic item = new ExpandoObject();
                item.KEY = p;
                item.KSRQ = DateTime.Parse(p.Split('~')[0]);
                item.JSRQ = DateTime.Parse(p.Split('~')[1]);
                return (object)item;
            }).ToList<dynamic>();
            // List<dynamic> is List<object> at run time, which matches the private method's
            // parameter list; the exact type array picks check_rqlx out of any overloads.
            MethodInfo check = typeof(ManagerBase).GetMethod("check_rqlx", BindingFlags.NonPublic | BindingFlags.Instance, null,
                new[] { typeof(string), typeof(string), typeof(string), typeof(List<object>), typeof(string), typeof(bool) }, null);
            // Passes two fixed label strings; the result is "" when the periods pass, otherwise a
            // message.
            return (string)check.Invoke(Manager(DbConnection.BFB2C), new object[] { ksrq, jsrq, "合同", list, "期间", qj });
        }

        [Fact]
        public void CheckRqlxFindsGapsOverlapsAndTheOuterRange()
        {
            // Periods that meet and cover the range pass even when given out of order.
            Assert.Equal("", CheckRqlx("2026-01-01", "2026-01-20", false, "2026-01-11~2026-01-20", "2026-01-01~2026-01-10"));
            // A gap between the two periods.
            Assert.Contains("未定义的时间段", CheckRqlx("2026-01-01", "2026-01-20", false, "2026-01-01~2026-01-10", "2026-01-13~2026-01-20"));
            // Two periods that overlap.
            Assert.Contains("重复定义的时间段", CheckRqlx("2026-01-01", "2026-01-20", false, "2026-01-01~2026-01-10", "2026-01-08~2026-01-20"));
            // With qj false the periods must cover the whole range, and these stop short of its
            // end.
            Assert.Contains("不匹配", CheckRqlx("2026-01-01", "2026-01-31", false, "2026-01-01~2026-01-20"));
            // With qj true periods only need to lie inside the range.
            Assert.Equal("", CheckRqlx("2026-01-01", "2026-01-31", true, "2026-01-02~2026-01-20"));
            // A period that starts before the range start fails.
            Assert.Contains("区间内", CheckRqlx("2026-01-05", "2026-01-31", true, "2026-01-02~2026-01-20"));
            // An unparsable range start is reported.
            Assert.Contains("格式不正确", CheckRqlx("x", "2026-01-31", true, "2026-01-02~2026-01-20"));
        }
    }
}
