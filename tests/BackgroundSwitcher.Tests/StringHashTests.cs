/*
 * Checks StringHash.ComputeStringHash on null, empty and one-character input, so that null and the
 * empty string hash differently.
 */
using Xunit;

namespace BackgroundSwitcher.Tests
{
    public class StringHashTests
    {
        [Fact]
        public void FnvHashOfKnownStrings()
        {
            Assert.Equal(0u, StringHash.ComputeStringHash(null));
            // With no characters mixed in, the empty string keeps the hash's starting value,
            // unlike null, which yields 0.
            Assert.Equal(2166136261u, StringHash.ComputeStringHash(""));
            // FNV-1a 32-bit of "a" is 0xE40C292C.
            Assert.Equal(0xE40C292Cu, StringHash.ComputeStringHash("a"));
        }
    }
}
