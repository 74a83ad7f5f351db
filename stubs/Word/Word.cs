// Stand-in for Microsoft.Office.Interop.Word (Word is a host program, not served here): only the
// members FileUtils calls. Opening a document reads the file's lines as its paragraphs.
using System.IO;
using System.Linq;

namespace Microsoft.Office.Interop.Word
{
    public interface _Application
    {
        void Quit(object SaveChanges, object OriginalFormat, object RouteDocument);
    }

    public interface _Document
    {
        void Close(object SaveChanges, object OriginalFormat, object RouteDocument);
    }

    public class Application : _Application
    {
        public Application()
        {
            Documents = new Documents();
        }

        public Documents Documents { get; private set; }

        public void Quit(object SaveChanges, object OriginalFormat, object RouteDocument)
        {
        }
    }

    public class Documents
    {
        public Document Open(object FileName, object ConfirmConversions, object ReadOnly, object AddToRecentFiles,
            object PasswordDocument, object PasswordTemplate, object Revert, object WritePasswordDocument,
            object WritePasswordTemplate, object Format, object Encoding, object Visible, object OpenAndRepair,
            object DocumentDirection, object NoEncodingDialog, object XMLTransform)
        {
            // Word's Open parses the document's own format and honours these arguments. This stub
            // ignores all but FileName and reads the file as plain text lines, and each
            // paragraph's Range.Text lacks the trailing paragraph mark that Word includes.
            return new Document(File.ReadAllLines((string)FileName));
        }
    }

    public class Document : _Document
    {
        internal Document(string[] lines)
        {
            Paragraphs = new Paragraphs(lines.Select(line => new Paragraph(line)).ToArray());
        }

        public Paragraphs Paragraphs { get; private set; }

        public void Close(object SaveChanges, object OriginalFormat, object RouteDocument)
        {
        }
    }

    public class Paragraphs
    {
        private readonly Paragraph[] items;

        internal Paragraphs(Paragraph[] items)
        {
            this.items = items;
        }

        public int Count
        {
            get { return items.Length; }
        }

        /// <summary>
        /// Counts from 1, as in Word.
        /// </summary>
        public Paragraph this[int index]
        {
            get { return items[index - 1]; }
        }
    }

    public class Paragraph
    {
        internal Paragraph(string text)
        {
            Range = new Range { Text = text };
        }

        public Range Range { get; private set; }
    }

    public class Range
    {
        public string Text { get; set; }
    }
}
