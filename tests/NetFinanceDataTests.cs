/*
 * Checks the NetFinanceData Server against the quote server in QuoteServerFixture, which xUnit
 * creates once for the class and disposes after its tests. request subscribes to the progress and
 * chain events, starts the request, runs an action while it is pending and waits up to 20 s for
 * the chain. The tests cover a full chain, an unknown symbol, cancelling against a listener that
 * never replies, and login against a listening port and a closed one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using NetFinanceData.Servers;
using NetQuotes;
using Xunit;
using Calnedex.Tests.Helpers;

namespace Calnedex.Tests
{
    public class NetFinanceDataTests : IClassFixture<QuoteServerFixture>
    {
        QuoteServerFixture quotes;

        public NetFinanceDataTests(QuoteServerFixture quotes)
        {
            this.quotes = quotes;
        }

        static OptionChainEventArgs request(Server server, string symbol, List<ProgressArgs> progress, Action whileRunning)
        {
            OptionChainEventArgs reply = null;
            ManualResetEvent done = new ManualResetEvent(false);
            // The lock guards the shared list in case progress events arrive on other threads.
            server.ProgressEvent += (s, e) => { lock (progress) progress.Add(e); };
            server.OptionChainEvent += (s, e) => { reply = e; done.Set(); };
            server.requestOptionChain(symbol);
            // whileRunning runs only after requestOptionChain returns, so the cancel test relies
            // on the request still being pending at that point.
            whileRunning();
            Assert.True(done.WaitOne(20000));
            return reply;
        }

        [Fact]
        public void ChainRequestDeliversStockLotAndOptionsAfterProgressPages()
        {
            DateTime near = DateTime.Today.AddDays(400), far = DateTime.Today.AddDays(800);
            // The expiries are written far before near. Three strikes × two expiries × call and
            // put gives the 12 quotes counted below.
            quotes.writeSymbol("QQQ", 50, new double[] { 45, 50, 55 }, far, near);
            Server server = new Server("India Server", quotes.address, new CultureInfo("en-IN"));
            List<ProgressArgs> progress = new List<ProgressArgs>();

            // The symbol is requested in lower case, and the reply is expected to carry "QQQ".
            OptionChainEventArgs reply = request(server, "qqq", progress, () => { });

            Assert.Equal("", reply.error);
            Assert.Equal(100, reply.lot);
            Assert.Equal("QQQ", reply.underlyingStock.symbol);
            Assert.Equal(50, reply.underlyingStock.last);
            Assert.Equal(100, reply.underlyingStock.optionLots);
            Assert.Equal("India Server", reply.underlyingStock.serverName);
            Assert.Equal(12, reply.chain.Count);
            Assert.True(reply.GreeksNotAvilable);
            Assert.All(reply.chain, q =>
            {
                Assert.Equal("India Server", q.serverName);
                Assert.Equal("en-IN", q.cultureString);
                Assert.Equal("QQQ", q.underlyingSymbol);
                Assert.Equal(100, q.optionLots);
                Assert.Equal((q.expirationDate - DateTime.Today).Days, q.daysToExpire);
            });
            // The near call at strike 45 is quoted at intrinsic 5 + 2, with ask 7.1. The fixture
            // writes a volatility of 30 for calls and leaves the puts' blank, and the blank is
            // expected to come back as NaN.
            OptionQuote call = reply.chain.selectOptionByDate(near).selectOptionsByType(SecurityType.Call)[0];
            Assert.Equal(45, call.strike);
            Assert.Equal(7.1, call.ask, 9);
            Assert.Equal(30, call.impliedVolatility);
            Assert.True(double.IsNaN(reply.chain.selectOptionsByType(SecurityType.Put)[0].impliedVolatility));

            // Three progress events are expected, pages 0, 1 and 2, and the last reports 2 total
            // pages.
            Assert.Equal(new[] { 0, 1, 2 }, progress.ConvertAll(p => p.currentPage));
            Assert.Equal(2, progress[2].totalPages);
        }

        [Fact]
        public void UnknownSymbolGivesAnErrorAndNoChain()
        {
            Server server = new Server("US Server", quotes.address, new CultureInfo("en-US"));

            OptionChainEventArgs reply = request(server, "NOSUCH", new List<ProgressArgs>(), () => { });

            Assert.Contains("NOSUCH", reply.error);
            Assert.Null(reply.chain);
            Assert.Null(reply.underlyingStock);
            Assert.Equal(0, reply.lot);
        }

        [Fact]
        public void CancelAllRequestsMakesTheRunningRequestReportItsError()
        {
            // The listener binds a free loopback port and never replies, so the request stays
            // pending until it is cancelled.
            TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                Server server = new Server("Canada Server", "http://localhost:" + ((IPEndPoint)silent.LocalEndpoint).Port, new CultureInfo("en-CA"));
                List<ProgressArgs> progress = new List<ProgressArgs>();

                OptionChainEventArgs reply = request(server, "XYZ", progress, () =>
                {
                    // AcceptSocket blocks until the server connects, so the cancel happens while
                    // the request waits for its reply.
                    Socket waiting = silent.AcceptSocket();
                    server.cancelAllrequests();
                });

                Assert.Contains(reply.error, new[] { "Thread was being aborted.", "Request aborted" });
                Assert.Null(reply.chain);
            }
            finally
            {
                silent.Stop();
            }
        }

        [Fact]
        public void LoginAnswersWhetherTheServerListens()
        {
            // freePort releases its port before returning, so nothing listens there and login
            // should report no connection, while the fixture address should report one.
            foreach (string address in new[] { quotes.address, "http://localhost:" + QuoteServerFixture.freePort() })
            {
                Server server = new Server("Israel Server", address, new CultureInfo("he-IL"));
                bool? connected = null;
                ManualResetEvent done = new ManualResetEvent(false);
                server.ConnectionEvent += (s, e) => { connected = e.connected; done.Set(); };

                server.login();

                Assert.True(done.WaitOne(20000));
                // connected stays null if no event arrives, and null matches neither true nor
                // false.
                Assert.Equal(address == quotes.address, connected);
            }
        }
    }
}
