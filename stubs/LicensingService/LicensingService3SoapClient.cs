// Stand-in for the client of the vendor's licensing web service, which cannot be had here. It
// always refuses, by giving no answer (null) to every call.
using System.Threading.Tasks;

namespace PlagiarismFinder.LicensingServiceReference
{
    public class LicensingService3SoapClient
    {
        /// <summary>
        /// Takes the encrypted licence data; answers the encrypted licence, here never.
        /// </summary>
        public Task<string> CheckLicenseAsync(string data)
        {
            return Task.FromResult<string>(null);
        }

        /// <summary>
        /// Takes the encrypted e-mail and key to activate; answers the encrypted validation result,
        /// here never.
        /// </summary>
        public Task<string> ActivateLicenseAsync(string data)
        {
            return Task.FromResult<string>(null);
        }
    }
}
