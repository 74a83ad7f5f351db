using System.Collections.Generic;
using System.Linq;

namespace Fenvinia.Entities
{
    /// <summary>
    /// Takes the result addresses of the Google API's JSON reply for one fragment.
    /// </summary>
    static class GoogleApiSearchProcessor
    {
        public static IEnumerable<string> GetTargetUrls(Shingle shingle, PlagiarismSearchCriteria criteria)
        {
            var results = new GoogleApi(shingle.OriginalText).GetResultCollection();
            if (results == null)
            {
                return null;
            }

            return SearchResultsParser.FilterTargetUrls(results.Select(r => r.unescapedUrl), criteria);
        }
    }
}
