/*
 * Builds a plagiarism report window from a Document: for each source path it counts how many
 * matched shingles cite it, turns those counts into percentages of all matched shingles, and binds
 * them to a column chart, while a pie chart shows plagiarized against unique share. The converter
 * shortens long axis labels.
 */
using MahApps.Metro.Controls;
using Fenvinia.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Data;

namespace PlagiarismFinder
{
    public partial class ReportWindow : MetroWindow
    {
        private Document document;

        public ReportWindow(Document doc)
        {
            InitializeComponent();
            this.document = doc;
            this.ShowReport();
        }
        private void ShowReport()
        {
            var refsAndTheirQuantities = new Dictionary<string, double>();
            var shingles = document.Shingles
                .Where(z => {
                    return z.Result != null && z.Result.Count() > 0;
                });

            foreach (var r in shingles)
            {
                // Distinct makes a source count at most once per shingle, so its percentage is the
                // share of matched shingles citing it; 3 of 12 gives 25.
                var sources = r.Result.Select(z => z.TargetEntityFullPath).Distinct().ToList();
                foreach (var source in sources)
                {
                    try
                    {
                        if (!refsAndTheirQuantities.ContainsKey(source))
                        {
                            refsAndTheirQuantities.Add(source, 1);
                        }
                        else
                        {
                            refsAndTheirQuantities[source] += 1;
                        }
                    }
                    catch
                    {
                        continue;
                    }
                }
            }

            // Only shingles with a non-empty Result are counted; if there are none the dictionary
            // is empty, so no division happens.
            int total = shingles.Count();
            var percentageList = refsAndTheirQuantities.Select(z => new KeyValuePair<string, double>(z.Key, Math.Round((z.Value / total) * 100, 2))).ToList();
            var chartPoints = new List<KeyValuePair<string, double>>();

            // With more than five sources and any under 5%, "Others" is the average, not the sum,
            // of every value under 10, and those sources are then dropped by the 10% filter below;
            // with five or fewer sources all are kept.
            var otherPercentages = percentageList.Where(z => z.Value < 5 && percentageList.Count > 5).Any() ?
                percentageList.Where(z => (z.Value < 10)).Average(z => z.Value) : 0;
            if (Math.Round(otherPercentages, 2) > 0 && percentageList.Count() > 5)
                chartPoints.Add(new KeyValuePair<string, double>("Others", Math.Round(otherPercentages, 2)));
            chartPoints.AddRange(percentageList.Where(z => z.Value >= (percentageList.Count() > 5 ? 10 : 0)));
            var orderedChartPoints = chartPoints.OrderByDescending(z => z.Value);
            var percentageDict = new Dictionary<string, double>();
            percentageDict.Add("Plagiarized content", document.Result.PlagiarismPercentage);
            // Unique share is the complement, so 30 plagiarized gives 70 unique.
            percentageDict.Add("Unique content", (100 - document.Result.PlagiarismPercentage));
            pieChart.DataContext = percentageDict;
            columnChart.DataContext = orderedChartPoints;
        }
    }

    internal class LongAxisValueConverter : IValueConverter
    {
        public int MaxStringLength { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((string)value == null)
                return string.Empty;

            // Only strings shorter than MaxStringLength pass unchanged; with MaxStringLength 5,
            // "abcde" becomes "abcde..." and "abcdefg" becomes "abcde...".
            if (((string)value).Length < MaxStringLength)
            {
                return value;
            }
            return ((string)value).Substring(0, MaxStringLength) + "...";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return new NotImplementedException();
        }
    }
}
