using System.Collections.Generic;

namespace Fenvinia
{
    /// <summary>
    /// A window of consecutive words of a text. Positions are set for source documents only.
    /// </summary>
    public class Shingle
    {
        public string OriginalText { get; set; }
        public string FormattedText { get; set; }
        public int Hash { get; set; }
        public int PositionStart { get; set; }
        public int PositionEnd { get; set; }

        /// <summary>
        /// The places where this shingle was found; null until the first match.
        /// </summary>
        public List<ShingleScanResult> Result { get; set; }
    }
}
