/*
 * Application-wide static settings. They resolve the data folder, hold the upgrade and analytics
 * addresses, the portfolio folder, the commission file location and the timeouts, plus sizing
 * numbers for the display. They also hold the commissions that MainWindow loads at startup for new
 * quotes to use.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

using ControlsExtensions;
using NetQuotes;
using FinanceMath;
using FinanceMath.OptionsPosition;
using NetFinanceData.Servers;
using GeneralHelpers;


using Calnedex.windows;

namespace Calnedex
{
    /// <summary>
    /// static Global class
    /// </summary>
    public static class StaticGlobals
    {
        #region common
        public static String appPath 
        { 
            get 
            {
                // This is checked on every read: the fixed folder wins when it exists, otherwise
                // the process's current working directory is used.
                if (Directory.Exists(@"C:\TeldeTix\OptionStrategies"))
                    return @"C:\TeldeTix\OptionStrategies";
                else
                    return Directory.GetCurrentDirectory();
            }
        }
        #endregion

        #region web
        public static String GoogleAnalyticsDummyURL = "https://site.example/thank-you";  
        /// <summary>
        /// MainWindow passes this and UpgradeURLAlt to NewVersionUpgrade as the primary and
        /// fallback version descriptors.
        /// </summary>
        public static String UpgradeURL = @"http://updates.example/auto/version.xml";
        public static String UpgradeURLAlt = @"http://files.example/version.xml?dl=1";
        #endregion web

        #region protfolio
        /// <summary>
        /// Evaluated once, when the class is first used, so it keeps whatever appPath resolved to
        /// at that moment.
        /// </summary>
        public static String protfolio_folder = System.IO.Path.Combine(StaticGlobals.appPath, "Protfolios");        
        // relative to the local application data folder
        public static String CommissionConfigFile = @"Calnedex\commissions.bin";
        #endregion protfolio

        #region server
        public static int TIMEOUT = 5000;
        /// <summary>
        /// Milliseconds. updateStrategy waits this long, 30 seconds, for an update to signal
        /// completion.
        /// </summary>
        public static int updateStrategyTIMEOUT = 30 * 1000;
        /// <summary>
        /// Milliseconds, so 10 * 60 * 1000 is ten minutes.
        /// </summary>
        public static int updateVersionTIMEOUT = 10 * 60 * 1000;

        #endregion server

        #region price/size display 
        public static int MinPriceRows = 3;
        public static int OptionRows = 35;        

        public static double PriceDisplayFontSize = 18;
        public static double PriceFactor = 1;
        public static double PriceFactorTilt = 0.5;
        public static double SizeFactor = 1.5;

        public static int BlackBoxColLength = 5;
        public static int BlackBoxRowHiegth = 60;
        public static int BlackBoxRowsCount = 28;
        public static int MIN_WIDTH=370;

        /// <summary>
        /// The Size is given as width 1080 then height 830.
        /// </summary>
        public static Size MainWindowLowerSize = new Size(1080, 830);

        public static double MINWIDTH = 900;        
        public static double MINHEIGHT = 600;
        public static double LocationFactor = 0.99;
        public static double TOP = 0.1;
        public static double MiddleFactor = 0.5;

        #endregion price/size display 

        #region default commissions strategy items
        /// <summary>
        /// default values are being set in case
        /// a new quote is added to strategy
        /// </summary>
        public static Commissions commissions;
        #endregion

    }
}
