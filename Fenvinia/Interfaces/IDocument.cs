using System.Collections.Generic;

namespace Fenvinia.Interfaces
{
    /// <summary>
    /// A text to check: the services cut its Content into Shingles and write their findings to
    /// Result and IsChecked.
    /// </summary>
    public interface IDocument
    {
        string Name { get; set; }
        string Path { get; set; }
        string Content { get; set; }
        List<Shingle> Shingles { get; set; }
        ScanResult Result { get; set; }
        bool IsChecked { get; set; }
    }
}
