// Starts the stand-in application server: mono AppServer.exe PORT USER=PASSWORD [USER=PASSWORD...]
using System;
using System.Linq;
using System.Threading;

namespace AppServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            foreach (string login in args.Skip(1))
            {
                AppServerService.Logins.Add(login);
            }
            AppServerService.Open(args[0]);
            Console.WriteLine("Application server stand-in listening on " + KactusDiscovery.ServiceEndpoints.Address("127.0.0.1", args[0]));
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
