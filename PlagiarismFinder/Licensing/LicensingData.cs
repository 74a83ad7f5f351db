namespace PlagiarismFinder.Licensing
{
    /// <summary>
    /// What the program and the licensing server exchange about this installation.
    /// </summary>
    public class LicensingData
    {
        public string HardwareID { get; set; }
        public string Email { get; set; }
        public string LicenseKey { get; set; }
        public string Version { get; set; }
        public int LaunchesLeft { get; set; }

        /// <summary>
        /// A Fenvinia.Enums.VersionType value.
        /// </summary>
        public int ProductID { get; set; }
    }
}
