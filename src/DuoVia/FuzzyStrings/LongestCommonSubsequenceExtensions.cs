/*
 * Finds the longest common subsequence of two strings by filling a dynamic-programming table, then
 * walks the table backwards to spell the subsequence out and score it. Letters are matched by
 * their upper-case forms, but the result keeps the letters as they appear in input.
 */
using System;
using System.Text;

namespace DuoVia.FuzzyStrings
{
    public static class LongestCommonSubsequenceExtensions
    {
        /// <summary>
        /// Item1 is the longest common subsequence of the two strings, compared ignoring case and
        /// taken from input; Item2 is twice its length over the two lengths added, 1 for equal
        /// strings and 0 when either is empty.
        /// </summary>
        public static Tuple<string, double> LongestCommonSubsequence(this string input, string comparedTo)
        {
            if (string.IsNullOrEmpty(input) || string.IsNullOrEmpty(comparedTo))
                return new Tuple<string, double>(string.Empty, 0);

            // lengths[i, j] is the subsequence length for the first i letters of input and the
            // first j of comparedTo. Row 0 and column 0 stay 0, so index 1 is the first letter.
            int[,] lengths = new int[input.Length + 1, comparedTo.Length + 1];
            LcsDirection[,] directions = new LcsDirection[input.Length + 1, comparedTo.Length + 1];
            for (int i = 1; i <= input.Length; i++)
            {
                for (int j = 1; j <= comparedTo.Length; j++)
                {
                    if (char.ToUpperInvariant(input[i - 1]) == char.ToUpperInvariant(comparedTo[j - 1]))
                    {
                        lengths[i, j] = lengths[i - 1, j - 1] + 1;
                        directions[i, j] = LcsDirection.NorthWest;
                    }
                    else if (lengths[i - 1, j] >= lengths[i, j - 1])
                    {
                        lengths[i, j] = lengths[i - 1, j];
                        // On a tie the walk back moves up rather than left, which picks one of
                        // several equally long answers.
                        directions[i, j] = LcsDirection.North;
                    }
                    else
                    {
                        lengths[i, j] = lengths[i, j - 1];
                        directions[i, j] = LcsDirection.West;
                    }
                }
            }

            var subsequence = new StringBuilder();
            // The walk ends as soon as either index reaches 0, because no letters are left to
            // match on that side.
            for (int i = input.Length, j = comparedTo.Length; i > 0 && j > 0;)
            {
                switch (directions[i, j])
                {
                    case LcsDirection.NorthWest:
                        // Because the walk runs from the end, each letter is put at the front so
                        // the result reads in order.
                        subsequence.Insert(0, input[i - 1]);
                        i--;
                        j--;
                        break;
                    case LcsDirection.North:
                        i--;
                        break;
                    default:
                        j--;
                        break;
                }
            }
            // For ABCD and ACBD the subsequence has 3 letters, so the score is 2 × 3 / 8 = 0.75.
            double coefficient = 2.0 * subsequence.Length / (input.Length + comparedTo.Length);
            return new Tuple<string, double>(subsequence.ToString(), coefficient);
        }
    }
}
