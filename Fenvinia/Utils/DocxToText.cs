/*
 * Opens the .docx package from a path or a stream and loads its main document part. It then walks
 * each paragraph's nodes in document order, turning text runs into text, tabs into tab characters,
 * and breaks into line ends.
 */
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml.Linq;

namespace Fenvinia.Utils
{
    /// <summary>
    /// Reads the text of a Word 2007+ (.docx) document: the body of word/document.xml, one line per
    /// paragraph, with a line break where the paragraph has one.
    /// </summary>
    public class DocxToText
    {
        /// <summary>
        /// The WordprocessingML namespace, which every element name below must carry to match.
        /// </summary>
        private static readonly XNamespace W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

        private readonly string path;
        private readonly Stream stream;

        public DocxToText(string path)
        {
            this.path = path;
        }

        public DocxToText(Stream stream)
        {
            this.stream = stream;
        }

        public string ExtractText()
        {
            // A given stream takes precedence over the path, and disposing the archive also closes
            // that stream.
            using (var archive = new ZipArchive(stream ?? File.OpenRead(path), ZipArchiveMode.Read))
            {
                XDocument xml;
                // A package without word/document.xml makes GetEntry return null, so this line
                // throws.
                using (var entryStream = archive.GetEntry("word/document.xml").Open())
                {
                    xml = XDocument.Load(entryStream);
                }

                var text = new StringBuilder();
                foreach (var paragraph in xml.Descendants(W + "body").Descendants(W + "p"))
                {
                    // Descendants yields nodes in document order, so tabs and breaks land between
                    // the right pieces of text.
                    foreach (var node in paragraph.Descendants())
                    {
                        if (node.Name == W + "t")
                        {
                            text.Append(node.Value);
                        }
                        else if (node.Name == W + "tab")
                        {
                            text.Append("\t");
                        }
                        else if (node.Name == W + "br" || node.Name == W + "cr")
                        {
                            text.AppendLine();
                        }
                    }
                    // Each paragraph ends with a line break, even an empty one.
                    text.AppendLine();
                }
                return text.ToString();
            }
        }
    }
}
