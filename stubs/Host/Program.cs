// The host program's entry: starts the add-in in the in-memory Outlook and runs the commands read from standard input.
using System;

namespace OutlookHost
{
    static class Program
    {
        static void Main(string[] args)
        {
            var host = new Host();
            Console.Write(host.Start(args.Length > 0 ? args[0] : "example-mailbox.xml"));
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "") continue;
                Console.WriteLine("> " + line);
                Console.Write(host.Run(line));
                if (line.Trim() == "quit") break;
            }
            Environment.Exit(0);
        }
    }
}
