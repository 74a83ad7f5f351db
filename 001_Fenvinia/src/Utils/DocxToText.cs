using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Fenvinia.Utils
{
    /// <summary>
    /// Reads the text of a Word 2007+ (.docx) document: the body of word/document.xml, one line per
    /// paragraph.
    /// </summary>
    public class DocxToText
    {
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
            using (var archive = new ZipArchive(stream ?? File.OpenRead(path), ZipArchiveMode.Read))
            {
                var entry = archive.GetEntry("word/document.xml");
                if (entry == null)
                {
                    throw new InvalidDataException("The file is not a Word document: word/document.xml is missing.");
                }

                XDocument xml;
                using (var entryStream = entry.Open())
                {
                    xml = XDocument.Load(entryStream);
                }

                var text = new StringBuilder();
                foreach (var paragraph in xml.Descendants(W + "body").Descendants(W + "p"))
                {
                    foreach (var node in paragraph.Descendants().Where(n => n.Name == W + "t" || n.Name == W + "tab"))
                    {
                        text.Append(node.Name == W + "t" ? node.Value : "\t");
                    }
                    text.AppendLine();
                }
                return text.ToString();
            }
        }
    }
}
