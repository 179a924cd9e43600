// Start of the local stand-in for the program's web service and its S3 bucket:
// TelmeToServiceStandIn.exe [--address http://127.0.0.1:8733/TelmeToService.svc] [--s3 http://127.0.0.1:8734/]
// (the program reaches them through its settings TelmeToServiceAddress and TelmeToS3ServiceUrl). Runs until Enter or end of input.
using System;

namespace TelmeToServiceStandIn
{
    static class Program
    {
        static void Main(string[] args)
        {
            string address = "http://127.0.0.1:8733/TelmeToService.svc";
            string s3 = "http://127.0.0.1:8734/";
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--address") address = args[++i];
                else if (args[i] == "--s3") s3 = args[++i];
            }
            using (var service = new TelmeToServiceStandIn())
            using (var store = new S3StandIn(s3))
            {
                service.Start(address);
                store.Start();
                Console.WriteLine("web service stand-in at " + address + ", S3 stand-in at " + s3);
                if (Console.ReadLine() == null)
                    System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
        }
    }
}
