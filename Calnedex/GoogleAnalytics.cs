using System;
using System.Windows.Media.Animation;
using System.Windows;
using System.Windows.Controls;
using mshtml; 
using System.Windows.Navigation;
using System.Security;
using System.Security.Permissions;

namespace Calnedex
{
    public static class GoogleAnalytics
    {
        /// <summary>
        /// This is a way to track the usage of Calnedex.
        /// When this object is set a browser make sure the the browser url name points to a local html that has the heardings of the googleanalytics in it
        /// And a the function trackEvent()
        /// And also contains a observableData item that holds the value of the last event selcted
        /// </summary>
        public static WebBrowser browser
        {
            get;
            set;
        }

        public static void navigateToURL(string url)
        {
            // Each call adds another handler, so repeated calls log once per earlier call on every
            // navigation.
            browser.Navigated += new NavigatedEventHandler(
             delegate(object s, NavigationEventArgs e)
             {
                 HTMLDocument doc = browser.Document as HTMLDocument;
                 Console.WriteLine(doc.body);
                 Console.WriteLine(doc.documentElement.outerHTML);
                 return;
             });
            browser.Navigate(url);
        }
        
        /// <summary>
        /// Send a track to Google Analytics about new tickers added.(If someone wants to replace a the ticker we use the track new as we don't care how many tickers a person has)
        /// </summary>
        /// <param name="symbol">The added symbol</param>
        public static void trackNewTicker(string symbol, string ServerName)
        {
            sendTracking("NewTicker",ServerName,symbol);
        }

        /// <summary>
        /// Sends a track to Google Analytics about refreshing a ticker
        /// </summary>
        /// <param name="symbol">The symbol that was updated</param>
        public static void trackUpdateTicker(string symbol, string ServerName)
        {
            sendTracking("UpdateTicker",ServerName,symbol);
        }

        /// <summary>
        /// The public helpers pass the server name as the action and the symbol as the label. All
        /// errors are swallowed so tracking never disrupts the caller.
        /// </summary>
        static void sendTracking(string category, string action, string resourceLabel)
        {
            try
            {

                if (browser != null)
                {
                    HTMLDocument doc = browser.Document as HTMLDocument;

                    // The script is only called once the page contains this element, which avoids
                    // invoking trackEvent before the page is ready.
                    IHTMLElement elem = doc.getElementById("JavaTrackEvent");

                    if (elem != null)
                    {
                        // Queued on the browser's own dispatcher, since the control must be used
                        // from its UI thread.
                        browser.Dispatcher.BeginInvoke((Action)delegate()
                        {
                            browser.InvokeScript("trackEvent", category, action, resourceLabel);
                        }
                        );
                    }
                }
            }
            catch
            {}
        }
    }
}
