/*
 * Computes an edit script between two string lists using the classic longest-common-subsequence
 * dynamic program. buildTable fills an (n+1)×(m+1) grid of prefix LCS lengths. diffFromIndices
 * walks that grid backwards from the bottom-right corner and emits deletions from the first list
 * and insertions from the second. lcsFromIndices walks the same grid to recover the shared
 * strings. Matching items produce no step, so the output lists only what changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FMComparison_Core
{
    /// <summary>
    /// One edit step: for a Deletion, idx and value refer to the first (self) list; for an
    /// Insertion, they refer to the second (other) list.
    /// </summary>
    public class DiffStepString
    {
        public AlignmentDiffChangeType type;
        public int idx;
        public string value;
    }
    class DiffyTables
    {
        /// <summary>
        /// Tells you what steps you need to perform in order to transform the values in the SELF array into the values in the OTHER array.
        /// </summary>
        public List<DiffStepString> diff(List<string> self, List<string> other)
        {
            int n = self.Count;
            int m = other.Count;
            // Example: self [a,b], other [b,c] builds a table whose corner holds 1, the length of
            // the common run "b". The backtrack then yields Deletion idx 0 "a" followed by
            // Insertion idx 1 "c".
            List<List<Int32>> table = buildTable(self, other, n, m);
            List<DiffStepString> diffList = diffFromIndices(table, self, other, n, m);
            return diffList;
        }

        /// <summary>
        /// Recurses from the prefix ends (i, j) down to (0, 0) and appends each step after the
        /// recursive call returns, so the list comes out in forward order. Recursion depth reaches
        /// i + j, one frame per item of both lists.
        /// </summary>
        private static List<DiffStepString> diffFromIndices(List<List<Int32>> table, List<string> x, List<string> y, int i, int j)
        {
            if (i == 0 && j == 0) {
                return new List<DiffStepString>();
            }
            else if (i == 0) {
                DiffStepString change = new DiffStepString() { type = AlignmentDiffChangeType.Insertion, idx = j - 1, value = y[j - 1] };
                var chgs = diffFromIndices(table, x, y, i, j - 1);
                chgs.Add(change);
                return chgs;
            }
            else if (j == 0) {
                DiffStepString change = new DiffStepString() { type = AlignmentDiffChangeType.Deletion, idx = i - 1, value = x[i - 1] };
                var chgs = diffFromIndices(table, x, y, i - 1, j);
                chgs.Add(change);
                return chgs;
            }
            else if (table[i][j] == table[i][j - 1]) {
                DiffStepString change = new DiffStepString() { type = AlignmentDiffChangeType.Insertion, idx = j - 1, value = y[j - 1] };
                var chgs = diffFromIndices(table, x, y, i, j - 1);
                chgs.Add(change);
                return chgs;
            }
            else if (table[i][j] == table[i - 1][j]) {
                DiffStepString change = new DiffStepString() { type = AlignmentDiffChangeType.Deletion, idx = i - 1, value = x[i - 1] };
                var chgs = diffFromIndices(table, x, y, i - 1, j);
                chgs.Add(change);
                return chgs;
            }
            else {
                return diffFromIndices(table, x, y, i - 1, j - 1);
            }
        }

        /// <summary>
        /// Retrieves the strings that appear in both SELF and OTHER, in order.
        /// </summary>
        private static List<string> LCS(List<string> self, List<string> other)
        {
            var self_count = self.Count;
            var other_count = other.Count;
            var table = buildTable(self, other, self_count, other_count);
            var substr = lcsFromIndices(table, self, other, self_count, other_count);
            return substr;
        }

        /// <summary>
        /// Mirrors diffFromIndices on the same table but collects the matched strings. On a tie
        /// between the upper and left cells it steps left (j - 1).
        /// </summary>
        private static List<string> lcsFromIndices(List<List<int>> table, List<string> x, List<string> y, int i, int j)
        {
            if (i == 0 && j == 0) {
                return new List<string>();
            }
            else if (i == 0) {
                return lcsFromIndices(table, x, y, i, j - 1);
            }
            else if (j == 0) {
                return lcsFromIndices(table, x, y, i - 1, j);
            }
            else if (x[i - 1] == y[j - 1]) {
                return lcsFromIndices(table, x, y, i - 1, j - 1).Merge(new List<string>() { x[i - 1] });
            }
            else if (table[i - 1][j] > table[i][j - 1]) {
                return lcsFromIndices(table, x, y, i - 1, j);
            }
            else {
                return lcsFromIndices(table, x, y, i, j - 1);
            }
        }

        /// <summary>
        /// table[i][j] ends up as the LCS length of the first i items of x and the first j items of
        /// y. Row 0 and column 0 stay 0, so the empty prefix matches nothing. Strings are compared
        /// by value. Example: x [a,b], y [b] gives table[1][1] = 0 and table[2][1] = 1.
        /// </summary>
        private static List<List<int>> buildTable(List<string> x, List<string> y, int n, int m)
        {
            var table = new List<List<Int32>>();

            for (var i = 0; i <= n; i++) {
                var tmp = new List<Int32>();
                for (var j = 0; j <= m; j++) {
                    tmp.Add(0);
                }
                table.Add(tmp);
            }

            for (var i = 0; i <= n; i++) {
                for (var j = 0; j <= m; j++) {
                    if (i == 0 || j == 0) {
                        table[i][j] = 0;
                    }
                    else if (x[i - 1] == y[j - 1]) {
                        table[i][j] = table[i - 1][j - 1] + 1;
                    }
                    else {
                        table[i][j] = Math.Max(table[i - 1][j], table[i][j - 1]);
                    }
                }
            }

            return table;
        }

        public struct AlignmentDiffChange
        {
            public AlignmentDiffChangeType type;
            public int pos;
            public int len;
        }
    }
}
