// Stand-in for Top.Tmc, the marketplace message feed's SDK (no registry serves it; its server
// can't be had here). The feed is a folder on this machine, named by the app setting
// TaoBaoFeedFolder in place of the ws:// address: one file a message, its first line the topic
// and the rest the content. Connect returns at once; a background thread hands each message
// to OnMessage, once a pass; Confirm removes the file, Fail leaves it for a later pass.
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;

namespace Top.Tmc
{
    public class Message
    {
        public string Topic { get; internal set; }
        public string Content { get; internal set; }
    }

    public class MessageArgs : EventArgs
    {
        private readonly string _file;

        internal MessageArgs(string file, Message message)
        {
            _file = file;
            Message = message;
        }

        public Message Message { get; private set; }

        public void Confirm()
        {
            File.Delete(_file);
        }

        public void Fail()
        {
        }
    }

    public class TmcClient
    {
        /// <summary>The folder asks for no key: appKey and appSecret go unused.</summary>
        public TmcClient(string appKey, string appSecret)
        {
        }

        public event EventHandler<MessageArgs> OnMessage;

        public void Connect(string uri)
        {
            string folder = ConfigurationManager.AppSettings["TaoBaoFeedFolder"];
            Directory.CreateDirectory(folder);
            new Thread(() =>
            {
                while (true)
                {
                    foreach (string file in Directory.GetFiles(folder).OrderBy(f => f, StringComparer.Ordinal))
                    {
                        string[] lines = File.ReadAllLines(file);
                        var message = new Message { Topic = lines.FirstOrDefault(), Content = string.Join("\n", lines.Skip(1)) };
                        if (OnMessage != null) OnMessage(this, new MessageArgs(file, message));
                    }
                    Thread.Sleep(1000);
                }
            }) { IsBackground = true }.Start();
        }
    }
}
