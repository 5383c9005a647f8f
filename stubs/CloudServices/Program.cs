// Stand-in for the cloud services this project calls: starts CloudServer on 127.0.0.1.
using System;
using System.IO;
using System.Threading;

namespace CloudServices
{
    public static class Program
    {
        /// <summary>Usage: CloudServices.exe [port] [data folder]</summary>
        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            string data = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            using (var server = new CloudServer(port, data))
            {
                server.Start();
                Console.WriteLine($"Cloud stand-in listening on {server.BaseUrl}");
                new ManualResetEvent(false).WaitOne();
            }
            return 0;
        }
    }
}
