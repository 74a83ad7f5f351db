using Fenvinia.Enums;

namespace Fenvinia
{
    /// <summary>
    /// One place, a file or a web page, where a shingle of the source was found.
    /// </summary>
    public class ShingleScanResult
    {
        public string TargetEntityFullPath { get; set; }
        public string TargetEntityName { get; set; }
        public Shingle TargetShingle { get; set; }
        public TargetType Type { get; set; }
    }
}
