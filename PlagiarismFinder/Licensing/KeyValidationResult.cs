namespace PlagiarismFinder.Licensing
{
    /// <summary>
    /// The licensing server's answer to an activation: whether the key is valid, why not, and the
    /// licence it grants.
    /// </summary>
    public class KeyValidationResult
    {
        public bool IsValid { get; set; }
        public string Message { get; set; }
        public LicensingData LicensingData { get; set; }
    }
}
