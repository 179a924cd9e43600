// Start of the local stand-in for the program's web service, its S3 bucket and its AI service:
// TelmeToServiceStandIn.exe [--address http://127.0.0.1:8733/TelmeToService.svc] [--s3 http://127.0.0.1:8734/] [--ai http://127.0.0.1:8735/]
// (the program reaches them through its settings TelmeToServiceAddress, TelmeToS3ServiceUrl and AIApiUrl). Runs until Enter or end of input.
using System;

namespace TelmeToServiceStandIn
{
    static class Program
    {
        static void Main(string[] args)
        {
            string address = "http://127.0.0.1:8733/TelmeToService.svc";
            string s3 = "http://127.0.0.1:8734/";
            string ai = "http://127.0.0.1:8735/";
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--address") address = args[++i];
                else if (args[i] == "--s3") s3 = args[++i];
                else if (args[i] == "--ai") ai = args[++i];
            }
            using (var service = new TelmeToServiceStandIn())
            using (var store = new S3StandIn(s3))
            using (var assistant = new AIStandIn(ai))
            {
                service.Start(address);
                store.Start();
                assistant.Start();
                Console.WriteLine("web service stand-in at " + address + ", S3 stand-in at " + s3 + ", AI stand-in at " + ai);
                if (Console.ReadLine() == null)
                    System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
        }
    }
}
