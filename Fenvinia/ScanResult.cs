namespace Fenvinia
{
    public class ScanResult
    {
        public double PlagiarismPercentage { get; set; }

        /// <summary>
        /// Progress of the running check, 0 to 100.
        /// </summary>
        public int CurrentProgress { get; set; }
    }
}
