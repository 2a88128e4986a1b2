// Stand-in for the online services SetUp calls: entry point of the local server.
using System;
using System.Threading;

namespace Services
{
    public static class Program
    {
        /// <summary>Serves on SERVICES_URL (default http://127.0.0.1:8765/) until the process is killed.</summary>
        public static void Main()
        {
            string baseUrl = Environment.GetEnvironmentVariable("SERVICES_URL");
            using (var host = ServiceHost.Start(String.IsNullOrEmpty(baseUrl) ? "http://127.0.0.1:8765/" : baseUrl))
            {
                Console.WriteLine("Services listening on " + host.BaseUrl);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
