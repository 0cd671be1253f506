/*
 * Turns a two-level counter into a whole-number percentage: a count of outer steps plus progress
 * inside the current outer step.
 */
using System;

namespace FMComparison_Core
{
    public class FMC_ProgressTracker
    {
        public int progressOuterMax = 0;
        public int progressOuterCurrent = 0;
        public int progressInnerMax = 0;
        public int progressInnerCurrent = 0;

        public FMC_ProgressTracker()
        {

        }

        public double calculateProgressPercent()
        {
            return _calculateProgressPercent(progressOuterCurrent, progressOuterMax, progressInnerCurrent, progressInnerMax);
        }

        /// <summary>
        /// Each outer step is worth 1/outerMax of the whole, and inner progress fills the current
        /// step in proportion. Example: outer 1 of 4 and inner 2 of 4 give 0.25 + 0.25 × 0.5 =
        /// 0.375, which rounds to 38.
        /// </summary>
        double _calculateProgressPercent(int outerCurrent, int outerMax, int innerCurrent, int innerMax)
        {
            // https://stackoverflow.com/a/63802113/1658226

            double percent = 0;
            // A zero outer maximum gives 0 instead of dividing by zero; a zero inner maximum just
            // leaves out the inner share.
            if (outerMax == 0)
            {
                percent = 0;
            }
            else
            {
                double p1 = (double)outerCurrent / (double)outerMax;
                if (innerMax != 0)
                {
                    double o1 = (double)1 / (double)outerMax;
                    double i1 = (double)innerCurrent / (double)innerMax;
                    double o1i1 = o1 * i1;

                    p1 += o1i1;
                }

                percent = Math.Round((p1 * 100), 0);
            }
            return percent;
        }
    }
}
