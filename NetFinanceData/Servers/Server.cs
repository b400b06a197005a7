/*
 * Fetches a login check, and option chains page by page, over HTTP, and turns the text into one
 * stock Quote and a list of OptionQuote objects. login and requestOptionChain only queue work on
 * this server's ThreadPoolEx. The worker calls get for each page, parses each line by its first
 * field and raises the events on its own thread. OptionChainEvent is raised from finally, so a
 * chain request reports failure and abort through the same event as success.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading;
using GeneralHelpers;
using NetQuotes;

namespace NetFinanceData.Servers
{
    /// <summary>
    /// Client of one market-data server, which answers over HTTP at its address:
    /// "login" gives OK, and "chain?symbol=S&amp;page=N" gives page N of a symbol's chain as
    /// comma-separated lines in the invariant culture:
    ///   pages,N,total
    ///   stock,symbol,bid,ask,last,open,close,change,low,high,volume,lot
    ///   option,Call|Put,strike,yyyy-MM-dd,bid,ask,last,openInterest,volatility,delta,gamma,vega,theta
    /// (volatility and greeks in percent, as the program keeps them; empty where not known), or
    ///   error,message
    /// Requests run on worker threads and report through the events.
    /// </summary>
    public class Server
    {
        public event EventHandler<ConnectionEventArgs> ConnectionEvent;
        public event EventHandler<ProgressArgs> ProgressEvent;
        public event EventHandler<OptionChainEventArgs> OptionChainEvent;

        public string name { get; private set; }
        public CultureInfo serverCulture { get; private set; }
        private string address;

        /// <summary>
        /// How long one call to the server may take, in milliseconds.
        /// </summary>
        private const int timeout = 30000;

        /// <summary>
        /// Login and chain requests share this pool, so cancelAllrequests also aborts a login check
        /// in progress.
        /// </summary>
        private ThreadPoolEx requests = new ThreadPoolEx();

        public Server(string name, string address, CultureInfo serverCulture)
        {
            this.name = name;
            // With the slash ensured, get can append a query as it is, whether or not the caller's
            // address ended in one.
            this.address = address.EndsWith("/") ? address : address + "/";
            this.serverCulture = serverCulture;
        }

        /// <summary>
        /// Checks the server on a worker thread and raises ConnectionEvent with the answer.
        /// </summary>
        public void login()
        {
            requests.QueueUserWorkItem(state =>
            {
                bool connected;
                try
                {
                    // Any failure, a timeout included, counts as not connected; the body must be
                    // exactly OK once surrounding whitespace is trimmed.
                    connected = get("login").Trim() == "OK";
                }
                catch (Exception)
                {
                    connected = false;
                }
                if (ConnectionEvent != null)
                {
                    ConnectionEvent(this, new ConnectionEventArgs(connected));
                }
            }, null);
        }

        /// <summary>
        /// Loads the symbol's chain page by page on a worker thread, raising ProgressEvent as pages
        /// arrive, then OptionChainEvent once.
        /// </summary>
        public void requestOptionChain(string symbol)
        {
            requests.QueueUserWorkItem(state => loadOptionChain((string)state), symbol);
        }

        /// <summary>
        /// Aborts every running request; each still reports, with its error.
        /// </summary>
        public void cancelAllrequests()
        {
            requests.abortAll();
        }

        private void loadOptionChain(string symbol)
        {
            OptionChainEventArgs reply = new OptionChainEventArgs();
            try
            {
                // Page 0 of 0 tells listeners that loading has begun before any total is known.
                onProgress(0, 0);
                Quote stock = null;
                int lot = 0;
                List<OptionQuote> chain = new List<OptionQuote>();
                // Starting at 1 makes the loop fetch the first page; its pages line then sets the
                // real bound, so after "pages,1,3" pages 2 and 3 are fetched.
                int totalPages = 1;
                for (int page = 1; page <= totalPages; page++)
                {
                    string text = get("chain?symbol=" + Uri.EscapeDataString(symbol) + "&page=" + page);
                    // Splitting on both characters with empty entries dropped handles LF and CRLF
                    // endings and skips blank lines.
                    foreach (string line in text.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        string[] f = line.Split(',');
                        switch (f[0])
                        {
                            case "error":
                                // Substring(6) drops the "error," prefix; the exception reaches
                                // the last catch, so the server's message becomes reply.error.
                                throw new InvalidDataException(line.Substring(6));
                            case "pages":
                                totalPages = int.Parse(f[2], CultureInfo.InvariantCulture);
                                break;
                            case "stock":
                                // A later stock line replaces an earlier one, for stock and lot
                                // alike.
                                stock = parseStock(f);
                                lot = (int)number(f[11]);
                                stock.optionLots = lot;
                                break;
                            case "option":
                                chain.Add(parseOption(f, symbol));
                                break;
                        }
                    }
                    // With three pages, listeners see 0/0, then 1/3, 2/3 and 3/3.
                    onProgress(page, totalPages);
                }
                // Options without a stock line fail the whole request.
                if (stock == null)
                {
                    throw new InvalidDataException("The server sent no quote for " + symbol);
                }

                // Lot and underlying symbol are copied only after every page, from the last stock
                // line read; GreeksNotAvilable turns true if any option arrived with an empty
                // volatility or delta field.
                foreach (OptionQuote option in chain)
                {
                    option.optionLots = lot;
                    option.underlyingSymbol = stock.symbol;
                    reply.GreeksNotAvilable |= double.IsNaN(option.impliedVolatility) || double.IsNaN(option.delta);
                }
                new MergedQuotes(stock, chain, lot).serverName = name;
                reply.chain = chain;
                reply.underlyingStock = stock;
                reply.lot = lot;
            }
            catch (Exception) when ((Thread.CurrentThread.ThreadState & ThreadState.AbortRequested) != 0)
            {
                // cancelAllrequests aborted this thread, in whatever call it was waiting.
                reply.error = "Thread was being aborted.";
            }
            catch (WebException ex)
            {
                // A timeout here comes from the 30-second limits set in get; other statuses, an
                // HTTP error answer among them, fall to the last branch with the exception's
                // message.
                reply.error = (ex.Status == WebExceptionStatus.Timeout) ? name + " did not answer in time" :
                              (ex.Status == WebExceptionStatus.RequestCanceled) ? "Request aborted" :
                              "Could not reach " + name + ": " + ex.Message;
            }
            catch (Exception ex)
            {
                reply.error = ex.Message;
            }
            finally
            {
                // On failure or abort, chain and underlyingStock stay null and lot stays 0,
                // because they are assigned only at the end of the try.
                if (OptionChainEvent != null)
                {
                    OptionChainEvent(this, reply);
                }
            }
        }

        private void onProgress(int currentPage, int totalPages)
        {
            if (ProgressEvent != null)
            {
                ProgressEvent(this, new ProgressArgs(currentPage, totalPages));
            }
        }

        private string get(string query)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(address + query);
            request.Timeout = timeout;
            request.ReadWriteTimeout = timeout;
            // An HTTP error status makes GetResponse throw a WebException, which both callers
            // catch.
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }

        private Quote parseStock(string[] f)
        {
            // Field 1 serves as both symbol and readable symbol; field 11, the lot, is read by the
            // caller.
            return new Quote()
            {
                type = SecurityType.Stock,
                symbol = f[1],
                readableSymbol = f[1],
                bid = number(f[2]), ask = number(f[3]), last = number(f[4]),
                open = number(f[5]), close = number(f[6]), change = number(f[7]),
                low = number(f[8]), high = number(f[9]), volume = number(f[10]),
                cultureString = serverCulture.Name
            };
        }

        private OptionQuote parseOption(string[] f, string symbol)
        {
            // Field 1 must name a SecurityType member exactly, such as "Call" or "Put"; other text
            // throws and fails the request.
            OptionQuote option = new OptionQuote()
            {
                type = (SecurityType)Enum.Parse(typeof(SecurityType), f[1]),
                strike = number(f[2]),
                expirationDate = DateTime.ParseExact(f[3], "yyyy-MM-dd", CultureInfo.InvariantCulture),
                bid = number(f[4]), ask = number(f[5]), last = number(f[6]),
                openInterest = (int)number(f[7]),
                impliedVolatility = number(f[8]),
                delta = number(f[9]), gamma = number(f[10]), vega = number(f[11]), theta = number(f[12]),
                cultureString = serverCulture.Name
            };
            option.daysToExpire = (option.expirationDate - DateTime.Today).Days;
            string kind = (option.type == SecurityType.Call) ? "C" : "P";
            // The symbol is the upper-cased symbol, then the expiry as six digits yyMMdd, then C
            // or P, then the strike text exactly as sent, so "100" and "100.0" give different
            // symbols.
            option.symbol = symbol.ToUpperInvariant() + option.expirationDate.ToString("yyMMdd", CultureInfo.InvariantCulture) + kind + f[2];
            option.readableSymbol = symbol.ToUpperInvariant() + " " + option.expirationDate.ToString("MMM dd yyyy", CultureInfo.InvariantCulture) + " " + f[2] + " " + option.type;
            return option;
        }

        /// <summary>
        /// An empty field is a figure the server does not know: NaN.
        /// </summary>
        private static double number(string field)
        {
            // A blank or whitespace field gives NaN; anything else must parse in the invariant
            // culture, or a FormatException ends the request with its message.
            return field.Trim() == "" ? double.NaN : double.Parse(field, CultureInfo.InvariantCulture);
        }
    }
}
