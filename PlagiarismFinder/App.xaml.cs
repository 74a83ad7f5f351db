using System.Windows;
using Fenvinia.Enums;
using PlagiarismFinder.Licensing;

namespace PlagiarismFinder
{
    public partial class App : Application
    {
        /// <summary>
        /// The licence in force: the DEMO version until the licensing server says otherwise.
        /// </summary>
        public LicensingData LicensingData { get; set; } = new LicensingData { ProductID = (int)VersionType.DEMO };

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            new MainWindow().Show();
        }
    }
}
