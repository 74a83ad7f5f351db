// Stand-in for iTextSharp's PdfReader (iTextSharp is not served here): opens the PDF with PdfPig.
using UglyToad.PdfPig;

namespace iTextSharp.text.pdf
{
    public class PdfReader
    {
        internal PdfDocument Document { get; private set; }

        public PdfReader(string filename)
        {
            Document = PdfDocument.Open(filename);
        }

        public PdfReader(byte[] pdfIn)
        {
            Document = PdfDocument.Open(pdfIn);
        }

        public int NumberOfPages
        {
            get { return Document.NumberOfPages; }
        }

        public void Close()
        {
            Document.Dispose();
        }
    }
}
