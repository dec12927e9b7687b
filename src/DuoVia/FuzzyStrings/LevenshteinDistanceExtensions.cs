/*
 * Computes the edit distance between two strings. Letters are compared by their upper-case forms,
 * and null counts as an empty string.
 */
using System;

namespace DuoVia.FuzzyStrings
{
    public static class LevenshteinDistanceExtensions
    {
        /// <summary>
        /// The least number of single letter insertions, deletions and substitutions that turn
        /// input into comparedTo, ignoring case.
        /// </summary>
        public static int LevenshteinDistance(this string input, string comparedTo)
        {
            input = input ?? string.Empty;
            comparedTo = comparedTo ?? string.Empty;
            // Only two rows of the edit table are kept. previous holds the distances for one fewer
            // letter of input, so memory grows with the length of comparedTo alone.
            int[] previous = new int[comparedTo.Length + 1];
            int[] current = new int[comparedTo.Length + 1];
            for (int j = 0; j <= comparedTo.Length; j++)
                previous[j] = j;
            for (int i = 1; i <= input.Length; i++)
            {
                current[0] = i;
                for (int j = 1; j <= comparedTo.Length; j++)
                {
                    int cost = char.ToUpperInvariant(input[i - 1]) == char.ToUpperInvariant(comparedTo[j - 1]) ? 0 : 1;
                    // Takes the cheapest of an insertion, a deletion or a substitution. For cat
                    // and cut, only the a/u step costs 1, so the distance is 1.
                    current[j] = Math.Min(Math.Min(current[j - 1] + 1, previous[j] + 1), previous[j - 1] + cost);
                }
                var swap = previous;
                previous = current;
                current = swap;
            }
            // After the final swap the last finished row sits in previous, not current.
            return previous[comparedTo.Length];
        }
    }
}
