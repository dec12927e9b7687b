/*
 * Pins the tuple that ConvertToNum returns. It holds the parsed value or the original text,
 * whether the text parsed as a number, and whether the value fits the type that the name's first
 * letter implies.
 */
using Xunit;

namespace TorvoLix.Tests
{
    public class HelpersTests
    {
        [Fact]
        public void ConvertToNum_ParsesNumericNames_AndChecksTheirType()
        {
            // The cast to object makes the expected tuple's type match the returned one.
            Assert.Equal(((object)0.5, true, true), Helpers.ConvertToNum("fMouseHeadingSensitivity", "0.5"));
            Assert.Equal(((object)"fast", false, false), Helpers.ConvertToNum("fMouseHeadingSensitivity", "fast"));
            Assert.Equal(((object)"Fallout4 - Textures1.ba2", false, true), Helpers.ConvertToNum("sResourceIndexFileList", "Fallout4 - Textures1.ba2"));
        }

        [Fact]
        public void ConvertToNum_WantsWholeNumbersForBAndI_AndNoNegativesForU()
        {
            Assert.True(Helpers.ConvertToNum("iPresentInterval", "2").Item3);
            Assert.False(Helpers.ConvertToNum("iPresentInterval", "1.5").Item3);
            Assert.False(Helpers.ConvertToNum("bBorderless", "0.5").Item3);
            Assert.True(Helpers.ConvertToNum("uGridsToLoad", "5").Item3);
            Assert.False(Helpers.ConvertToNum("uGridsToLoad", "-5").Item3);
            // An i-name may be negative; only a u-name refuses a minus sign.
            Assert.True(Helpers.ConvertToNum("iSize H", "-5").Item3);
        }
    }
}
