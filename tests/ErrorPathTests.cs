using Xunit;

namespace TelneNor.Tests
{
    /// <summary>What the jobs do when the platform says no, can't be reached, or has the item already.</summary>
    public class ErrorPathTests
    {
        public ErrorPathTests()
        {
            // Clearing first keeps rows from other test classes from changing which items and
            // categories the jobs find.
            Seed.Empty();
            Seed.Store();
            // JobTests uses listing flag 16 for the S_POSTMTSPXX item and 4 for the S_POSTWXSPXX
            // item; with 20 both item jobs send it in the last case below.
            Seed.Item(20);
            // TM 1 is behind the TM 10 that Seed.Item gives category 01, so S_POSTWXSPFL treats
            // the category as changed and sends it.
            Db.Insert("channel_spfl", new { SPFL = "01", CHANNEL = 2, STATUS = 0, TM = 1 });
        }

        [Fact]
        public void PlatformErrorMarksTheCategoryAndKeepsTheRefund()
        {
            // The same out-of-date record for S_POSTMTSPFL; the check below shows an error answer
            // sets STATUS to 1 and leaves TM at 1.
            Db.Insert("channel_mtspfl", new { SPFL = "01", CHANNEL = 2, STATUS = 0, TM = 1 });
            // On success JobTests shows a refunded order moving from STATUS 1 to 2; here it must
            // stay at 1.
            Db.Insert("b2c_dhd", new { JLBH = 1, CHANNEL_JLBH = 555, STATUS = 1 });
            string smsg = "";
            // RetCode "1" with the text under Data.error.msg is the error form of the answer the
            // ZhongtaiUrl jobs read.
            using (new FakeServer("{\"RetCode\":\"1\",\"Data\":{\"error\":{\"msg\":\"store closed\"}}}"))
            using (Db.Redirect(typeof(S_CallMTSPXX), "ZhongtaiUrl", FakeServer.Url))
            {
                // The job still returns true: a refused call is reported through smsg, not through
                // the return value.
                Assert.True(S_CallMTSPXX.S_POSTMTSPFL(ref smsg));
                Assert.Contains("store closed", smsg);
                Assert.Equal("1/1", Db.Value("select status, tm from channel_mtspfl"));
                smsg = "";
                Assert.True(S_CallMTSPXX.S_MTRefund(ref smsg));
                // Equal rather than Contains: the refund job leaves only the platform's text in
                // smsg.
                Assert.Equal("store closed", smsg);
                Assert.Equal("1", Db.Value("select status from b2c_dhd"));
            }
            // The WeixinUrl jobs read a different answer shape, a status and a msg; JobTests
            // accepts "200", and "500" here is the error case.
            using (new FakeServer("{\"status\":\"500\",\"msg\":\"shop closed\"}"))
            using (Db.Redirect(typeof(S_CallMTSPXX), "WeixinUrl", FakeServer.Url))
            {
                // smsg still holds "store closed" here, so ending as exactly "shop closed" shows
                // this job replaces smsg rather than appending to it.
                Assert.True(S_CallMTSPXX.S_POSTWXSPFL(ref smsg));
                Assert.Equal("shop closed", smsg);
                Assert.Equal("1/1", Db.Value("select status, tm from channel_spfl"));
            }
        }

        [Fact]
        public void UnreachableServerEndsTheJobWithItsMessage()
        {
            string smsg = "";
            // No server is expected at this URL, so the call fails without any answer; unlike an
            // error answer, that makes the job return false.
            using (Db.Redirect(typeof(S_CallMTSPXX), "ZhongtaiUrl", "http://127.0.0.1:1"))
                Assert.False(S_CallMTSPXX.S_POSTMTSPXX(ref smsg));
            Assert.NotEqual("", smsg);
            smsg = "";
            using (Db.Redirect(typeof(S_CallMTSPXX), "WeixinUrl", "http://127.0.0.1:1"))
                Assert.False(S_CallMTSPXX.S_POSTWXSPFL(ref smsg));
            Assert.NotEqual("", smsg);
            // The category record is marked STATUS 1 even when the platform can't be reached.
            Assert.Equal("1", Db.Value("select status from channel_spfl"));
            smsg = "";
            using (Db.Redirect(typeof(S_CallPushSPXX), "ZhongtaiUrl", "http://127.0.0.1:1"))
                Assert.False(S_CallPushSPXX.S_POSTMTSPXX(ref smsg));
            Assert.NotEqual("", smsg);
        }

        [Fact]
        public void SyncRecordAtOrPastTheItemsTmSkipsTheItem()
        {
            // channel_item's TM 500 equals the item's TM 500 from Seed.Item and channel_item_wx's
            // 501 is past it, so neither job sends anything and Db.Run returns no requests.
            Db.Insert("channel_item", new { XSMSP_ID = 101, FDBH = 11, TM = 500, STATUS = 1 });
            Db.Insert("channel_item_wx", new { XSMSP_ID = 101, FDBH = 11, CHANNEL = 2, STATUS = 0, TM = 501 });
            Assert.Empty(Db.Run(S_CallMTSPXX.S_POSTMTSPXX));
            Assert.Empty(Db.Run(S_CallMTSPXX.S_POSTWXSPXX));
            Db.Clear("channel_item", "channel_item_wx");
            // At TM 499 both records are behind the item, so each job sends exactly that one item.
            Db.Insert("channel_item", new { XSMSP_ID = 101, FDBH = 11, TM = 499, STATUS = 1 });
            Db.Insert("channel_item_wx", new { XSMSP_ID = 101, FDBH = 11, CHANNEL = 2, STATUS = 0, TM = 499 });
            Assert.Single(Db.Run(S_CallMTSPXX.S_POSTMTSPXX));
            Assert.Single(Db.Run(S_CallMTSPXX.S_POSTWXSPXX));
        }
    }
}
