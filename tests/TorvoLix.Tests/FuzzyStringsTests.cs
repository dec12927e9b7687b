/*
 * Pins the results of the fuzzy string extension methods on short words, including that every
 * comparison ignores letter case and how empty input scores.
 */
using DuoVia.FuzzyStrings;
using Xunit;

namespace TorvoLix.Tests
{
    public class FuzzyStringsTests
    {
        [Fact]
        public void LongestCommonSubsequence_IgnoresCase()
        {
            // FOV is common to both: 2 * 3 / (3 + 10).
            var result = "FOV".LongestCommonSubsequence("DefaultFOV");
            Assert.Equal("FOV", result.Item1);
            // Compared to six decimal places, since 6/13 has no exact double.
            Assert.Equal(6.0 / 13, result.Item2, 6);
            Assert.Equal(1.0, "DISPLAY".LongestCommonSubsequence("Display").Item2);
            // The letters need only keep their order, not sit side by side: A, C and E come in
            // that order in both.
            Assert.Equal("ACE", "ABCDE".LongestCommonSubsequence("axcye").Item1);
        }

        [Fact]
        public void DiceCoefficient_CountsSharedLetterPairs()
        {
            // NIGHT: NI IG GH HT; nacht: NA AC CH HT; one pair shared of eight.
            Assert.Equal(0.25, "NIGHT".DiceCoefficient("nacht"));
            Assert.Equal(1.0, "GENERAL".DiceCoefficient("General"));
        }

        [Fact]
        public void LevenshteinDistance_CountsEdits()
        {
            // K to s, E to i and one inserted g make three edits.
            Assert.Equal(3, "KITTEN".LevenshteinDistance("sitting"));
            Assert.Equal(0, "ARCHIVE".LevenshteinDistance("Archive"));
        }

        [Fact]
        public void EmptyStrings_GiveNoSimilarity()
        {
            Assert.Equal(0, "".LongestCommonSubsequence("Display").Item2);
            Assert.Equal(0, "".DiceCoefficient("Display"));
            // Against an empty string every letter of the other must be inserted, so the distance
            // is its length, seven.
            Assert.Equal(7, "".LevenshteinDistance("Display"));
        }
    }
}
