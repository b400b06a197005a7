/*
 * Keeps two dictionaries, first to second and second back to first, and changes them together in
 * Add and RemoveByFirst, so a pair can be found from either side.
 */
using System.Collections.Generic;

namespace GeneralHelpers
{
    /// <summary>
    /// Pairs each first with one second, looked up both ways.
    /// </summary>
    public class BiDictionaryOneToOne<TFirst, TSecond>
    {
        private Dictionary<TFirst, TSecond> firstToSecond = new Dictionary<TFirst, TSecond>();
        private Dictionary<TSecond, TFirst> secondToFirst = new Dictionary<TSecond, TFirst>();

        public void Add(TFirst first, TSecond second)
        {
            // A first that is already present makes this throw before either dictionary has
            // changed.
            firstToSecond.Add(first, second);
            secondToFirst.Add(second, first);
        }

        public bool TryGetByFirst(TFirst first, out TSecond second)
        {
            return firstToSecond.TryGetValue(first, out second);
        }

        public bool TryGetBySecond(TSecond second, out TFirst first)
        {
            return secondToFirst.TryGetValue(second, out first);
        }

        /// <summary>
        /// Drops the pair both ways.
        /// </summary>
        public bool RemoveByFirst(TFirst first)
        {
            TSecond second;
            // The second must be read first to find the reverse entry; an unknown first changes
            // nothing and returns false.
            if (!firstToSecond.TryGetValue(first, out second))
            {
                return false;
            }
            firstToSecond.Remove(first);
            secondToFirst.Remove(second);
            return true;
        }
    }
}
