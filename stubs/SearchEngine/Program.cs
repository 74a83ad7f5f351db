// Stand-in for the web search engines and the web (not reachable from here): starts the local search
// engine over a folder of pages.
using System;

namespace SearchEngine
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("usage: mono SearchEngine.exe <pages folder> <port>");
                return;
            }

            using (var engine = new LocalSearchEngine(args[0]))
            {
                engine.Start(int.Parse(args[1]));
                Console.WriteLine("Search engine on http://localhost:{0}/ over {1}; Ctrl+C stops it.", args[1], args[0]);
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
        }
    }
}
