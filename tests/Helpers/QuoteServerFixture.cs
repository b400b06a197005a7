using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using QuoteServer;

namespace Calnedex.Tests.Helpers
{
    /// <summary>
    /// The stand-in quote server, started in-process on a free port with data that the test
    /// writes.
    /// </summary>
    public class QuoteServerFixture : IDisposable
    {
        public string address;
        public string dataFolder;
        private StubServer server;

        public QuoteServerFixture()
        {
            dataFolder = Path.Combine(Path.GetTempPath(), "quotes" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataFolder);
            int port = freePort();
            address = "http://localhost:" + port + "/";
            server = new StubServer(port, dataFolder);
            server.Start();
        }

        /// <summary>
        /// Writes SYMBOL.csv: the stock at price with lot 100, and per expiry a call and a put at
        /// each strike; the puts carry no volatility or greeks.
        /// </summary>
        public void writeSymbol(string symbol, double price, double[] strikes, params DateTime[] expiries)
        {
            using (StreamWriter w = new StreamWriter(Path.Combine(dataFolder, symbol + ".csv")))
            {
                w.WriteLine(FormattableString.Invariant($"stock,{symbol},{price - 0.1},{price + 0.1},{price},{price},{price},0,{price - 1},{price + 1},1000,100"));
                foreach (DateTime expiry in expiries)
                {
                    foreach (double strike in strikes)
                    {
                        double call = Math.Max(price - strike, 0) + 2;
                        double put = Math.Max(strike - price, 0) + 2;
                        w.WriteLine(FormattableString.Invariant($"option,Call,{strike},{expiry:yyyy-MM-dd},{call - 0.1},{call + 0.1},{call},500,30,50,2,20,-3"));
                        w.WriteLine(FormattableString.Invariant($"option,Put,{strike},{expiry:yyyy-MM-dd},{put - 0.1},{put + 0.1},{put},400,,,,,"));
                    }
                }
            }
        }

        public static int freePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            server.Stop();
            Directory.Delete(dataFolder, true);
        }
    }
}
