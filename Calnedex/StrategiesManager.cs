using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Windows;

using GeneralHelpers;
using GeneralHelpers.windows;
using NetFinanceData.Servers;

namespace Calnedex
{
    /// <summary>
    /// The market-data servers, and the portfolio: a file for each saved strategy, named after it,
    /// in StaticGlobals.protfolio_folder.
    /// </summary>
    public class StrategiesManager
    {
        private const string strategyFileExtension = ".strategy";

        /// <summary>
        /// The culture of each server's market, by the server's name.
        /// </summary>
        private static Dictionary<string, string> serverCultures = new Dictionary<string, string>()
        {
            { "Ameritrade", "en-US" },
            { "US Server", "en-US" },
            { "India Server", "en-IN" },
            { "Canada Server", "en-CA" },
            { "Israel Server", "he-IL" }
        };

        private Dictionary<string, Server> servers = new Dictionary<string, Server>();

        #region servers
        /// <summary>
        /// The server of that name, with its address from the program's settings; the same object
        /// each time it is asked again.
        /// </summary>
        public Server getServerByName(string name)
        {
            Server server;
            if (!servers.TryGetValue(name, out server))
            {
                server = new Server(name, ConfigurationManager.AppSettings[name], new CultureInfo(serverCultures[name]));
                servers.Add(name, server);
            }
            return server;
        }
        #endregion servers

        #region strategy files
        private static string strategyFile(string name)
        {
            return Path.Combine(StaticGlobals.protfolio_folder, name + strategyFileExtension);
        }

        public static void saveStrategyFile(StrategyItemsCollection strategy)
        {
            Directory.CreateDirectory(StaticGlobals.protfolio_folder);
            Serializer.Serialize(SerializeMode.Binary, strategy, strategyFile(strategy.name));
            strategy.savedName = strategy.name;
        }

        public static void removeStrategyFile(string name)
        {
            File.Delete(strategyFile(name));
        }

        /// <summary>
        /// Every saved strategy; a file that can't be read is passed over.
        /// </summary>
        public static ObservableCollection<StrategyItemsCollection> getStrategyRecords()
        {
            ObservableCollection<StrategyItemsCollection> records = new ObservableCollection<StrategyItemsCollection>();
            if (!Directory.Exists(StaticGlobals.protfolio_folder))
            {
                return records;
            }

            foreach (string file in Directory.GetFiles(StaticGlobals.protfolio_folder, "*" + strategyFileExtension))
            {
                StrategyItemsCollection strategy = null;
                Serializer.Deserialize(ref strategy, file);
                if (strategy != null)
                {
                    strategy.savedName = strategy.name;
                    records.Add(strategy);
                }
            }
            return records;
        }

        /// <summary>
        /// Saves the strategy into the portfolio: one with no name is named after its symbol, and a
        /// name already saved is overwritten once the user accepts.
        /// </summary>
        public static void save(StrategyItemsCollection strategy, FrameworkElement owner)
        {
            if (strategy == null || strategy.Count == 0)
            {
                MessageBoxWindow.ShowError(owner, "strategy empty!");
                return;
            }

            if (string.IsNullOrEmpty(strategy.name))
            {
                string name = strategy.symbol;
                for (int i = 2; File.Exists(strategyFile(name)); i++)
                {
                    name = strategy.symbol + " " + i;
                }
                strategy.name = name;
            }
            else if (File.Exists(strategyFile(strategy.name)))
            {
                if (MessageBoxWindow.ShowWarning(owner, "Overwrite Strategy",
                        "A strategy named " + strategy.name + " is already saved. Overwrite it?") != MessageBoxWindow.MessageBoxWindowResult.OK)
                {
                    return;
                }
            }

            saveStrategyFile(strategy);
            MessageBoxWindow.ShowOK(owner, "Strategy " + strategy.name + " saved");
        }
        #endregion strategy files
    }
}
