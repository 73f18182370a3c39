using RaccoonCore.Hyphenator;
using Xunit;

namespace RaccoonReader.Tests
{
    /// <summary>
    /// Job 26, the hyphenator: a word comes back in the parts it may be broken into at a line end.
    /// </summary>
    public class HyphenatorTests
    {
        [Fact]
        public void LongRussianWordSplitsAtSyllables()
        {
            var parts = new Hyphenator().GetParts("переподготовка");

            Assert.Equal(new[] { "пе", "ре", "под", "го", "тов", "ка" }, parts);
        }

        [Theory]
        [InlineData("(майор),", new[] { "(май", "ор)," })]
        [InlineData("страна", new[] { "стра", "на" })]
        [InlineData("подъезд", new[] { "подъезд" })]
        [InlineData("встреча", new[] { "встре", "ча" })]
        [InlineData("кот", new[] { "кот" })]
        public void BreaksKeepSignsAndVowelsInEveryPart(string word, string[] expected)
        {
            Assert.Equal(expected, new Hyphenator().GetParts(word));
        }
    }
}
