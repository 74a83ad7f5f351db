using System.Collections.Generic;

namespace Fenvinia
{
    /// <summary>
    /// Settings of one check: the words in a shingle, how many pages to collect, the search
    /// engines to ask and the hosts to skip.
    /// </summary>
    public class PlagiarismSearchCriteria
    {
        public int ShingleLength { get; set; }
        public int TargetsLimit { get; set; }
        public bool IsUsingGoogle { get; set; }
        public bool IsUsingYahoo { get; set; }
        public bool IsUsingAsk { get; set; }
        public bool IsUsingBing { get; set; }
        public bool IsUsingYandex { get; set; }
        public List<string> RestrictedUrls { get; set; }
    }
}
