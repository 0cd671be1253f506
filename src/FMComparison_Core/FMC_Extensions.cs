/*
 * Extension helpers for strings, booleans, lists, enumerables, XML nodes and dates, spread over
 * partial declarations of one static class. The XML helpers return an empty list, an empty string
 * or null when given a null node or a null result set. attributeStringForName builds on
 * stringForPath, which reads the inner text of the first match. toVersion relies on
 * componentsSeparatedByString keeping empty parts. Date parsing and title-casing use a fixed en-US
 * culture with user overrides off, so their results do not follow the machine's culture settings.
 * ParallelForEachAsync splits the source into partitions that each await their items one at a
 * time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Text.RegularExpressions;
using System.Globalization;
using System.IO;
using System.Collections.Concurrent;

namespace FMComparison_Core
{
    public static partial class FMC_Extensions
        {
        public static bool ToBooleanReverse( this bool tf )
            {
            return !tf ;
            }
        }


    public static partial class FMC_Extensions
    {
        public static Version toVersion( this string text )
            {
                string[] versionComponents = text.componentsSeparatedByString( "." );

                if (versionComponents.Count( ) != 3)
                    {
                    return null;
                    }

                return new Version( Convert.ToInt32( versionComponents[0] ), Convert.ToInt32( versionComponents[1] ), Convert.ToInt32( versionComponents[2] ) );
            }
    }

        // Only treat "True" as true
    public static partial class FMC_Extensions
    {
        /// <summary>
        /// Matching is exact and case-sensitive, so "true", " True" and null all give false.
        /// </summary>
        public static Boolean TrueFalseStringToBoolean( this string str )
            {
            if ( str == "True"  ) 
                {
                return true;
                }
            else 
                {
                return false;
                } 
            }

            /// <summary>
            /// Returns the text before the first ordinal match of stopAt. A match at index 0, no
            /// match, or null or whitespace text all give an empty string: "a{b" with "{" gives
            /// "a", but "{b" gives "".
            /// </summary>
            public static string GetUntilOrEmpty(this string text, string stopAt)
                {
                if (!String.IsNullOrWhiteSpace(text))
                    {
                    int charLocation = text.IndexOf(stopAt, StringComparison.Ordinal);

                    if (charLocation > 0)
                        {
                        return text.Substring(0, charLocation);
                        }
                    }

                return String.Empty;
                }
    }
    
    public static partial class FMC_Extensions
    {
        /// <summary>
        /// The first pass splits an uppercase run from a following capitalised word ("XMLParser"
        /// becomes "XML Parser"). The second splits a lowercase letter from the next non-lowercase
        /// character ("camelCase" becomes "camel Case"). \P{Ll} matches any character that is not
        /// lowercase, so digits and punctuation also trigger the split: "abc1" becomes "abc 1".
        /// </summary>
        public static string SplitCamelCase(this string str)
            {
            return Regex.Replace(
                Regex.Replace(
                    str,
                    @"(\P{Ll})(\P{Ll}\p{Ll})",
                    "$1 $2"
                ),
                @"(\p{Ll})(\P{Ll})",
                "$1 $2"
            );
        }
    }
    
    public static partial class FMC_Extensions
    {
        /// <summary>
        /// TextInfo.ToTitleCase leaves words that are entirely uppercase unchanged, treating them
        /// as acronyms.
        /// </summary>
        public static string ToTitleCase(this string str)
            {
            CultureInfo culture = new CultureInfo("en-US", false);
            return culture.TextInfo.ToTitleCase(str);
            }
    }

        // Date operations:

    public static partial class FMC_Extensions
    {
    /// <summary>
    /// Appends a time of one second past midnight and parses with en-US rules, so "3/4/2020"
    /// becomes March 4 at 00:00:01. A string that will not parse throws FormatException.
    /// </summary>
    public static DateTime dateStringToNSDate( this string self)
        {
        CultureInfo provider = new CultureInfo("en-US", false);
        return Convert.ToDateTime( self + " 0:00:01.0", provider );
        }
    }

    public static partial class FMC_Extensions
    {
        /// <summary>
        /// StringSplitOptions.None keeps empty entries, so splitting "a..b" on "." gives three
        /// parts with an empty middle one.
        /// </summary>
        public static string[] componentsSeparatedByString(this string text, string separator)	
            {
            string[] sep = new string[] {separator};

            return text.Split(sep, StringSplitOptions.None);
            }

        /// <summary>
        /// Removes every CR and LF anywhere in the text, not only at the end, so lines are joined
        /// with no space between them.
        /// </summary>
        public static string returnlessString(this string text)
            {
            return text.Replace("\r", "").Replace("\n", "");
            }
    }

        public static partial class FMC_Extensions
        {
            /// <summary>
            /// Run a Task on each item in source with parallelism controlled by maxDoP
            /// </summary>
            /// <typeparam name="T">member type of source</typeparam>
            /// <param name="source">IEnumerable object to call ForEach on</param>
            /// <param name="funcBody"> the Task to run on the source object members</param>
            /// <param name="maxDoP">how many Tasks to run concurrently</param>
            /// <returns> a Task which when awaited will be the ForEach on all members in source</returns>
            public static Task ParallelForEachAsync<T>(
            this IEnumerable<T> source,
            Func<T,Task> funcBody,
            int maxDoP = 4)
        {

            // Drains one partition and awaits each body call before moving on. Items within one
            // partition therefore run one after another, while the partitions run side by side, so
            // at most maxDoP bodies are in flight.
            async Task AwaitPartition(IEnumerator<T> partition)
            {
                using (partition)
                {
                    while (partition.MoveNext())
                    {
                        await funcBody(partition.Current);
                    }
                }
            }

            // GetPartitions throws ArgumentOutOfRangeException when maxDoP is below 1.
            // Task.WhenAll completes only after every partition finishes, and it is faulted if any
            // body threw; a throwing body ends only its own partition's loop.
            return Task.WhenAll(
                Partitioner
                    .Create(source)
                    .GetPartitions(maxDoP)
                    .AsParallel()
                    .Select(p => AwaitPartition(p)));
        }
    }

       /// <summary>
       /// Join a string list into a single string by concatenating elements with a set separator
       /// </summary>
       /// <param name="list">List<string> to operate on</param>
       /// <param name="separator">string to separate each element</param>
       /// <returns>string result of the operation</returns>
        public static partial class FMC_Extensions
        {
            /// <summary>
            /// String.Join writes null elements as empty strings.
            /// </summary>
            public static string joinWithSeparator(this List<string> list, string separator)
            {
                return String.Join(separator, list);
            }
        }

        public static partial class FMC_Extensions
        {
            /// <summary>
            /// Appends list2's elements to list1 itself and returns that same instance, so the
            /// caller's first list is modified rather than copied.
            /// </summary>
            public static List<T> Merge<T>( this List<T> list1 , List<T> list2 )
            {
                List<T> result = list1;
                foreach(T element in list2)
                {
                result.Add( element );
                }

                return result;
            }
        }

        public static partial class FMC_Extensions
        {
            /// <summary>
            /// Calls an action for each element together with its index
            /// </summary>
            /// <typeparam name="T">the collection's generic type</typeparam>
            /// <param name="ie">an IEnumerable<T> type</param>
            /// <param name="action">the action to perform for each element and its index</param>
            public static void Each<T>( this IEnumerable<T> ie, Action<T,int> action )
            {
                // Indices start at 0 and follow enumeration order.
                var i = 0;
                foreach( var e in ie ) action(e, i++);
            }
        }

    public static partial class FMC_Extensions
    {
        public static string attributeStringForName(this XmlNode node, string attributeName)
        {
            return node.stringForPath ("./@" + attributeName);
        }

        /// <summary>
        /// Copies the matches into a new list. A null node or a null result gives an empty list, so
        /// callers can iterate without a null check.
        /// </summary>
        public static List<XmlNode> nodeArrayForPath( this XmlNode node, string xPath)
        {
            if (node == null) 
                {
                return new List<XmlNode>();
                }			

            XmlNodeList theResults = node.SelectNodes( xPath ); 

            if (theResults == null) 
                {
                return new List<XmlNode>();
                }			

            var theArray = new List<XmlNode> ( theResults.Cast<XmlNode>() ); 	

            return theArray;
        }

        /// <summary>
        /// The list constructor enumerates Cast&lt;XmlElement&gt; at once, so a path that matches
        /// any non-element node, such as an attribute or a text node, throws InvalidCastException
        /// here.
        /// </summary>
        public static List<XmlElement> elementArrayForPath ( this XmlNode node, string xPath)
        {
            if (node == null) 
            {
                return new List<XmlElement>();
            }			

            XmlNodeList theResults = node.SelectNodes(xPath); 

            if (theResults == null) 
            {
                return new List<XmlElement>();
            }			

            List<XmlElement> theArray = new List<XmlElement> ( theResults.Cast<XmlElement>() );

            return theArray;
        }

        /// <summary>
        /// Returns null both for a null node and when SelectSingleNode finds no match.
        /// </summary>
        public static XmlNode nodeFirstForPath( this XmlNode node, string xPath)
        {
            if (node == null) 
            {
                return null;
            }			

            XmlNode theResult = node.SelectSingleNode(xPath);

            return theResult;
        }

        /// <summary>
        /// Returns the InnerText of the first match in document order. It returns "" for a null
        /// node, a null result or no match, so callers cannot tell a missing value from an empty
        /// one.
        /// </summary>
        public static string stringForPath (this XmlNode node, string xPath)
        {
            if (node == null) 
            {
                return "";
            }			

            XmlNodeList theResults = node.SelectNodes(xPath);

            if (theResults == null) 
            {
                return "";						
            }			

            var theArray = new List<XmlNode>(theResults.Cast<XmlNode>());

            if (theArray.Count > 0) 
            {
                return getInnerText (theArray[0]);
            }

            return "";
        }

        static private string getInnerText(this XmlNode node)
        {
            if (node != null) {
                return node.InnerText;
            }

            return string.Empty;
        }

        /// <summary>
        /// Expects a node with an attribute collection, such as an element. For other node types
        /// Attributes is null, and Cast throws ArgumentNullException.
        /// </summary>
        public static List<XmlNode>  attributes( this XmlNode node) 
        {
            return new List<XmlNode> ( node.Attributes.Cast<XmlNode>() ); 
        }

        /// <summary>
        /// DateTime.Compare looks only at Ticks and ignores Kind, so a UTC value and a local value
        /// with the same clock reading compare as equal here and in the comparisons below.
        /// </summary>
        public static Boolean isGreaterThanOrEqualToDate(this DateTime self, DateTime dateToCompare)
        {
            Boolean result = false; 
            if (DateTime.Compare(self, dateToCompare) >= 0)
                {  result = true; }
            return result; 
        }

            
        public static Boolean isLessThanOrEqualToDate(this DateTime self, DateTime dateToCompare)
        {
            Boolean result = false; 
            if (DateTime.Compare(self, dateToCompare) <= 0)
            {  result = true; }
            return result; 
        }

        public static Boolean isGreaterThanDate(this DateTime self, DateTime dateToCompare)
            {
            Boolean result = false; 
            if (DateTime.Compare(self, dateToCompare) > 0)
                {  result = true; }
            return result; 
            }

        public static Boolean isLessThanDate(this DateTime self, DateTime dateToCompare)
            {
            Boolean result = false; 
            if (DateTime.Compare(self, dateToCompare) < 0)
                {  result = true; }
            return result; 
            }

        /// <summary>
        /// Equality is tick-exact, so two values that differ by a fraction of a second are not
        /// equal.
        /// </summary>
        public static Boolean equalToDate(this DateTime self, DateTime dateToCompare)
            {
            Boolean result = false; 
            if (DateTime.Compare(self, dateToCompare) == 0)
                {  result = true; }
            return result; 
            }

        /// <summary>
        /// A negative count moves backwards. AddDays throws ArgumentOutOfRangeException if the
        /// result falls outside DateTime's range.
        /// </summary>
        public static DateTime addDays(this DateTime self, int daysToAdd)
                {
                    return self.AddDays(Convert.ToDouble(daysToAdd));
                }

        public static DateTime addHours(this DateTime self, int hoursToAdd)
        {
            return self.AddHours(Convert.ToDouble(hoursToAdd));
        }
    }
}
