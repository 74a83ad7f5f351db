namespace PlagiarismFinder
{
    /// <summary>
    /// A source of matched fragments in the report: its address, its number in the marked text
    /// (class resN) and its share of the matched fragments.
    /// </summary>
    public class UrlsWithPercentageData
    {
        public string Href { get; set; }
        public string Name { get; set; }
        public int Number { get; set; }
        public double Percentage { get; set; }
    }
}
