using System;
using System.Collections.Generic;

using NetQuotes;
using NetFinanceData.Servers;

namespace Calnedex
{
    public class UpdatedEventArgs : EventArgs
    {
        /// <summary>
        /// The strategies that were updated.
        /// </summary>
        public List<StrategyItemsCollection> items;

        /// <summary>
        /// The server's reply; its error is "" on success.
        /// </summary>
        public OptionChainEventArgs optionChainEventArgs;

        public UpdatedEventArgs(List<StrategyItemsCollection> items, OptionChainEventArgs optionChainEventArgs)
        {
            this.items = items;
            this.optionChainEventArgs = optionChainEventArgs;
        }
    }

    /// <summary>
    /// Refreshes the quotes of strategies that share one symbol from a server. Each strategy's
    /// badItems then lists the legs that could not be updated (empty: all were); on an error reply
    /// it stays null.
    /// </summary>
    public class UpdateClass : IDisposable
    {
        public event EventHandler<UpdatedEventArgs> UpdatedEvent;
        public event EventHandler<ProgressArgs> ProgressEvent;

        public List<StrategyItemsCollection> items;

        private Server server;

        public UpdateClass(Server server, StrategyItemsCollection strategy)
            : this(server, new List<StrategyItemsCollection>() { strategy })
        {
        }

        public UpdateClass(Server server, List<StrategyItemsCollection> strategies)
        {
            this.server = server;
            this.items = strategies;
            server.ProgressEvent += server_ProgressEvent;
            server.OptionChainEvent += server_OptionChainEvent;
        }

        /// <summary>
        /// Asks the server for the chain of the strategies' symbol.
        /// </summary>
        public void execute()
        {
            server.requestOptionChain(items[0].symbol);
        }

        private void server_ProgressEvent(object sender, ProgressArgs e)
        {
            if (ProgressEvent != null)
            {
                ProgressEvent(this, e);
            }
        }

        private void server_OptionChainEvent(object sender, OptionChainEventArgs e)
        {
            // A reply for another symbol is not this update's.
            if (e.underlyingStock != null && !string.Equals(e.underlyingStock.symbol, items[0].symbol, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            bool replied = e.error == "" && e.underlyingStock != null && e.chain != null;
            if (replied && e.GreeksNotAvilable)
            {
                StrategyMathCalculation volatilityMath = new StrategyMathCalculation();
                volatilityMath.calcSurface(e.chain, e.underlyingStock.last);
                volatilityMath.calcGreeks(e.chain, e.underlyingStock.last);
            }

            foreach (StrategyItemsCollection strategy in items)
            {
                strategy.badItems = replied ? strategy.updateItems(new MergedQuotes(e.underlyingStock, e.chain, e.lot)) : null;
            }

            if (UpdatedEvent != null)
            {
                UpdatedEvent(this, new UpdatedEventArgs(items, e));
            }
        }

        /// <summary>
        /// Stops listening to the server.
        /// </summary>
        public void Dispose()
        {
            server.ProgressEvent -= server_ProgressEvent;
            server.OptionChainEvent -= server_OptionChainEvent;
        }
    }
}
