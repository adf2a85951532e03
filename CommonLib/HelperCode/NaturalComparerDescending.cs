/*
 * Orders objects by their ToString text in reverse natural order using the Windows shlwapi
 * StrCmpLogicalW call; "file10" sorts before "file2".
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.InteropServices;

namespace CommonLib.HelperCode
{
    public class NaturalComparerDescending : IComparer
    {
        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        private static extern Int32 StrCmpLogicalW(string strA, string strB);

        public int Compare(object x, object y)
        {
            if(x != null && y != null)
            {
                string s1 = x.ToString();
                string s2 = y.ToString();
                // Swapping the arguments reverses the order, but the null fallback below is not
                // swapped, so nulls still sort first.
                return StrCmpLogicalW(s2, s1); //natural comparison
            }
            
            return Comparer<object>.Default.Compare(x, y);
        }
    }
}
