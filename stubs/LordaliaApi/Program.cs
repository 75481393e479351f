// Stand-in for the venue's web API: starts ApiServer. Usage: LordaliaApi.exe <loopback URL> <venue JSON file>
using System;
using System.Threading;

namespace LordaliaApi
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            new ApiServer(args[0], args[1]).Start();
            Console.WriteLine("Web API stand-in listening on " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
