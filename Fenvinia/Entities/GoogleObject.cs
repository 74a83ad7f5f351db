/*
 * Plain property classes shaped like a search API response. The root holds the status, details and
 * data. The data holds the result entries and a cursor with the page links and counts.
 */
namespace Fenvinia.Entities
{
    public class GoogleObject
    {
        public Responsedata responseData { get; set; }
        public object responseDetails { get; set; }
        public int responseStatus { get; set; }
    }

    public class Responsedata
    {
        public Result[] results { get; set; }
        public Cursor cursor { get; set; }
    }

    public class Cursor
    {
        /// <summary>
        /// The counts are kept as strings, so whoever reads them must parse them.
        /// </summary>
        public string resultCount { get; set; }
        public Page[] pages { get; set; }
        public string estimatedResultCount { get; set; }
        public int currentPageIndex { get; set; }
        public string moreResultsUrl { get; set; }
        public string searchResultTime { get; set; }
    }

    public class Page
    {
        /// <summary>
        /// A page's start offset is a string, while its label is an int.
        /// </summary>
        public string start { get; set; }
        public int label { get; set; }
    }

    public class Result
    {
        public string GsearchResultClass { get; set; }
        /// <summary>
        /// Each result carries both an escaped and an unescaped form of its URL, plus a visible and
        /// a cache URL.
        /// </summary>
        public string unescapedUrl { get; set; }
        public string url { get; set; }
        public string visibleUrl { get; set; }
        public string cacheUrl { get; set; }
        public string title { get; set; }
        public string titleNoFormatting { get; set; }
        public string content { get; set; }
    }
}
