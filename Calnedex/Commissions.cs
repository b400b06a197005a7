/*
 * Stores commission rates per asset class and prices a strategy's trading cost from them. A
 * Commission pairs a fixed per-transaction fee with a per-unit fee. Commissions is a serializable
 * list seeded with "Stocks" at index 0 and "Options" at index 1, and getCommission reads the
 * entries by those positions, not by name. load starts from these zero-rate defaults and replaces
 * them from a binary config file under the local application data folder when that file exists;
 * save writes the list back to the same path.
 */
using System;
using System.Text;
using System.Runtime.Serialization;
using GeneralHelpers;
using NetQuotes;

namespace Calnedex
{
    [Serializable]
    public class Commission : ISerializable 
    {
        public string name { get; set; }
        private double transactionCost_;
        
        public double transactionCost
        {
            get { return transactionCost_; }
            // The setter ignores double.MinValue, so assigning it keeps the previous value, which
            // is 0 on a new object; perContractCost follows the same rule.
            set { if(value != double.MinValue) { transactionCost_ = value; } }
        }

        private double perContractCost_;
        public double perContractCost
        {
            get { return perContractCost_; }
            set { if (value != double.MinValue) { perContractCost_ = value; } }
        }

        public Commission()
        {
            
        }

        public Commission(string name, double transactionCost,  double perContractCost)
        {
            this.name = name;
            this.transactionCost = transactionCost;
            this.perContractCost = perContractCost;
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("name", name);
            info.AddValue("transactionCost", transactionCost);
            info.AddValue("perContractCost", perContractCost);
        }

        /// <summary>
        /// Values are restored through the property setters, so a stored double.MinValue is not
        /// applied.
        /// </summary>
        public Commission(SerializationInfo info, StreamingContext context)
        {
            name = info.GetString("name");
            transactionCost = info.GetDouble("transactionCost");
            perContractCost = info.GetDouble("perContractCost");
        }
    }

    [Serializable]
    public class Commissions : SerialableCollection<Commission>
    {
        /// <summary>
        /// getCommission depends on this order: stocks must stay at index 0 and options at index 1.
        /// </summary>
        public Commissions()
        {
            // Default values
            Add(new Commission("Stocks",0,0));
            Add(new Commission("Options",0,0));
        }

        public Commissions(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public void save()
        {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\";
            path += StaticGlobals.CommissionConfigFile;
            // The directory part of the combined path is created when it is missing, before
            // serializing.
            string dir = System.IO.Path.GetDirectoryName(path);
            if (!System.IO.Directory.Exists(dir))
            {
                System.IO.Directory.CreateDirectory(dir);
            }
            
            Serializer.Serialize(SerializeMode.Binary, this, path);
        }

        public static Commissions load()
        {
            string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string configFile = localAppData + "\\" + StaticGlobals.CommissionConfigFile;
            // Defaults are built first, so a missing file yields zero-rate entries; the instance
            // is passed by ref so the helper can replace it.
            Commissions comms = new Commissions();

            if (System.IO.File.Exists(configFile))
            {
                GeneralHelpers.Serializer.Deserialize<Commissions>(ref comms, configFile);
            }
            return comms;
        }

        /// <summary>
        /// Absolute leg sizes are summed, so long and short legs both count. Each class with any
        /// units pays its transaction fee once plus its per-unit fee per unit. For example, stock
        /// legs of 100 and -50 give 150 units; with a fee of 5 and 0.01 per unit, the cost is 5 +
        /// 1.5 = 6.5.
        /// </summary>
        public double getCommission(StrategyItemsCollection strategy)
        {
            double comm = 0;
            double numOptions = 0;
            double numStocks = 0;
            foreach (StrategyItem item in strategy)
            {
                if(item.IsOption)
                {
                    numOptions += Math.Abs(item.amount);
                }
                else
                {
                    numStocks += Math.Abs(item.amount);
                }
            }

            if (numStocks > 0)
            { 
                comm += this[0].transactionCost;
                comm += this[0].perContractCost * numStocks;
            }

            if (numOptions > 0)
            {
                comm += this[1].transactionCost;
                comm += this[1].perContractCost * numOptions;
            }

            return comm;
        }
    }
}
