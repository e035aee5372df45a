/*
 * Starts the feed relay S_CallTaoBaoMessage.TaoBaoMessageGet once for the whole process, then
 * drops message files into the configured feed folder and watches whether they disappear. A
 * message file holds a topic on its first line and JSON content after it; a file that goes away
 * has been relayed, and one that stays has failed. All tests share the one running relay, so each
 * starts from an emptied folder and removes files it leaves behind. The last test starts the relay
 * again in a separate application domain whose configuration names a folder that can't be created.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TelneNor.Tests
{
    /// <summary>S_CallTaoBaoMessage.TaoBaoMessageGet relaying the marketplace feed, started once as the host starts it.</summary>
    public class FeedTests
    {
        /// <summary>
        /// The last test shows the relay reads this same setting, since changing it in a copied
        /// configuration makes the start fail.
        /// </summary>
        private static readonly string Folder = ConfigurationManager.AppSettings["TaoBaoFeedFolder"];
        /// <summary>
        /// Lazy runs the start call only on the first Value read, so the relay is started once
        /// however many instances xUnit creates; later reads return that first result.
        /// </summary>
        private static readonly Lazy<bool> Started = new Lazy<bool>(() =>
        {
            string smsg = "";
            return S_CallTaoBaoMessage.TaoBaoMessageGet(ref smsg);
        });

        public FeedTests()
        {
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(Folder);
            // Removes files left by an earlier test; on the first construction this happens before
            // Started has launched the relay.
            foreach (string file in Directory.GetFiles(Folder)) File.Delete(file);
            Assert.True(Started.Value);
        }

        private static string Put(string name, string topic, string content)
        {
            // The message is written under a temporary name and then moved in, so the relay meets
            // it under its final name rather than while it is written in place. The path is
            // returned so a test can check whether the file is still there.
            string temp = Path.GetTempFileName(), path = Path.Combine(Folder, name);
            File.WriteAllText(temp, topic + "\n" + content);
            File.Move(temp, path);
            return path;
        }

        private static bool WaitFor(Func<bool> done)
        {
            // Polls up to 100 times at 100 ms, about ten seconds; the last check is returned so a
            // condition met during the final sleep still counts.
            for (int i = 0; i < 100 && !done(); i++) Thread.Sleep(100);
            return done();
        }

        [Fact]
        public void MessagesOfTheThreeTopicsReachThePlatformAndAreConfirmed()
        {
            bool ok;
            string smsg;
            // Running the relay work inside Db.Run captures the requests sent while the files are
            // consumed; the job's result is whether the folder emptied in time.
            Db.Job relay = (ref string s) =>
            {
                Put("1", "taobao_item_ItemAdd", "{\"num_iid\":1001,\"title\":\"苹果\"}");
                Put("2", "taobao_fuwu_OrderPaid", "{\"biz_order_id\":2002,\"nick\":\"n\"}");
                Put("3", "taobao_item_ItemStockChanged", "{\"num_iid\":3003,\"num\":5}");
                return WaitFor(() => Directory.GetFiles(Folder).Length == 0);
            };
            var requests = Db.Run(relay, out ok, out smsg);
            Assert.True(ok, "the feed still holds messages");
            // Each topic maps to one operation: item added to SELLER.GET, order paid to
            // FULLINFO.GET, stock changed to SELLER.MODIFY; the id comes from NumIid or, for the
            // order, Tid, and sorting removes any dependence on arrival order.
            Assert.Equal(new[] { "TELVOTIX.TAOBAO.ITEM.SELLER.GET=1001", "TELVOTIX.TAOBAO.ITEM.SELLER.MODIFY=3003", "TELVOTIX.TAOBAO.TRADE.FULLINFO.GET=2002" },
                requests.Select(r => r[2] + "=" + (JObject.Parse(r[3])["data"]["NumIid"] ?? JObject.Parse(r[3])["data"]["Tid"])).OrderBy(s => s));
            Assert.All(requests, r => Assert.Equal("0", (string)JObject.Parse(r[4])["RetCode"]));
        }

        [Fact]
        public void MessagesThatCantBeSentOnAreFailedAndStayInTheFeed()
        {
            // Content that isn't JSON can't become a request, so this file must stay for the whole
            // test.
            string bad = Put("4", "taobao_item_ItemAdd", "not json");
            string unsent;
            using (Db.Redirect(typeof(S_CallTaoBaoMessage), "ZhongtaiUrl", "http://127.0.0.1:1"))
            {
                unsent = Put("5", "taobao_item_ItemStockChanged", "{\"num_iid\":5005}");
                // Gives the relay time to try both files while the platform URL points where no
                // server answers.
                Thread.Sleep(2500);
                Assert.True(File.Exists(bad));
                Assert.True(File.Exists(unsent));
            }
            // Once the using block restores the URL, the relay tries the unsent file again and
            // removes it.
            Assert.True(WaitFor(() => !File.Exists(unsent)), "a failed message is handed again once the platform is back");
            Assert.True(File.Exists(bad));
            // TradeClose is not one of the three topics the relay hands on.
            string unknown = Put("6", "taobao_trade_TradeClose", "{\"tid\":6006}");
            Thread.Sleep(2500);
            Assert.True(File.Exists(unknown), "a topic the relay doesn't handle is failed, whatever the message before it");
            // The files that stay are removed so they don't remain in the folder the relay keeps
            // watching.
            File.Delete(bad);
            File.Delete(unknown);
        }

        [Fact]
        public void AFeedThatCantBeReachedIsReported()
        {
            // The job starts in a domain of its own, whose settings name a feed folder that can't be made.
            string config = Path.GetTempFileName();
            // Replace changes every occurrence of the folder path in the copied configuration;
            // /dev/null is a device file, not a directory, so no folder can be made under it.
            File.WriteAllText(config, File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile).Replace(Folder, "/dev/null/feed"));
            AppDomain domain = AppDomain.CreateDomain("feed", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            try
            {
                // DoCallBack runs StartFeed inside the new domain, which reads the copied
                // configuration; results come back through the domain's data slots because the
                // callback returns nothing.
                domain.DoCallBack(StartFeed);
                Assert.False((bool)domain.GetData("ok"));
                Assert.NotEqual("", domain.GetData("smsg"));
            }
            finally
            {
                // Unloading in finally discards the second domain even when an assertion above
                // fails.
                AppDomain.Unload(domain);
                File.Delete(config);
            }
        }

        /// <summary>
        /// Static, so DoCallBack can run it in the other domain without carrying a test instance
        /// across.
        /// </summary>
        private static void StartFeed()
        {
            string smsg = "";
            AppDomain.CurrentDomain.SetData("ok", S_CallTaoBaoMessage.TaoBaoMessageGet(ref smsg));
            AppDomain.CurrentDomain.SetData("smsg", smsg);
        }
    }
}
