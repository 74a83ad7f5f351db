/*
 * Writes a small file in each readable format and checks that GetTextFromFile returns its text on
 * one line, and an empty string for an unknown extension.
 */
using Fenvinia.Utils;
using Xunit;

namespace Fenvinia.Tests
{
    public class FileUtilsTests
    {
        [Fact]
        public void GetTextFromFile_ReadsEachKnownFormatAsOneLine()
        {
            // The line break and the tab collapse into single spaces, while the HTML comes back
            // with its markup as written.
            Assert.Equal("plain text on two lines", FileUtils.GetTextFromFile(TestFiles.Write("a.txt", "plain text\r\n\ton two lines")));
            Assert.Equal("<html><body><p>Page text</p></body></html>", FileUtils.GetTextFromFile(TestFiles.Write("a.html", "<html><body><p>Page text</p></body></html>")));
            Assert.Equal("Rich text here.", FileUtils.GetTextFromFile(TestFiles.Write("a.rtf", @"{\rtf1\ansi{\fonttbl\f0\fswiss Helvetica;}\f0\pard Rich text here.\par}")).Trim());
            // The two PDF lines, which the page extractor splits, arrive joined by a single space.
            Assert.Equal("Hello pdf world second line", FileUtils.GetTextFromFile(TestFiles.Write("a.pdf", TestFiles.Pdf("Hello pdf world", "second line"))));
            Assert.Equal("First paragraph Second one", FileUtils.GetTextFromFile(TestFiles.Write("a.docx", TestFiles.Docx("First\nparagraph", "Second one"))).Trim());
            // The upper-case .DOC extension still reads, so extension matching ignores case.
            Assert.Equal("Old word line one line two", FileUtils.GetTextFromFile(TestFiles.Write("a.DOC", "Old word line one\nline two")).Trim());
        }

        [Fact]
        public void GetTextFromFile_UnknownExtensionGivesEmptyText()
        {
            Assert.Equal(string.Empty, FileUtils.GetTextFromFile(TestFiles.Write("a.xyz", "not read")));
        }
    }
}
