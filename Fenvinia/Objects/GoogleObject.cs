/*
 * These classes match the JSON reply that GoogleApi deserializes with Json.NET, which fills them
 * by property name. responseData holds the result array and the paging cursor. GoogleApi reads
 * only responseData.results, so a reply without responseData makes it return null.
 */
namespace Fenvinia.Objects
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
        public string resultCount { get; set; }
        public Page[] pages { get; set; }
        public string estimatedResultCount { get; set; }
        public int currentPageIndex { get; set; }
        public string moreResultsUrl { get; set; }
        public string searchResultTime { get; set; }
    }

    public class Page
    {
        public string start { get; set; }
        public int label { get; set; }
    }

    public class Result
    {
        public string GsearchResultClass { get; set; }
        public string unescapedUrl { get; set; }
        public string url { get; set; }
        public string visibleUrl { get; set; }
        public string cacheUrl { get; set; }
        public string title { get; set; }
        public string titleNoFormatting { get; set; }
        public string content { get; set; }
    }

 
}
