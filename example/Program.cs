// Plays the part of the scheduler service that loads TelneNor and calls its jobs:
//   Example.exe Class.Method   calls TelneNor.Class.Method(ref string smsg), prints the bool and smsg.
// The marketplace feed job (S_CallTaoBaoMessage.TaoBaoMessageGet) runs on in the background,
// so the program then stays up until its standard input ends.
using System;
using System.Reflection;

namespace Example
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 1 || args[0].IndexOf('.') < 0)
            {
                Console.Error.WriteLine("usage: Example.exe Class.Method");
                return 2;
            }
            string[] name = args[0].Split('.');
            Type type = typeof(TelneNor.BaseCon).Assembly.GetType("TelneNor." + name[0], true);
            MethodInfo job = type.GetMethod(name[1], BindingFlags.Public | BindingFlags.Static);
            object[] call = { "" };
            bool ok = (bool)job.Invoke(null, call);
            Console.WriteLine(ok + " " + call[0]);
            if (ok && args[0] == "S_CallTaoBaoMessage.TaoBaoMessageGet")
                Console.In.ReadToEnd();
            return ok ? 0 : 1;
        }
    }
}
