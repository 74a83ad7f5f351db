/*
 * Checks how StringUtils cuts text into overlapping word shingles, with and without positions, and
 * how it turns an HTML page into plain text.
 */
using System.Linq;
using Fenvinia.Utils;
using Xunit;

namespace Fenvinia.Tests
{
    public class StringUtilsTests
    {
        [Fact]
        public void GetFragmentsFromString_SlidesAWindowOverTheWords()
        {
            // The newline between "two" and "three" counts as a word break, so OriginalText joins
            // the words with single spaces.
            var shingles = StringUtils.GetFragmentsFromString("One, two\nthree four five", 3, true);

            Assert.Equal(new[] { "One, two three", "two three four", "three four five" }, shingles.Select(s => s.OriginalText));
            Assert.Equal("onetwothree", shingles[0].FormattedText);
            // Positions are character offsets into the input: "three" starts at 9 because the
            // newline sits at 8, and each end is one past the window's last letter, so "five" at
            // 20–23 ends at 24.
            Assert.Equal(new[] { 0, 5, 9 }, shingles.Select(s => s.PositionStart));
            Assert.Equal(new[] { 14, 19, 24 }, shingles.Select(s => s.PositionEnd));
        }

        [Fact]
        public void GetFragmentsFromString_TargetsGetNoPositionsAndShortTextsNoShingles()
        {
            // With the third argument omitted, positions stay at zero, and a text with fewer words
            // than the window size gives no shingles.
            Assert.All(StringUtils.GetFragmentsFromString("one two three four", 2), s => Assert.Equal(0, s.PositionEnd));
            Assert.Empty(StringUtils.GetFragmentsFromString("one two", 3, true));
        }

        [Fact]
        public void GetPlainText_DropsScriptsAndStylesAndDecodesEntities()
        {
            var text = StringUtils.GetPlainText("<html><head><style>p { color: red; }</style><script>var x = 1;</script></head><body><p>Fish &amp; chips</p><div>caf&eacute;</div></body></html>");

            // Splitting on both line-break characters and dropping empties makes the check ignore
            // how many blank lines each block element leaves.
            Assert.Equal(new[] { "Fish & chips", "café" }, text.Split(new[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries));
        }
    }
}
