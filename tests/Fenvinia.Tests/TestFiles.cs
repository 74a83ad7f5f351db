/*
 * Builds small PDF and .docx files in memory and writes them into one temp folder, returning the
 * path for the code under test to open.
 */
using System.IO;
using System.IO.Compression;
using System.Text;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace Fenvinia.Tests
{
    /// <summary>
    /// Makes the documents the tests read: a PDF with PdfPig's builder and a .docx by hand.
    /// </summary>
    internal static class TestFiles
    {
        public static byte[] Pdf(params string[] lines)
        {
            var builder = new PdfDocumentBuilder();
            var page = builder.AddPage(PageSize.A4);
            var font = builder.AddStandard14Font(Standard14Font.Helvetica);
            for (int i = 0; i < lines.Length; i++)
            {
                // Each line sits 20 points below the one before, starting at y=700 from the page
                // bottom, so the third line lands at y=660.
                page.AddText(lines[i], 12, new PdfPoint(25, 700 - 20 * i), font);
            }
            return builder.Build();
        }

        public static byte[] Docx(params string[] paragraphs)
        {
            var xml = new StringBuilder("<w:document xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"><w:body>");
            foreach (var p in paragraphs)
            {
                // A newline inside a paragraph becomes a w:br between two text elements, so "a\nb"
                // gives <w:t>a</w:t><w:br/><w:t>b</w:t>.
                xml.Append("<w:p><w:r><w:t>").Append(p.Replace("\n", "</w:t><w:br/><w:t>")).Append("</w:t></w:r></w:p>");
            }
            xml.Append("</w:body></w:document>");

            using (var stream = new MemoryStream())
            {
                // leaveOpen is true so the MemoryStream outlives the archive, which must be
                // disposed before ToArray because it finishes writing the zip on disposal.
                using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
                using (var writer = new StreamWriter(zip.CreateEntry("word/document.xml").Open()))
                {
                    writer.Write(xml.ToString());
                }
                return stream.ToArray();
            }
        }

        public static string Write(string name, byte[] content)
        {
            // Every file goes into this shared folder under the caller's name, so reusing a name
            // overwrites the earlier file.
            var dir = Path.Combine(Path.GetTempPath(), "fenvinia-tests");
            Directory.CreateDirectory(dir);
            var path = Path.Combine(dir, name);
            File.WriteAllBytes(path, content);
            return path;
        }

        public static string Write(string name, string content)
        {
            // Encoding.UTF8.GetBytes writes no byte-order mark.
            return Write(name, Encoding.UTF8.GetBytes(content));
        }
    }
}
