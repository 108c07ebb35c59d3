/*
 * Orders integers from largest to smallest and returns 1 for equal values, so Compare(5, 5) and
 * Compare(3, 5) both give 1.
 */
using System;
using System.Collections.Generic;

namespace BrassInternals
{

    public class InvertedComparer : IComparer<int>
    {

        public InvertedComparer()
        {
        }

        public int Compare(int x, int y)
        {
            int result = y.CompareTo(x);

            if (result == 0)
                return 1;
            else
                return result;
        }
    }

}
