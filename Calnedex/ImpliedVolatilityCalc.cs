/*
 * Pairs a strike with its implied volatility and supplies a comparer, so Array.BinarySearch can
 * find such pairs by a plain double strike.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Calnedex
{
    class StrikeVolatility
    {
        public double strike, volatility;

        public StrikeVolatility(double strike, double volatility)
        {
            this.strike = strike;
            this.volatility = volatility;
        }
    }

    public class StrikeComparer : IComparer
    {
        public int Compare(object x, Object y)
        {
            // The comparer casts x to StrikeVolatility and y to double, so the array element must
            // come first and the searched strike second.
            return ((StrikeVolatility)x).strike.CompareTo((double)y);
        }
    }
}
