using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows;

namespace Microsoft.Shell
{
    /// <summary>
    /// Keeps one instance of the application per unique name. The first instance owns a named
    /// mutex and listens on a named pipe; a later start sends its command line down the pipe and
    /// the first instance hands it to <see cref="ISingleInstanceApp.SignalExternalCommandLineArgs"/>.
    /// </summary>
    public static class SingleInstance<TApplication> where TApplication : Application, ISingleInstanceApp
    {
        private static Mutex singleInstanceMutex;
        private static string pipeName;
        private static Thread listenThread;
        private static volatile bool stopping;

        /// <summary>
        /// True when this process is the first instance. Otherwise this process's arguments
        /// (program path first, as Environment.GetCommandLineArgs gives them) go to the first one.
        /// </summary>
        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            string name = uniqueName.Replace('\\', '_') + ":SingleInstance";
            pipeName = name.Replace(':', '_').Replace(' ', '_');

            bool firstInstance;
            singleInstanceMutex = new Mutex(true, name, out firstInstance);
            if (firstInstance)
            {
                listenThread = new Thread(Listen) { IsBackground = true, Name = "SingleInstanceListener" };
                listenThread.Start();
            }
            else
            {
                SignalFirstInstance(Environment.GetCommandLineArgs());
            }
            return firstInstance;
        }

        public static void Cleanup()
        {
            stopping = true;
            if (singleInstanceMutex != null)
            {
                try { singleInstanceMutex.ReleaseMutex(); } catch (ApplicationException) { }
                singleInstanceMutex.Close();
                singleInstanceMutex = null;
            }
            // Wake the listener if it waits for a connection, so its thread ends.
            try { using (var client = new NamedPipeClientStream(".", pipeName, PipeDirection.Out)) client.Connect(100); } catch { }
        }

        private static void SignalFirstInstance(IList<string> args)
        {
            try
            {
                using (var client = new NamedPipeClientStream(".", pipeName, PipeDirection.Out))
                {
                    client.Connect(5000);
                    using (var writer = new BinaryWriter(client))
                    {
                        writer.Write(args.Count);
                        foreach (var arg in args)
                            writer.Write(arg ?? "");
                    }
                }
            }
            catch (Exception)
            {
                // The first instance did not answer; this start ends as before.
            }
        }

        private static void Listen()
        {
            while (!stopping)
            {
                try
                {
                    using (var server = new NamedPipeServerStream(pipeName, PipeDirection.In, 1))
                    {
                        server.WaitForConnection();
                        if (stopping)
                            return;
                        var args = new List<string>();
                        using (var reader = new BinaryReader(server))
                        {
                            int count = reader.ReadInt32();
                            for (int i = 0; i < count; i++)
                                args.Add(reader.ReadString());
                        }
                        var app = Application.Current as TApplication;
                        if (app != null)
                            app.Dispatcher.BeginInvoke(new Action(() => app.SignalExternalCommandLineArgs(args)));
                    }
                }
                catch (Exception)
                {
                    // A broken hand-over is dropped; the listener waits for the next one.
                    if (stopping)
                        return;
                    Thread.Sleep(100);
                }
            }
        }
    }
}
