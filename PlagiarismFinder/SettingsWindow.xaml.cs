/*
 * Copies the stored proxy, report autosave and update-check settings into the form. On Save it
 * validates them, writes every one back, persists them and closes with a true result. A failed
 * check shows a message and returns before any setting is assigned, so the stored values stay
 * unchanged and the window stays open.
 */
using System.IO;
using System.Net;
using System.Windows;
using MahApps.Metro.Controls;
using PlagiarismFinder.Properties;

namespace PlagiarismFinder
{
    /// <summary>
    /// Edits and saves the program's settings: the proxy, the report autosave and the update check.
    /// </summary>
    public partial class SettingsWindow : MetroWindow
    {
        public SettingsWindow()
        {
            InitializeComponent();
            chbUseProxy.IsChecked = Settings.Default.IsUseProxy;
            tbProxyAddress.Text = Settings.Default.ProxyAddress;
            tbProxyPort.Text = Settings.Default.ProxyPort.ToString();
            chbAutosaveReports.IsChecked = Settings.Default.IsAutosaveReports;
            tbAutosaveReportFolder.Text = Settings.Default.AutosaveReportFolder;
            chbAutoUpdate.IsChecked = Settings.Default.IsAutoUpdate;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            int port;
            bool useProxy = chbUseProxy.IsChecked ?? false;
            bool autosave = chbAutosaveReports.IsChecked ?? false;
            // The port is checked even when the proxy is off, so a blank or out-of-range value
            // such as 70000 blocks saving; IPEndPoint's bounds are 0 and 65535.
            if (!int.TryParse(tbProxyPort.Text.Trim(), out port) || port < IPEndPoint.MinPort || port > IPEndPoint.MaxPort)
            {
                MessageBox.Show(this, "The proxy port must be a number from 0 to 65535.", Title);
                return;
            }
            if (useProxy && string.IsNullOrWhiteSpace(tbProxyAddress.Text))
            {
                MessageBox.Show(this, "Please enter the proxy address.", Title);
                return;
            }
            // The folder is tested only when autosave is on, and it is trimmed as it is later
            // stored; an empty or blank path fails Directory.Exists.
            if (autosave && !Directory.Exists(tbAutosaveReportFolder.Text.Trim()))
            {
                MessageBox.Show(this, "The folder for the reports does not exist.", Title);
                return;
            }

            Settings.Default.IsUseProxy = useProxy;
            Settings.Default.ProxyAddress = tbProxyAddress.Text.Trim();
            Settings.Default.ProxyPort = port;
            Settings.Default.IsAutosaveReports = autosave;
            Settings.Default.AutosaveReportFolder = tbAutosaveReportFolder.Text.Trim();
            Settings.Default.IsAutoUpdate = chbAutoUpdate.IsChecked ?? false;
            // Without Save the new values would hold only until the program exits.
            Settings.Default.Save();
            DialogResult = true;
        }
    }
}
