/*
 * Adds string-stack helpers: path-style joining from bottom to top, and peek and pop that return
 * null on an empty stack instead of throwing.
 */
using System.Collections.Generic;
using System.Linq;

namespace FMComparison_Core
{
    public static class MyStackExtensions
    {
        public static string Stringify(this Stack<string> stk)
        {
            // Enumeration runs top first, so after reversing, pushes a, b, c give "a/b/c".
            List<string> reordered = new List<string>(stk);
            reordered.Reverse();
            return string.Join("/", reordered);
        }

        public static string PeekSafe(this Stack<string> stk)
        {
            if (stk.Count() == 0) return null;
            return stk.Peek();
        }

        public static string PopSafe(this Stack<string> stk)
        {
            if (stk.Count() == 0) return null;
            return stk.Pop();
        }
    }
}
