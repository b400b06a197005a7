// Stand-in for the market-data servers (the stubs/ folder): a small HTTP server that answers the
// requests of NetFinanceData.Servers.Server from files on disk. It is not the servers the program
// talks to in use, and it makes up nothing: every figure it sends is read from its data folder.
//
// Usage: QuoteServer.exe [port] [data folder]   (defaults: 8800 and the data folder beside it)
//
// The data folder holds a file a symbol, SYMBOL.csv, with the stock's line and its options' lines
// (the line formats are in Server.cs). "login" answers OK; "chain?symbol=S&page=N" answers
// "pages,N,total", the stock's line and the options of the N-th expiry, one expiry a page; an
// unknown symbol gets "error,...".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace QuoteServer
{
    public class StubServer
    {
        private HttpListener listener = new HttpListener();
        private string dataFolder;

        public StubServer(int port, string dataFolder)
        {
            this.dataFolder = dataFolder;
            listener.Prefixes.Add("http://localhost:" + port + "/");
        }

        public void Start()
        {
            listener.Start();
            new Thread(serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(c => answer((HttpListenerContext)c), context);
            }
        }

        private void answer(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath.TrimEnd('/');
            string text;
            if (path.EndsWith("/login"))
            {
                text = "OK";
            }
            else if (path.EndsWith("/chain"))
            {
                text = chainPage(context.Request.QueryString["symbol"] ?? "", context.Request.QueryString["page"] ?? "1");
            }
            else
            {
                context.Response.StatusCode = 404;
                text = "error,Unknown request " + path;
            }

            byte[] body = Encoding.UTF8.GetBytes(text);
            context.Response.ContentType = "text/plain";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private string chainPage(string symbol, string pageText)
        {
            string file = Path.Combine(dataFolder, symbol.ToUpperInvariant() + ".csv");
            if (symbol == "" || symbol.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || !File.Exists(file))
            {
                return "error,Unknown symbol: " + symbol;
            }

            string[] lines = File.ReadAllLines(file).Where(l => l.Trim() != "" && !l.StartsWith("#")).ToArray();
            string stock = lines.FirstOrDefault(l => l.StartsWith("stock,"));
            List<IGrouping<string, string>> expiries = lines.Where(l => l.StartsWith("option,"))
                                                            .GroupBy(l => l.Split(',')[3])
                                                            .OrderBy(g => g.Key)
                                                            .ToList();
            int total = Math.Max(expiries.Count, 1);
            int page;
            if (stock == null || !int.TryParse(pageText, out page) || page < 1 || page > total)
            {
                return "error,No page " + pageText + " for " + symbol;
            }

            StringBuilder reply = new StringBuilder();
            reply.AppendLine("pages," + page + "," + total);
            reply.AppendLine(stock);
            if (expiries.Count > 0)
            {
                foreach (string option in expiries[page - 1])
                {
                    reply.AppendLine(option);
                }
            }
            return reply.ToString();
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8800;
            string folder = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            StubServer server = new StubServer(port, folder);
            server.Start();
            Console.WriteLine("Quote server stand-in on http://localhost:{0}/ serving {1}", port, folder);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
