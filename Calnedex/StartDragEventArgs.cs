/*
 * Event data for starting a drag. It carries either the item's security type, amount and
 * expiration date, or an error message, and each constructor fills only one of these.
 */
using System;
using System.Collections.Generic;
using NetQuotes;

namespace Calnedex
{
    public class StartDragEventArgs : EventArgs
    {
        public SecurityType type;
        public int amount;
        public KeyValuePair<DateTime, int> expirationDate;
        public string error;
        
        public StartDragEventArgs(SecurityType type, int amount, KeyValuePair<DateTime, int> expirationDate)
        {
            this.type = type;
            this.amount = amount;
            this.expirationDate = expirationDate;
        }

        /// <summary>
        /// The type, amount and expiration fields keep their default values here.
        /// </summary>
        public StartDragEventArgs(string error)
        {
            this.error = error;
        }
    }
}
