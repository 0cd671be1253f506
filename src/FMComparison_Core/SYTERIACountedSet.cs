/*
 * Counts occurrences of strings in a dictionary that maps each distinct string to how many times
 * it was added.
 */
namespace FMComparison_Core
{
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using System;

    public class SYTERIACountedSet
    {
        public Dictionary<string, int> contents { get; set; }

        public SYTERIACountedSet() { contents = new Dictionary<string, int>(); }

        /// <summary>
        /// Example: ["a","b","a"] gives a→2 and b→1. A null list or a null entry throws, because
        /// Dictionary rejects null keys.
        /// </summary>
        public SYTERIACountedSet(List<string> list)
        {
            contents = new Dictionary<string, int>();
            foreach (string i in list)
            {
                if (contents.ContainsKey(i))
                {
                    contents[i] += 1;
                }
                else
                {
                    contents[i] = 1;
                }
            }
        }

        public void Append (string item)
        {
            if (contents.ContainsKey(item))
            {
                contents[item] += 1;
            }
            else
            {
                contents[item] = 1;
            }
        }

        /// <summary>
        /// An absent key returns 0 instead of throwing.
        /// </summary>
        public int CountForKey (string key)
        {
            if (contents.ContainsKey(key))
            {
                return contents[key];
            }
            else { return 0; }
        }

        /// <summary>
        /// Returns the number of distinct strings, not the total of all counts, so the example
        /// above gives 2.
        /// </summary>
        public int Count() { return contents.Count(); }

        public List<string> AllKeys () { return contents.Keys.ToList(); }

    }

}
