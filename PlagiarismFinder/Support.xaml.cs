/*
 * Requires a non-blank name, a non-blank message and an e-mail containing @. It then posts the
 * three fields as a form to SupportUrl and closes with a true result once the upload finishes.
 */
using System;
using System.Collections.Specialized;
using System.Net;
using System.Windows;
using MahApps.Metro.Controls;

namespace PlagiarismFinder
{
    /// <summary>
    /// Sends the user's name, e-mail and message to the vendor's support over HTTP.
    /// </summary>
    public partial class Support : MetroWindow
    {
        private const string SupportUrl = "http://vendor.example/support/sendmessage.ashx";

        public Support()
        {
            InitializeComponent();
        }

        private async void btnSend_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(tbName.Text) || !tbEmail.Text.Contains("@") || string.IsNullOrWhiteSpace(tbMessage.Text))
            {
                MessageBox.Show(this, "Please enter your name, your e-mail and a message.", Title);
                return;
            }

            // Disabling the button stops a second click from sending the message again while the
            // upload is pending; only the failure path enables it again, since success closes the
            // window.
            btnSend.IsEnabled = false;
            try
            {
                using (var client = new WebClient())
                {
                    await client.UploadValuesTaskAsync(SupportUrl, new NameValueCollection
                    {
                        { "name", tbName.Text.Trim() },
                        { "email", tbEmail.Text.Trim() },
                        { "message", tbMessage.Text }
                    });
                }
                DialogResult = true;
            }
            catch (Exception)
            {
                // Every exception ends in this same message, and the typed fields are kept for
                // another attempt.
                MessageBox.Show(this, "The message could not be sent. Please check your internet connection and try again.", Title);
                btnSend.IsEnabled = true;
            }
        }
    }
}
