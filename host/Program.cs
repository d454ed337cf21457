using System;
using System.Threading;

namespace LorriNor.Host
{
    /// <summary>
    /// The host example: plays Excel for the add-in and takes a user's commands on standard input, one a line
    /// ("help" lists them). The workspace is a copy of the sample unless LORRINOR_WORKSPACE names a folder.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            Console.WriteLine("workspace folder: " + HostSession.PrepareWorkspace());
            // help and online documents are shown, not opened in a browser
            if (Environment.GetEnvironmentVariable("LORRINOR_SHOW_INSTEAD_OF_OPEN") == null)
            {
                Environment.SetEnvironmentVariable("LORRINOR_SHOW_INSTEAD_OF_OPEN", "1");
            }
            HostSession session = new HostSession(Console.Out);
            session.Load();
            Console.WriteLine("add-in loaded; type commands, one a line (help lists them)");
            Thread reader = new Thread(delegate ()
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                {
                    session.Enqueue(line);
                }
                session.EndInput();
            });
            reader.IsBackground = true;
            reader.Start();
            session.Run();
            return 0;
        }
    }
}
