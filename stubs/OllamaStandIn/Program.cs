// Start of the Ollama stand-in: OllamaStandIn.exe [--port 11434] [model ...] (the models are installed from the start).
using System;
using System.Collections.Generic;
using System.Threading;

namespace OllamaStandIn
{
    static class Program
    {
        static void Main(string[] args)
        {
            var port = 11434;
            var models = new List<string>();
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port") port = int.Parse(args[++i]);
                else models.Add(args[i]);
            }
            using (var server = new OllamaStandInServer(port, models))
            {
                server.Start();
                Console.WriteLine("Ollama stand-in listening on http://localhost:" + port + "/ (Ctrl+C to stop)");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
