using System.Collections.Generic;
using Fenvinia.Properties;

namespace Fenvinia.Entities
{
    /// <summary>
    /// Reads the result links of Yahoo's page for one fragment: the items of div#web's list, each linked by its h3 heading.
    /// </summary>
    static class YahooSearchProcessor
    {
        public static IEnumerable<string> GetTargetUrls(Shingle shingle, PlagiarismSearchCriteria criteria)
        {
            return SearchResultsParser.GetTargetUrls(Settings.Default.YahooUrl, shingle, criteria, "//div[@id='web']/ol/li", ".//h3/a");
        }
    }
}
