using System.Collections.Generic;

namespace DuoVia.FuzzyStrings
{
    public static class DiceCoefficientExtensions
    {
        /// <summary>
        /// Dice's coefficient over the adjacent letter pairs of the two strings, ignoring case:
        /// twice the shared pairs over all pairs, from 0 to 1.
        /// </summary>
        public static double DiceCoefficient(this string input, string comparedTo)
        {
            var pairs = Pairs(input);
            var otherPairs = Pairs(comparedTo);
            int total = pairs.Count + otherPairs.Count;
            if (total == 0) return 0;
            int shared = 0;
            foreach (var pair in pairs)
            {
                if (otherPairs.Remove(pair)) shared++;
            }
            return 2.0 * shared / total;
        }

        private static List<string> Pairs(string text)
        {
            var pairs = new List<string>();
            text = text?.ToUpperInvariant() ?? string.Empty;
            for (int i = 0; i < text.Length - 1; i++)
                pairs.Add(text.Substring(i, 2));
            return pairs;
        }
    }
}
