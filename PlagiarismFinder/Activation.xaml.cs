/*
 * Gathers the hardware id, the e-mail, the key and the program version, sends them as encrypted
 * JSON to the licensing service, and decrypts the reply. A valid reply replaces App's licence and
 * saves the e-mail and key to the registry. An empty reply or any exception closes the dialog with
 * false. An invalid key leaves the dialog open so the user can correct the entry.
 */
using System;
using System.Windows;
using MahApps.Metro.Controls;
using Newtonsoft.Json;
using PlagiarismFinder.Encription;
using PlagiarismFinder.GeneralUtils;
using PlagiarismFinder.Licensing;
using PlagiarismFinder.LicensingServiceReference;

namespace PlagiarismFinder
{
    /// <summary>
    /// Sends the e-mail and licence key to the licensing server; on a valid answer stores the
    /// licence and returns true. No answer closes it with false.
    /// </summary>
    public partial class Activation : MetroWindow
    {
        public Activation()
        {
            InitializeComponent();
            // Both fields read as empty until a key has once been saved.
            tbEmail.Text = RegistryUtils.GetEmail();
            tbLicenseKey.Text = RegistryUtils.GetLicenseKey();
        }

        private async void btnActivate_Click(object sender, RoutedEventArgs e)
        {
            var data = new LicensingData
            {
                HardwareID = LicensingUtils.GetHardwareId(),
                Email = tbEmail.Text.Trim(),
                LicenseKey = tbLicenseKey.Text.Trim(),
                Version = RegistryUtils.GetCurrentVersion()
            };

            // Disabled so a second click cannot start another request while this one is awaited.
            btnActivate.IsEnabled = false;
            try
            {
                var client = new LicensingService3SoapClient();
                // The request and the reply share the AES scheme of EncriptionUtils, so a reply
                // that fails to decrypt or parse throws into the catch below.
                var answer = await client.ActivateLicenseAsync(EncriptionUtils.Encrypt(JsonConvert.SerializeObject(data)));
                if (String.IsNullOrEmpty(answer))
                {
                    MessageBox.Show(this, "Licensing server is not available. Please try again later.", Title);
                    // Setting DialogResult closes the window, which works only when it was opened
                    // with ShowDialog.
                    DialogResult = false;
                    return;
                }

                var result = JsonConvert.DeserializeObject<KeyValidationResult>(EncriptionUtils.Decrypt(answer));
                if (result == null || !result.IsValid || result.LicensingData == null)
                {
                    MessageBox.Show(this, result != null && !String.IsNullOrEmpty(result.Message) ? result.Message : "The licence key is not valid.", Title);
                    // Only this path re-enables the button, because every other path closes the
                    // window.
                    btnActivate.IsEnabled = true;
                    return;
                }

                (Application.Current as App).LicensingData = result.LicensingData;
                // Stores the values from the server's answer, not the text typed in the fields.
                RegistryUtils.SetEmail(result.LicensingData.Email);
                RegistryUtils.SetLicenseKey(result.LicensingData.LicenseKey);
                DialogResult = true;
            }
            catch (Exception)
            {
                MessageBox.Show(this, "Activation failed. Please try again later.", Title);
                DialogResult = false;
            }
        }
    }
}
