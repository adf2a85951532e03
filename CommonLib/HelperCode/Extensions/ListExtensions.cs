using System;
using System.Collections.Generic;

namespace CommonLib.HelperCode.Extensions
{
    public static class ListExtensions
    {
        /// <summary>
        /// True when every entry reads as a number.
        /// </summary>
        public static bool EntriesAreAllNumeric(this List<string> list)
        {
            double value;
            foreach (string entry in list)
            {
                // Parses in the current culture. An empty list gives true.
                if (!double.TryParse(entry, out value))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Puts the entries into random order, in place.
        /// </summary>
        public static void Shuffle<T>(this IList<T> list)
        {
            Random random = new Random();
            // Fisher–Yates: j is picked from 0..i inclusive, so every order is equally likely.
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = random.Next(i + 1);
                T temp = list[i];
                list[i] = list[j];
                list[j] = temp;
            }
        }
    }
}
