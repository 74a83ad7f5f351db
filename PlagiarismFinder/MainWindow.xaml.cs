/*
 * Drives the main window of a WPF text-matching tool with two modes, selected by tab: a search
 * mode, where each loaded document is checked with a SearchService, and a comparison mode, where
 * one source document is checked against a list of target documents with a CompareService.
 * Documents come from files, web pages or pasted text through popups and go into
 * multipleDocuments, targetDocuments or sourceDocument, depending on currentTab, which also
 * decides what currentDocument returns and which lists the UI binds to. When a document raises
 * DocumentChecked, its matched shingles are wrapped in HTML spans numbered per source URL, shown
 * in the tab's browser and optionally saved as a report. On load the window checks connectivity
 * and then the licence through an encrypted SOAP exchange. On close it can offer to download and
 * launch a newer installer. The Start toggle button uses currentOperation to decide whether a
 * click starts a scan or cancels the running one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;

using System.ComponentModel;
using System.Windows.Threading;
using System.IO;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Threading;

using Newtonsoft.Json;

using Microsoft.Win32;

// modal windows
using MahApps.Metro;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;

using Fenvinia;
using Fenvinia.Enums;
using Fenvinia.Entities;
using Fenvinia.Interfaces;
using Fenvinia.Objects;
using Fenvinia.Services;
using Fenvinia.Utils;

using PlagiarismFinder.Properties;
using PlagiarismFinder.Licensing;
using PlagiarismFinder.GeneralUtils;
using PlagiarismFinder.Encription;

using System.ComponentModel.Design;

using System.Collections.ObjectModel;
using System.Net.NetworkInformation;

namespace PlagiarismFinder
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow, INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Backing value for currentDocument. The getter rewrites it on every read, so it only ever
        /// holds the last resolved document.
        /// </summary>
        private Document _doc = null;
        /// <summary>
        /// Set at the end of btnStart_Click once a start or cancel has gone through. For the demo
        /// product ID it blocks a second scan in the same launch.
        /// </summary>
        private bool isHaveCheckedDocument = false;
        /// <summary>
        /// While true, Window_Closing skips the update prompt. Paths that close the window on their
        /// own set it first, so their Close call goes straight through.
        /// </summary>
        private bool isAlreadyAskedAboutUpdate = false;
        private bool isInternetConectionAvailable = false;

        /// <summary>
        /// Targets for the comparison mode. It shares MultipleDocumentsCollectionChanged with
        /// multipleDocuments, and that handler picks the collection by currentTab, not by sender.
        /// </summary>
        private ObservableCollection<Document> targetDocuments;

        /// <summary>
        /// State for the Start toggle: None, SearchCompleted and SearchCancelled mean the next
        /// click starts a scan, and FindPlagiarism means the next click cancels.
        /// </summary>
        private CurrentOperaton currentOperation;

        /// <summary>
        /// The services are kept in fields so the cancel branch of btnStart_Click can call
        /// CancelAsync on whichever one is running.
        /// </summary>
        private SearchService searchService;
        private CompareService compareService;

        /// <summary>
        /// Replaced on every Start click. After a scan returns, the field's IsCancellationRequested
        /// decides whether completion is reported.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        private CancellationToken cancellationToken;

        /// <summary>
        /// Null until the restricted-URL popup returns a non-empty list. It is passed as is into
        /// each PlagiarismSearchCriteria.
        /// </summary>
        private List<string> restrictedUrls;

        #endregion


        #region Properties

        /// <summary>
        /// Resolves the document the UI shows for the current tab: the first selected item of
        /// multipleDocuments in search mode, or sourceDocument in comparison mode. If there is
        /// none, it returns a newly created empty Document, so callers get a non-null value, but
        /// two reads with nothing selected yield different instances.
        /// </summary>
        public Document currentDocument
        {
            get
            {
                switch (currentTab)
                {
                    case FinderType.MultipleText:
                        // Only the first document with IsSelected set counts if several are
                        // flagged.
                        if (multipleDocuments.FirstOrDefault(z => z.IsSelected) != null)
                            _doc = multipleDocuments.FirstOrDefault(z => z.IsSelected);
                        else
                            _doc = null;
                        break;
                    case FinderType.TwoTexts:
                        _doc = sourceDocument;
                        break;
                    default: break;
                }
                if (_doc == null)
                    this._doc = new Document();
                return this._doc;
            }

            // In search mode a value is added only when no document is selected, and is otherwise
            // ignored. In comparison mode it replaces sourceDocument.
            set
            {
                switch (currentTab)
                {
                    case FinderType.MultipleText:
                        if (multipleDocuments.FirstOrDefault(z => z.IsSelected) == null)
                        multipleDocuments.Add(value);
                
                        break;
                    case FinderType.TwoTexts:
                        this.sourceDocument = value;
                        break;
                    default: break;
                }
            }
        }

        /// <summary>
        /// Raises PropertyChanged so bindings follow connectivity changes from Window_Loaded and
        /// the network-change handler.
        /// </summary>
        public bool IsInternetConectionAvailable
        {
            get
            {
                return isInternetConectionAvailable;
            }
            set
            {
                isInternetConectionAvailable = value;
                RaisePropertyChanged("IsInternetConectionAvailable");
            }
        }

        /// <summary>
        /// Created in Init before the first tab assignment, because the tab-change handler binds
        /// both list boxes to it.
        /// </summary>
        public ObservableCollection<Document> multipleDocuments
        { get; set; }

        /// <summary>
        /// Null until a source is loaded. btnStart_Click refuses a comparison run while it is null.
        /// </summary>
        public Document sourceDocument
        { get; set; }

        #endregion
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The handler is copied to a local before the null check so an unsubscribe between the
        /// check and the call cannot cause a null invocation.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raised by the currentTab setter on every assignment, including one with an unchanged
        /// value. Init subscribes CurrentTabChanged to it.
        /// </summary>
        public event EventHandler TabChanged;
        protected virtual void OnTabChanged()
        {
            if (TabChanged != null)
                TabChanged(this, new EventArgs());
        }

        private FinderType _currentTab;
        /// <summary>
        /// Assigning this property is what rebinds the lists, because the setter raises TabChanged
        /// synchronously.
        /// </summary>
        private FinderType currentTab
        {
            get
            {
                return this._currentTab;
            }
            set
            {
                _currentTab = value;
                OnTabChanged();
            }
        }

        /// <summary>
        /// Holds the progress controller shown while a cancel is pending. It is typed dynamic, so
        /// SetCancelable and CloseAsync are bound at run time, and the catch blocks in
        /// btnStart_Click close it when the scan throws OperationCanceledException.
        /// </summary>
        private dynamic cancellationDialog;

        #region Contructor

        /// <summary>
        /// InitializeComponent must run before Init, because Init touches named controls defined in
        /// the XAML.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            Init();
        }

        /// <summary>
        /// The order matters: both collections and the TabChanged subscription must exist before
        /// currentTab is first assigned, since that assignment runs CurrentTabChanged, which binds
        /// the lists to the collections and reads currentDocument.
        /// </summary>
        private void Init()
        {
            currentOperation = CurrentOperaton.None;

            // The settings flyout starts open, so the mode controls are visible at startup.
            settingsFlyout.IsOpen = true;

            multipleDocuments = new ObservableCollection<Document>();
            multipleDocuments.CollectionChanged += this.MultipleDocumentsCollectionChanged;

            targetDocuments = new ObservableCollection<Document>();
            targetDocuments.CollectionChanged += this.MultipleDocumentsCollectionChanged;

            // With single selection, at most one list item is selected at a time, which
            // currentDocument and the removal logic rely on.
            liFlyoutDocumentsList.SelectionMode = lbDocumentsListToShow.SelectionMode = SelectionMode.Single;

            liFlyoutDocumentsList.SelectionChanged += CurrentDocumentChanged;
            // Both lists report selection changes to the same handler, which refreshes the
            // currentDocument binding.
            lbDocumentsListToShow.SelectionChanged += CurrentDocumentChanged;

            this.TabChanged += this.CurrentTabChanged;
            // The window starts in comparison mode, which binds the lists to targetDocuments and
            // hides the document list.
            currentTab = FinderType.TwoTexts;

            cancellationTokenSource = new CancellationTokenSource();
            cancellationToken = cancellationTokenSource.Token;

            // When the network comes back, the licence is checked again.
            NetworkChange.NetworkAvailabilityChanged += NetworkChange_NetworkAvailabilityChanged;
        }

        /// <summary>
        /// On loss of connectivity it shows a plain message box and suppresses the closing-time
        /// update prompt. On return it re-runs CheckLicense without awaiting it.
        /// </summary>
        private void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            IsInternetConectionAvailable = e.IsAvailable;
            if (!IsInternetConectionAvailable)
            {
                MessageBox.Show("Licensing server is not available. Please check your internet connection.");
                isAlreadyAskedAboutUpdate = true;
            }
            else
            {
                CheckLicense();
            }
        }

        /// <summary>
        /// Collects hardware ID, email, licence key and version into LicensingData, serializes it
        /// to JSON, encrypts it and sends it to the licensing SOAP service. The reply is decrypted
        /// back into LicensingData, stored on the App and written to the registry. An empty reply,
        /// an empty decryption or any exception closes the window, each time after setting
        /// isAlreadyAskedAboutUpdate so Window_Closing does not ask about updates.
        /// </summary>
        private async void CheckLicense()
        {
            try
            {
                var s = new LicensingServiceReference.LicensingService3SoapClient();
                var data = new LicensingData
                {
                    HardwareID = LicensingUtils.GetHardwareId(),
                    Email = RegistryUtils.GetEmail(),
                    LicenseKey = RegistryUtils.GetLicenseKey(),
                    Version = RegistryUtils.GetCurrentVersion()
                };

                var dataToSend = EncriptionUtils.Encrypt(JsonConvert.SerializeObject(data));
                var res = await s.CheckLicenseAsync(dataToSend);
                // If the service returns something other than a string, this becomes null and is
                // handled as an unavailable server.
                var encyptedString = res as string;

                if (String.IsNullOrEmpty(encyptedString))
                {
                    await ShowMessage("Licensing server is not available. Please try again.", dialogStyle: MessageDialogStyle.Affirmative);
                    isAlreadyAskedAboutUpdate = true;
                    this.Close();
                    return;
                }
                var error = new KeyValidationResult();
                var jsonResult = EncriptionUtils.Decrypt(encyptedString);
                // An empty decryption result closes the window without showing any message.
                if (String.IsNullOrWhiteSpace(jsonResult))
                {
                    isAlreadyAskedAboutUpdate = true;
                    this.Close();
                    return;
                }
                else
                {
                    // The App keeps this object, and OpenMultipleFiles, btnStart_Click and
                    // SaveReport read its ProductID to apply version limits and labels.
                    var result = JsonConvert.DeserializeObject<LicensingData>(jsonResult);
                    (Application.Current as App).LicensingData = result;

                    RegistryUtils.SetLicenseKey(result.LicenseKey);
                    RegistryUtils.SetEmail(result.Email);
                    // Activation is demanded only when both conditions hold. For example,
                    // ProductID DEMO with LaunchesLeft 0 opens the form, while DEMO with 3
                    // launches left or any other product with 0 carries on.
                    if (result.LaunchesLeft == 0 && result.ProductID == (int)Fenvinia.Enums.VersionType.DEMO)
                    {
                        var form = new Activation();
                        form.Owner = this;
                        // ShowDialog returns a nullable bool. Only an explicit true counts as
                        // activation, and closing the form any other way ends the application.
                        var res1 = form.ShowDialog();
                        if (res1.HasValue && res1.Value)
                        {
                            await ShowMessage(String.Format("Application successfully activated"), dialogStyle: MessageDialogStyle.Affirmative);
                        }
                        else
                        {
                            await ShowMessage(String.Format("Activation failed. Application will be closed."), dialogStyle: MessageDialogStyle.Affirmative);
                            isAlreadyAskedAboutUpdate = true;
                            this.Close();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure in the exchange, from the SOAP call through decryption to JSON
                // parsing, ends here with the same message and closes the window.
                await ShowMessage(String.Format("Activation failed. Application will be closed."), dialogStyle: MessageDialogStyle.Affirmative);
                isAlreadyAskedAboutUpdate = true;
                this.Close();
            }
        }

        /// <summary>
        /// Probes connectivity with a synchronous HTTP request and returns true only for a 200
        /// status. Any exception, including the WebException thrown for error statuses, gives
        /// false. It is called on the UI thread from Window_Loaded, so the window waits until a
        /// response or timeout.
        /// </summary>
        private bool IsInternetConnection()
        {
            using (var client = new WebClient())
            {
                if (Settings.Default.IsUseProxy)
                {
                    // WebRequest.DefaultWebProxy is process-wide, so the proxy set here also
                    // applies to later web requests elsewhere in the process.
                    WebRequest.DefaultWebProxy = new WebProxy(Settings.Default.ProxyAddress, Settings.Default.ProxyPort);
                }
                try
                {
                    var myRequest = (HttpWebRequest)WebRequest.Create("http://vendor.example");
                    if (Settings.Default.IsUseProxy)
                        myRequest.KeepAlive = false;

                    var response = (HttpWebResponse)myRequest.GetResponse();

                    bool result = (response.StatusCode == HttpStatusCode.OK);
                    return result;

                }
                catch (Exception)
                {
                    return false;
                }
            }
        }


        /// <summary>
        /// Shows a progress dialog, downloads the installer into the temp folder, then starts it
        /// with elevation where the OS supports it. The finally block closes the dialog whether the
        /// download or launch succeeds or fails.
        /// </summary>
        private async System.Threading.Tasks.Task UpdateVersion()
        {
            ProgressDialogController controller = await this.ShowProgressAsync("Please wait...", "Downloadnig updates");
            using (WebClient client = new WebClient())
            {
                try
                {
                    FileInfo exe = new FileInfo("plagiarismfindersetup.exe");
                    client.Headers.Add("user-agent", "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; .NET CLR 1.0.3705;)");
                    client.Headers.Add("referer", "http://vendor.example/downloads/");
                    client.Headers.Add("Accept", "*/*");
                    string exeName = exe.Name;

                    client.DownloadProgressChanged += (o, e) =>
                    {
                        // ProgressPercentage runs 0 to 100 while SetProgress takes 0.0 to 1.0, so
                        // 45 becomes 0.45.
                        controller.SetProgress(e.ProgressPercentage / 100.0);
                    };
                    // The latest version text is used only to build a distinct file name when an
                    // older download is already present.
                    string lastVersion = WebUtils.GetTextFromUrl("https://vendor.example/licenses/checknewversion.ashx");
                    // If the installer name is already taken in the temp folder, the new name
                    // joins base name, "_v", the version and the base name of a fresh temp file.
                    // For example, "setup.exe" with version "2.1" and temp file "tmpA1.tmp"
                    // becomes "setup_v2.1tmpA1.exe".
                    if (File.Exists(Path.GetTempPath() + exe.Name))
                        exeName = String.Format("{0}_v{1}{2}{3}", Path.GetFileNameWithoutExtension(exe.Name), lastVersion, Path.GetFileNameWithoutExtension(Path.GetTempFileName()), Path.GetExtension(exe.Name));
                    await client.DownloadFileTaskAsync(new Uri("https://vendor.example/downloads/" + exe.Name), Path.GetTempPath() + exeName);
                    using (Process proc = new Process())
                    {
                        proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        proc.StartInfo.FileName = Path.GetTempPath() + exeName;
                        proc.StartInfo.UseShellExecute = true;
                        proc.EnableRaisingEvents = true;
                        // On major version 6 or later the "runas" verb requests elevation. This
                        // only works because UseShellExecute is true.
                        if (Environment.OSVersion.Version.Major >= 6) // Windows Vista or higher
                        {
                            proc.StartInfo.Verb = "runas";
                        }
                        try
                        {
                            proc.Start();
                        }
                        catch (System.ComponentModel.Win32Exception ex)
                        {
                            // Native error 1223 is reported as a cancelled update and every other
                            // start failure as an error. Either way the method goes on to close
                            // the progress dialog.
                            if (ex.NativeErrorCode == 1223)
                            {
                                MessageBox.Show("Update process was cancelled.");
                            }
                            else
                            {
                                MessageBox.Show("Update process ended with error. Please install the new version from our website.");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Download or naming errors are reported here without rethrowing, so
                    // Window_Closing still calls Close after UpdateVersion returns.
                    await ShowMessage("Error while downloading updates. Please try again later.", dialogStyle: MessageDialogStyle.Affirmative);
                }
                finally
                {
                    await controller.CloseAsync();
                }

            }
        }

        static void wc_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // The leading carriage return makes successive percentages overwrite the same console
            // line.
            Console.WriteLine("\r{0} % Completed.", e.ProgressPercentage);
        }


        #endregion

        #region Files operations

        /// <summary>
        /// Does the same as OnPropertyChanged and is used by IsInternetConectionAvailable.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Keeps the selection valid when either collection changes. On removal of the item
        /// selected in the flyout list, the selection moves to the previous item, or to the new
        /// first item if index 0 was removed. On an addition, the new item is selected and every
        /// document in the collection is re-subscribed to OnDocumentChecked.
        /// </summary>
        private void MultipleDocumentsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (this.currentTab)
            {
                case FinderType.MultipleText:
                    // Only the first removed item is checked, which matches Remove taking out a
                    // single document.
                    if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove && liFlyoutDocumentsList.SelectedItem != null && liFlyoutDocumentsList.SelectedItem.Equals(e.OldItems[0]))
                    {
                        // For example, removing a selected document at index 2 selects index 1,
                        // and removing index 0 of three selects the document that moved into index
                        // 0.
                        if (((Document)e.OldItems[0]).IsSelected && e.OldStartingIndex != 0)
                            multipleDocuments[e.OldStartingIndex - 1].IsSelected = true;
                        else if (e.OldStartingIndex == 0 && multipleDocuments.Count > 0)
                            multipleDocuments[e.OldStartingIndex].IsSelected = true;
                        else
                        {
                            // Reached when the removed item was not flagged selected at a non-zero
                            // index, or when the list is now empty, and it clears the search-mode
                            // text box.
                            TextBoxMultiple.Clear();
                        }
                    }
                    else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
                    {
                        liFlyoutDocumentsList.ExecuteOnOwningThread(() =>
                        {
                            // Selecting the added item in the list raises CurrentDocumentChanged,
                            // which refreshes the shown document.
                            liFlyoutDocumentsList.SelectedItem = e.NewItems[0];
                        });
                        // Unsubscribing before subscribing leaves exactly one OnDocumentChecked
                        // subscription per document from this handler, even though each addition
                        // repeats the loop over all documents. Documents that OpenSingleFile
                        // already subscribed also end with one.
                        System.Threading.Tasks.Parallel.ForEach(multipleDocuments, (doc) => 
                        {
                            doc.DocumentChecked -= OnDocumentChecked;
                            doc.DocumentChecked += OnDocumentChecked;
                        });
                    }
                    break;
                default:
                    if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove && liFlyoutDocumentsList.SelectedItem != null && liFlyoutDocumentsList.SelectedItem.Equals(e.OldItems[0]))
                    {
                        if (((Document)e.OldItems[0]).IsSelected && e.OldStartingIndex != 0)
                            targetDocuments[e.OldStartingIndex - 1].IsSelected = true;
                        else if (e.OldStartingIndex == 0 && targetDocuments.Count > 0)
                            targetDocuments[e.OldStartingIndex].IsSelected = true;
                    }
                    else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
                    {
                        liFlyoutDocumentsList.ExecuteOnOwningThread(() =>
                        {
                            liFlyoutDocumentsList.SelectedItem = e.NewItems[0];
                        });
                        System.Threading.Tasks.Parallel.ForEach(targetDocuments, (doc) =>
                        {
                            doc.DocumentChecked -= OnDocumentChecked;
                            doc.DocumentChecked += OnDocumentChecked;
                        });
                    }
                    break;
            }
        }

        /// <summary>
        /// In comparison mode the shown document is sourceDocument, not the list selection, so
        /// selection changes are ignored. A selection cleared to null does not refresh either.
        /// </summary>
        private void CurrentDocumentChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.currentTab == FinderType.TwoTexts)
                return;

            var source = (ListBox)sender;
            if (source.SelectedItem != null)
                this.OnPropertyChanged("currentDocument");
        }

        /// <summary>
        /// Rebinds both document lists to the collection for the new mode, sets the flyout header
        /// and list visibility, and raises currentDocument so bound views show the new mode's
        /// document.
        /// </summary>
        private void CurrentTabChanged(object sender, EventArgs e)
        {
            var doc = currentDocument;
            switch (this.currentTab)
            {
                case FinderType.MultipleText:
                    this.lbDocumentsListToShow.ItemsSource =
                    this.liFlyoutDocumentsList.ItemsSource = this.multipleDocuments;

                    settingsFlyout.Header = "FIND PLAGIARISM";

                    this.lbDocumentsListToShow.Visibility = Visibility.Visible;
                    this.OnPropertyChanged("currentDocument");
                    break;
                case FinderType.TwoTexts:
                    this.lbDocumentsListToShow.ItemsSource =
                    this.liFlyoutDocumentsList.ItemsSource = this.targetDocuments;

                    settingsFlyout.Header = "COMPARE TEXTS";
                    this.lbDocumentsListToShow.Visibility = Visibility.Collapsed;
                    this.OnPropertyChanged("currentDocument");
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Passes the current list, possibly null, into the popup. The list is replaced only when
        /// the popup returns OK with at least one URL, so an OK with an empty list keeps the
        /// previous one.
        /// </summary>
        private void btnSetRestrictedUrl_Click(object sender, RoutedEventArgs e)
        {
            var win = new SetRestrictedUrlPopup(this.restrictedUrls);
            win.Owner = this;
            win.ShowDialog();
            if (win.DialogResult.HasValue)
            {
                if (win.DialogResult.Value)
                {
                    if (win.urls != null && win.urls.Count > 0)
                        this.restrictedUrls = win.urls.ToList();
                }
            }
        }

        /// <summary>
        /// The popup fills one input, checked in the order URL, file name, clipboard text, so a URL
        /// wins if several are set. With isMultiFile false, a URL or pasted text in comparison mode
        /// replaces sourceDocument.
        /// </summary>
        private async void btnOpenSingleFile_Click(object sender, RoutedEventArgs e)
        {
            bool isMultiFile = false;
            var popup = new SelectFilePopUp(isMultiFile);
            popup.Owner = this;
            popup.ShowDialog();

            // A dialog closed without OK leaves DialogResult false or null, and nothing is loaded.
            if (popup.DialogResult.HasValue)
                if (popup.DialogResult.Value)
                {
                    if (!string.IsNullOrEmpty(popup.Url))
                    {
                        await this.ParseUrl(popup.Url, isMultiFile);
                    }
                    else if (!string.IsNullOrEmpty(popup.FileName))
                        this.OpenSingleFile(popup.FileName);
                    else if (!string.IsNullOrEmpty(popup.ClipboardText))
                        this.PasteFromClipboard(popup.ClipboardText, isMultiFile);

                    this.OnPropertyChanged("currentDocument");
                }
        }

        /// <summary>
        /// Same order of inputs as the single-file button, but with isMultiFile true, so in
        /// comparison mode URLs and pasted text are added to targetDocuments instead of replacing
        /// the source.
        /// </summary>
        private async void btnOpenMultiFile_Click(object sender, RoutedEventArgs e)
        {
            bool isMultiFile = true;
            var popup = new SelectFilePopUp(isMultiFile);
            popup.Owner = this;
            popup.ShowDialog();

            if (popup.DialogResult.HasValue)
                if (popup.DialogResult.Value)
                {
                    if (!string.IsNullOrEmpty(popup.Url))
                    {
                        await this.ParseUrl(popup.Url, isMultiFile);
                    }
                    else if (popup.FileNames != null && popup.FileNames.Count > 0)
                        this.OpenMultipleFiles(popup.FileNames);
                    else if(!string.IsNullOrEmpty(popup.ClipboardText))
                        this.PasteFromClipboard(popup.ClipboardText, isMultiFile);

                    this.OnPropertyChanged("currentDocument");
                }
        }

        /// <summary>
        /// Reads the file on a worker thread behind a progress dialog that cannot be cancelled,
        /// prepares the text and wraps it in a Document named by file name with the full path kept.
        /// In search mode it adds the document to the list, and in comparison mode it becomes the
        /// source. On a read failure it shows the error, closes the dialog and adds nothing.
        /// </summary>
        private async void OpenSingleFile(string fileName)
        {
            var controller = (await this.ShowProgressAsync("Please wait...", "Opening file " + System.IO.Path.GetFileName(fileName)));
            controller.SetCancelable(false);
            string text = String.Empty;
            try
            {
                await System.Threading.Tasks.Task.Run(() => text = FileUtils.GetTextFromFile(fileName));
            }
            catch (Exception e)
            {
                await ShowMessage(string.Format("Error opening file {0}", fileName), dialogStyle: MessageDialogStyle.Affirmative);
                await controller.CloseAsync();
                return;
            }
            // Unlike OpenMultipleFiles, text preparation here runs on the UI thread after the
            // read.
            text = StringUtils.PrepareText(text);
            var doc = new Document(System.IO.Path.GetFileName(fileName), fileName, text, Fenvinia.Enums.DocumentType.FileFromDisk);
            // Subscribed before the add. The collection handler's -= and += on the add still leave
            // a single subscription.
            doc.DocumentChecked += OnDocumentChecked;
            switch (this.currentTab)
            {
                case FinderType.MultipleText: this.multipleDocuments.Add(doc);
                    break;
                case FinderType.TwoTexts: this.sourceDocument = doc;
                    break;
            }

            await controller.CloseAsync();
            OnPropertyChanged("currentDocument");
        }

        /// <summary>
        /// Loads each chosen file on a worker thread and adds it to the collection for the current
        /// mode. The documents are subscribed to OnDocumentChecked by the collection handler, not
        /// here.
        /// </summary>
        private async void OpenMultipleFiles(List<string> fileNames)
        {
            var text = string.Empty;
            // For demo and personal product IDs: if more than one file is chosen, or any document
            // is already in multipleDocuments, a message is shown and the caller's list is cut to
            // its first file. If a document already exists, nothing is loaded. For example, a
            // personal licence with no documents picking three files loads only the first.
            if (((Application.Current as App).LicensingData.ProductID == (int)VersionType.DEMO || (Application.Current as App).LicensingData.ProductID == (int)VersionType.PERSONAL))
            {
                if (fileNames.Count > 1 || this.multipleDocuments.Count >= 1)
                {
                    await this.ShowMessage(string.Format("Only one file can be checked in {0} version", ((VersionType)(Application.Current as App).LicensingData.ProductID).ToString()), dialogStyle: MessageDialogStyle.Affirmative);
                    // The caller's list is cut in place to its first entry. With a single file the
                    // count to remove is 0, so nothing is removed.
                    fileNames.RemoveRange(1, fileNames.Count - 1);
                    if (this.multipleDocuments.Count >= 1)
                        return;
                }
            }

            // fileNames[0] is safe because btnOpenMultiFile calls this only with a non-empty list.
            var controller = (await this.ShowProgressAsync("Please wait...", "Opening file " + System.IO.Path.GetFileName(fileNames[0])));
            controller.SetCancelable(false);

            text = string.Empty;

            foreach (string file in fileNames)
            {
                controller.SetMessage("Opening file " + Path.GetFileName(file));
                text = string.Empty;
                try
                {
                    await System.Threading.Tasks.Task.Run(() => text = FileUtils.GetTextFromFile(file));
                }
                catch (Exception e)
                {
                    await this.ShowMessage(string.Format("Error opening file {0}", file), dialogStyle: MessageDialogStyle.Affirmative);
                    // A file that fails to read is reported and skipped, and the rest of the batch
                    // still loads under the same dialog.
                    continue;
                }
                await System.Threading.Tasks.Task.Run(() => text = StringUtils.PrepareText(text));
                switch (currentTab)
                {
                    case FinderType.MultipleText:
                        // Duplicates are detected by file name only, so a file with the same name
                        // from another folder is skipped. The last document in the list is still
                        // selected afterwards.
                        if (!multipleDocuments.Select(z=>z.Name).ToList().Contains(Path.GetFileName(file)))
                            multipleDocuments.Add(new Document(System.IO.Path.GetFileName(file), file, text, DocumentType.FileFromDisk));

                        // This selects the last item in the list, which is the existing last
                        // document rather than the skipped duplicate when nothing was added.
                        multipleDocuments.LastOrDefault().IsSelected = true;
                        break;
                    case FinderType.TwoTexts:
                        if (!targetDocuments.Select(z=>z.Name).ToList().Contains(Path.GetFileName(file)))
                            targetDocuments.Add(new Document(System.IO.Path.GetFileName(file), file, text, DocumentType.FileFromDisk));

                        targetDocuments.LastOrDefault().IsSelected = true;
                        break;
                }
            }

            await controller.CloseAsync();
        }

        /// <summary>
        /// Wraps prepared clipboard text in a Document named "Clipboard", so repeated pastes in
        /// search mode give several documents with the same name. In comparison mode isMultiple
        /// decides between adding a target and replacing the source.
        /// </summary>
        private void PasteFromClipboard(string clipboardText, bool isMultiple)
        {
            var text = StringUtils.PrepareText(clipboardText);
            var doc = new Document("Clipboard", text, Fenvinia.Enums.DocumentType.Text);
            switch (this.currentTab)
            {
                case FinderType.MultipleText:
                    this.multipleDocuments.Add(doc);
                    break;
                case FinderType.TwoTexts:
                    if (isMultiple)
                        this.targetDocuments.Add(doc);
                    else
                    {
                        this.sourceDocument = doc;
                        // Only the replaced source is subscribed here. Added documents get their
                        // subscription from the collection handler.
                        this.sourceDocument.DocumentChecked += OnDocumentChecked;
                    }
                    break;
            }

            OnPropertyChanged("currentDocument");
        }

        /// <summary>
        /// Fetches and prepares the page text on a worker thread and names the resulting Document
        /// after the URL's host, so two pages from one host share a name. A malformed URL throws
        /// from the Uri constructor and, like any fetch error, ends in the catch block with a
        /// message. In both cases the progress dialog is then closed.
        /// </summary>
        private async System.Threading.Tasks.Task ParseUrl(string url, bool isMultiple)
        {
            var controller = (await this.ShowProgressAsync("Please wait...", "Opening webpage " + url));
            controller.SetCancelable(false);

            try
            {
                var host = new Uri(url).Host;
                HttpRequestParser parser = new HttpRequestParser(url);

                if (this.currentTab == FinderType.MultipleText)
                {
                    if (this.multipleDocuments == null)
                        this.multipleDocuments = new ObservableCollection<Document>();

                    await System.Threading.Tasks.Task.Run(() =>
                    {
                        var text = StringUtils.PrepareText(parser.GetWebPageContent());

                        // Additions are marshalled to the UI thread because the collection is
                        // bound to list controls and its change handler touches them.
                        base.Dispatcher.Invoke(new Action(() =>
                        {
                            this.multipleDocuments.Add(new Document(host, text, DocumentType.WWWText));
                        }));

                        liFlyoutDocumentsList.ExecuteOnOwningThread(() =>
                        {
                            // After the add, the last list item is the new page, and selecting it
                            // makes it the shown document.
                            liFlyoutDocumentsList.SelectedIndex = liFlyoutDocumentsList.Items.Count - 1;
                        });
                    });
                }
                else if (this.currentTab == FinderType.TwoTexts)
                {
                    if (isMultiple)
                    {
                        if (this.targetDocuments == null)
                            this.targetDocuments = new ObservableCollection<Document>();

                        await System.Threading.Tasks.Task.Run(() =>
                        {
                            var text = StringUtils.PrepareText(parser.GetWebPageContent());

                            base.Dispatcher.Invoke(new Action(() =>
                            {
                                this.targetDocuments.Add(new Document(host, text, DocumentType.WWWText));
                            }));

                            liFlyoutDocumentsList.ExecuteOnOwningThread(() =>
                            {
                                liFlyoutDocumentsList.SelectedIndex = liFlyoutDocumentsList.Items.Count - 1;
                            });
                        });
                    }
                    else
                    {
                        await System.Threading.Tasks.Task.Run(() =>
                            {
                                var text = StringUtils.PrepareText(parser.GetWebPageContent());
                                // Here sourceDocument is assigned from the worker thread. The
                                // notification below runs after the await.
                                this.sourceDocument = new Document(host, text, DocumentType.WWWText);
                                this.sourceDocument.DocumentChecked += OnDocumentChecked;
                            });
                    }
                }

                // Raised only when loading succeeds. On failure the user sees the error message
                // instead.
                OnPropertyChanged("currentDocument");
            }
            catch (Exception)
            {
                await ShowMessage(string.Format("Error opening webpage {0}", url), dialogStyle: MessageDialogStyle.Affirmative);
            }

            await controller.CloseAsync();
        }

        #endregion

        #region Searching

        /// <summary>
        /// Writes the percentage into the Result of whatever currentDocument resolves to and
        /// refreshes the binding. The progress handlers call it through Dispatcher.Invoke.
        /// </summary>
        private void UpdateProgress(int progress)
        {
            this.currentDocument.Result.CurrentProgress = progress;
            this.OnPropertyChanged("currentDocument");
        }


        /// <summary>
        /// Acts as both start and cancel, depending on currentOperation. An idle state builds
        /// search criteria from the controls and runs the service for the current mode. A running
        /// state turns the click into a cancel. Because a cancel click runs as a second invocation
        /// while the first is still awaiting RunAsync, both share the fields searchService,
        /// compareService, cancellationTokenSource and cancellationDialog.
        /// </summary>
        private async void btnStart_Click(object sender, RoutedEventArgs e)
        {
            // A new source is created on every click, including a cancel click. The cancel branch
            // then cancels this new source, and the first invocation reads the field after its
            // await, so it sees cancellation.
            cancellationTokenSource = new CancellationTokenSource();
            // && binds tighter than ||, so this means "nothing loaded anywhere" or "comparison
            // mode without a source". For example, one target but no source in comparison mode is
            // refused.
            if (multipleDocuments.Count == 0 && targetDocuments.Count == 0 || currentTab == FinderType.TwoTexts && sourceDocument == null)
            {
                await this.ShowMessage("Please select source text to scan.", dialogStyle: MessageDialogStyle.Affirmative);
                btnStart.IsChecked = false;
                return;
            }

            // Demo builds are limited to one start per launch through isHaveCheckedDocument.
            if (((Application.Current as App).LicensingData.ProductID == (int)VersionType.DEMO && isHaveCheckedDocument))
            {
                await this.ShowMessage("You can scan for plagiarism only one time per launch in demo version. Please activate your version or restart the application.", dialogStyle: MessageDialogStyle.Affirmative);
                btnStart.IsChecked = false;
                return;
            }


            if (this.currentOperation == CurrentOperaton.SearchCancelled || this.currentOperation == CurrentOperaton.SearchCompleted || this.currentOperation == CurrentOperaton.None)
            {
                // The numeric fields are cast to int, dropping any fraction, and an unset checkbox
                // counts as false.
                var criteria = new PlagiarismSearchCriteria
                {
                    ShingleLength = (int)this.numFragmentLength.Value,
                    TargetsLimit = (int)this.numTargetsLimit.Value,
                    IsUsingGoogle = this.chbGoogle.IsChecked ?? false,
                    IsUsingYahoo = this.chbYahoo.IsChecked ?? false,
                    IsUsingAsk = this.chbAsk.IsChecked ?? false,
                    IsUsingBing = this.chbBing.IsChecked ?? false,
                    IsUsingYandex = this.chbYandex.IsChecked ?? false,
                    RestrictedUrls = this.restrictedUrls
                };

                switch (currentTab)
                {
                    case FinderType.MultipleText:
                        // Documents are searched one after another, and those already flagged
                        // IsChecked are skipped. Each gets its own SearchService held in the
                        // shared field, so a cancel reaches the one currently running.
                        foreach (var doc in multipleDocuments.Where(z => !z.IsChecked))
                        {
                            // Flagging the document selected is what lets currentDocument, and so
                            // UpdateProgress, resolve to it, provided no earlier document is also
                            // flagged.
                            doc.IsSelected = true;
                            searchService = new SearchService(doc, criteria);
                            searchService.DocumentChecked += (o, eh) =>
                            {
                                Console.WriteLine("Ok");
                            };                            
                            currentOperation = CurrentOperaton.FindPlagiarism;
                            searchService.ProgressChanged += (o, p) =>
                            {
                                var progress = (p as UpdateProgressEventArgs).progress;
                                // Progress is stored on the scanned document directly and then, on
                                // the UI thread, on whatever currentDocument resolves to.
                                doc.Result.CurrentProgress = progress;
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    UpdateProgress(progress);
                                }));
                            };
                            searchService.DocumentChecked += (o, p) => { };
                            try
                            {
                                await searchService.RunAsync();
                            }
                            catch (OperationCanceledException)
                            {
                                if (cancellationDialog != null)
                                    cancellationDialog.CloseAsync();
                                CurrentOperationChangedAsync(CurrentOperaton.SearchCancelled);
                                // This break leaves the foreach, so the remaining documents are
                                // not searched after a cancel.
                                break;
                            }
                            // Reached only on normal completion, so a cancelled document stays
                            // selected.
                            doc.IsSelected = false;
                        }
                        break;
                    case FinderType.TwoTexts:
                        // One CompareService handles the source against all targets at once.
                        compareService = new CompareService(sourceDocument, targetDocuments, criteria, FinderType.TwoTexts);
                        compareService.DocumentChecked += (o, eh) =>
                        {
                            Console.WriteLine("Ok");
                        };                        
                        currentOperation = CurrentOperaton.FindPlagiarism;
                        compareService.ProgressChanged += (o, p) =>
                        {
                            var progress = (p as UpdateProgressEventArgs).progress;
                            sourceDocument.Result.CurrentProgress = progress;
                            base.Dispatcher.Invoke(new Action(() =>
                            {
                                UpdateProgress(progress);
                            }));
                        };
                        try
                        {
                            await compareService.RunAsync();
                        }
                        catch (OperationCanceledException)
                        {
                            if (cancellationDialog != null)
                                cancellationDialog.CloseAsync();
                            CurrentOperationChangedAsync(CurrentOperaton.SearchCancelled);
                        }
                        break;
                    default:
                        return;
                }

                // After a cancel the field's source is cancelled, so only an uninterrupted run
                // reports completion.
                if (!cancellationTokenSource.IsCancellationRequested)
                {
                    CurrentOperationChangedAsync(CurrentOperaton.SearchCompleted);
                }
            }
            else
            {
                // A click on a checked toggle unchecks it. Setting it back to true keeps the
                // button pressed until CurrentOperationChangedAsync resets it.
                if (((ToggleButton)sender).IsChecked == false)
                {
                    ((ToggleButton)sender).IsChecked = true;

                    if (searchService != null)
                        searchService.CancelAsync();
                    if (compareService != null)
                        compareService.CancelAsync();

                    cancellationTokenSource.Cancel();

                    // This dialog cannot be dismissed by the user. It is closed by the catch
                    // blocks of the running invocation when the service throws
                    // OperationCanceledException.
                    cancellationDialog = await this.ShowProgressAsync("Please wait...", "Cancelling task. ");
                    cancellationDialog.SetCancelable(false);
                }
            }
            isHaveCheckedDocument = true;
        }

        /// <summary>
        /// Stores the new state, which makes the next Start click begin a scan again, resets the
        /// toggle and shows the outcome. On completion in search mode it also selects the last
        /// document so its result is shown.
        /// </summary>
        private async void CurrentOperationChangedAsync(CurrentOperaton op)
        {            
            currentOperation = op;
            switch (op)
            {
                case CurrentOperaton.SearchCompleted:
                    btnStart.ExecuteOnOwningThread(() =>
                    {
                        btnStart.IsChecked = false;
                    });
                    if (this.currentTab == FinderType.MultipleText)
                    { 
                        multipleDocuments.LastOrDefault().IsSelected = true;
                        OnPropertyChanged("currentDocument");
                    }
                    await ShowMessage("Search finished", dialogStyle: MessageDialogStyle.Affirmative);
                    break;
                case CurrentOperaton.SearchCancelled:
                    btnStart.IsChecked = false;
                    await this.ShowMessage("Search cancelled", dialogStyle: MessageDialogStyle.Affirmative);
                    break;
                default: break;
            }
            OnPropertyChanged("currentDocument");
        }
        #endregion

        #region Common methods

        /// <summary>
        /// Writes text into the text box of the current mode through ExecuteOnOwningThread.
        /// </summary>
        private void FillCurrentTextField(string text)
        {
            switch (this.currentTab)
            {
                case FinderType.MultipleText:
                    this.TextBoxMultiple.ExecuteOnOwningThread(() =>
                    {
                        this.TextBoxMultiple.Text = text;
                    });
                    break;
                case FinderType.TwoTexts:
                    this.TextBoxOneAnother.ExecuteOnOwningThread(() =>
                    {
                        this.TextBoxOneAnother.Text = text;
                    });
                    break;
                default: break;
            }
        }


        private void btnShowSettingsFlyOut_Click(object sender, RoutedEventArgs e)
        {
            settingsFlyout.IsOpen = true;
        }

        /// <summary>
        /// Opens a non-modal window with the current document's keywords, which come from an empty
        /// Document if nothing is selected.
        /// </summary>
        private void btnShowKeyWords_Click(object sender, RoutedEventArgs e)
        {
            if (this.currentDocument == null)
                return;
            var keysWindow = new KeyWordsWindow(this.currentDocument.KeyWords);
            keysWindow.Show();
        }

        /// <summary>
        /// The document comes from the DataContext of the clicked list-item button. Removing it
        /// makes the collection handler move the selection to a neighbour.
        /// </summary>
        private void btnRemoveDocumentFromList_Click(object sender, RoutedEventArgs e)
        {
            var doc = ((Button)sender).DataContext as Document;
            switch (this.currentTab)
            {
                case FinderType.MultipleText:
                    this.multipleDocuments.Remove(doc);
                    break;
                case FinderType.TwoTexts:
                    this.targetDocuments.Remove(doc);
                    break;
                default: break;
            }
        }

        /// <summary>
        /// The sender is the checked Document. The method builds its marked HTML, shows it in the
        /// browser of the mode that is active when the event arrives, autosaves a report if that
        /// setting is on, and finally flags the document IsMarked.
        /// </summary>
        private async void OnDocumentChecked(object o, EventArgs args)
        {
            var doc = o as Document;
            await this.MarkDuplicates(doc);
            var browser = this.currentTab == FinderType.MultipleText ? WbMultiple : WbOneAnother;
            browser.ExecuteOnOwningThread(() => browser.NavigateToString(doc.HtmlContent));
            if (Settings.Default.IsAutosaveReports)
            {
                await SaveReport(doc, Settings.Default.AutosaveReportFolder);
            }

            (o as Document).IsMarked = true;
        }

        #region reporting

        /// <summary>
        /// Fills the ResultsTemplate resource through String.Format with the marked text as {0},
        /// off the UI thread. Any literal braces in that template must be doubled for the format
        /// call to succeed.
        /// </summary>
        private async System.Threading.Tasks.Task MarkDuplicates(Document d)
        {
            await System.Threading.Tasks.Task.Run(() =>
            {
                var resultsTemplate = Properties.Resources.ResultsTemplate;
                var htmlMarkedDoc = GetMarkedHtmlText(d);
                d.HtmlContent = String.Format(resultsTemplate, htmlMarkedDoc);
            });
        }

        /// <summary>
        /// Turns the document text into HTML by wrapping matched shingles in spans whose class
        /// lists the numbered sources, such as 'res1 res3'. It walks the matched shingles in stored
        /// order and uses each one's position and sorted source list against its neighbours, with
        /// istag tracking an open span, to open a span, extend it across overlapping shingles with
        /// the same sources, close it, or wrap a lone shingle. Insertions use string.Replace on the
        /// shingle text, so every occurrence of that text in the document is changed.
        /// </summary>
        private string GetMarkedHtmlText(Document d)
        {
            string docContent = d.Content;
            Console.WriteLine("{0} - Generate marked result for doc: \"{1}\"", MethodBase.GetCurrentMethod().Name, d.Name);
            Stopwatch sw = Stopwatch.StartNew();
            var urlsWithNumbers = GetUrlsWithNumbers(d);
            // Only shingles with at least one match take part. The neighbour position comparisons
            // below assume this list is in ascending position order.
            List<Shingle> shingles = d.Shingles.Where(z => z.Result != null && z.Result.Count > 0).ToList();
            bool istag = false;
            for (int i = 0; i < shingles.Count; i++)
            {
                var result = shingles[i].Result;
                List<string> listRes = new List<string>();
                foreach (var res in result.Distinct())
                {
                    if (urlsWithNumbers.Select(z => z.Href).Contains(res.TargetEntityFullPath))
                    {
                        var num = urlsWithNumbers.Where(z => z.Href.Equals(res.TargetEntityFullPath)).FirstOrDefault();
                        // Each number carries a trailing space as a separator. For sources
                        // numbered 2 and 1 this gives "res2 ", "res1 ", which sort and join to
                        // "res1 res2 " and are trimmed to the class 'res1 res2'.
                        listRes.Add(String.Format("res{0} ", num.Number));
                    }
                }
                listRes = listRes.Distinct().ToList();
                // This is a string sort, so "res10 " comes before "res2 ".
                listRes.Sort();
                string resultStr = String.Join("", listRes.ToArray());

                // At the edges the bounds default to 0 for the previous shingle's end and to the
                // document length for the next shingle's start.
                int prevElementEndPos = i == 0 ? 0 : shingles[i - 1].PositionEnd;
                int curElementStartPos = shingles[i].PositionStart;

                int curElementEndPos = shingles[i].PositionEnd;
                int nextElementStartPos = i + 1 >= shingles.Count ? docContent.Length : shingles[i + 1].PositionStart;

                // The source lists are sorted so SequenceEqual compares sets of URLs regardless of
                // order. The lists are null where no neighbour exists.
                List<string> prevElementResults = i == 0 ? null : shingles[i - 1].Result.OrderBy(z => z.TargetEntityFullPath).Select(z => z.TargetEntityFullPath).ToList();
                List<string> curElementResults = shingles[i].Result.OrderBy(z => z.TargetEntityFullPath).Select(z => z.TargetEntityFullPath).ToList();
                List<string> nextElementResults = i+1>= shingles.Count? null : shingles[i + 1].Result.OrderBy(z => z.TargetEntityFullPath).Select(z => z.TargetEntityFullPath).ToList();

                // When the last shingle is reached with a span open, the span is closed at the end
                // of the text and the loop stops without wrapping that shingle separately.
                if ((i + 1 >= shingles.Count) & istag)
                {
                    docContent = docContent.Insert(docContent.Length, "</span>");
                    break;
                }

                // The first shingle, or any shingle with no span open, opens a span before its
                // text and leaves it open.
                if (i == 0 || !istag)
                {
                    docContent = docContent.Replace(shingles[i].OriginalText, String.Format("<span class='{0}'>{1}", resultStr.Trim(), shingles[i].OriginalText));
                    istag = true;
                    continue;
                }

                // Any shingle reaching this point has i greater than 0, i+1 below Count and istag
                // true, so both neighbour lists are non-null. Overlapping both neighbours with the
                // same sources continues the open span, for example when the previous shingle ends
                // at 50, this one spans 40 to 70 and the next starts at 60.
                if (prevElementEndPos > curElementStartPos && Enumerable.SequenceEqual(prevElementResults, curElementResults)
                    && curElementEndPos > nextElementStartPos && Enumerable.SequenceEqual(nextElementResults, curElementResults))
                    continue;

                if (prevElementEndPos > curElementStartPos && Enumerable.SequenceEqual(prevElementResults, curElementResults) 
                    && !Enumerable.SequenceEqual(nextElementResults, curElementResults))
                {
                    // If this shingle ends before the next starts, the span closes after this
                    // shingle's text. Otherwise the close is placed in front of the next shingle's
                    // text.
                    docContent = docContent.Replace((curElementEndPos < nextElementStartPos) ? shingles[i].OriginalText : shingles[i + 1].OriginalText,
                                                    String.Format("{0}</span>{1}",
                                                            (curElementEndPos < nextElementStartPos)? shingles[i].OriginalText: String.Empty,
                                                            (curElementEndPos < nextElementStartPos) ? String.Empty : shingles[i + 1].OriginalText));
                    //ends tag after the current element, or at the place of the next element where the two overlap
                    istag = false;
                    continue;
                }

                if (prevElementEndPos < curElementStartPos || !Enumerable.SequenceEqual(prevElementResults, curElementResults))
                {
                    // A new run of overlapping shingles with equal sources begins: any open span
                    // is closed first and a new one is opened before this shingle.
                    if (curElementEndPos > nextElementStartPos && Enumerable.SequenceEqual(nextElementResults, curElementResults))
                    {
                        docContent = docContent.Replace(shingles[i].OriginalText,
                                                        String.Format("{2}<span class='{0}'>{1}",
                                                            resultStr.Trim(),
                                                            shingles[i].OriginalText,
                                                            istag ? "</span>" : String.Empty));
                        istag = true;
                        continue;
                    }
                }
                // Any other shingle closes an open span and gets its own closed span. istag is
                // left as it was.
                docContent = docContent.Replace(shingles[i].OriginalText,
                                                String.Format("{2}<span class='{0}'>{1}</span>",
                                                    resultStr.Trim(),
                                                    shingles[i].OriginalText,
                                                    istag ? "</span>" : String.Empty));// otherwise just do a tag around
            }
            // Integer division gives whole seconds, so 1999 ms is logged as 1.
            Console.WriteLine("{0} - Generate marked result for doc: \"{1}\", time taken: {2}", MethodBase.GetCurrentMethod().Name, d.Name, sw.ElapsedMilliseconds/1000);

            return docContent;
        }

        /// <summary>
        /// Numbers each distinct source URL from 1 in order of first appearance across the matched
        /// shingles. Its percentage is the share of matched shingles that cite it, rounded to two
        /// decimals: with 8 matched shingles, a URL cited by 6 gets 75 and one cited by 2 gets 25.
        /// A shingle can cite several URLs, so the percentages can add up to more than 100.
        /// </summary>
        private List<UrlsWithPercentageData> GetUrlsWithNumbers(Document d)
        {
            List<UrlsWithPercentageData> urls = new List<UrlsWithPercentageData>();
            int cnt = 0;
            Dictionary<string, double> repeaters = new Dictionary<string, double>();

            var wordsWithResult = d.Shingles.Where(z => z.Result != null && z.Result.Count() > 0);
            foreach (var shr in wordsWithResult)
            {
                // Distinct makes a URL count at most once per shingle, even if several results in
                // that shingle point to it.
                foreach (var url in shr.Result.Select(z => z.TargetEntityFullPath).Distinct().ToList())
                {
                    try
                    {
                        if (!repeaters.ContainsKey(url))
                            repeaters.Add(url, 1);
                        else
                            repeaters[url] += 1;
                    }
                    catch
                    { }
                }
            }

            // total is positive whenever any URL was counted, so the division below never divides
            // by zero. With no matches the pairs list is simply empty.
            int total = wordsWithResult.Count();
            var pairs = repeaters.Select(z => new KeyValuePair<string, double>(z.Key, Math.Round((z.Value / total * 100), 2))).ToList();

            var wordsWithResultSearchResults = d.Shingles.Where(z => z.Result != null && z.Result.Count > 0).Select(z => z.Result).ToList();

            foreach (var list in wordsWithResultSearchResults)
            {
                var occurences = list.Select(z => z.TargetEntityFullPath).Distinct();
                foreach (string occur in occurences)
                {
                    var url = occur;

                    if (!urls.Select(z => z.Href).Contains(url))
                    {
                        cnt += 1;
                        double percentage = pairs.Where(z => z.Key.Equals(url)).Select(z => z.Value).FirstOrDefault();
                        urls.Add(new UrlsWithPercentageData { Href = url, Name = url, Number = cnt, Percentage = percentage });
                    }
                }
            }

            return urls;
        }


        #endregion
        #endregion

        #region Other code

        /// <summary>
        /// Sets the accent colour scheme on the window's dialog options, then shows a dialog under
        /// the application title. The result lets Window_Closing read which button was pressed.
        /// </summary>
        public async Task<MessageDialogResult> ShowMessage(string message, MessageDialogStyle dialogStyle)
        {
            MetroDialogOptions.ColorScheme = MetroDialogColorScheme.Accented;
            return await this.ShowMessageAsync("Plagiarism Finder", message, dialogStyle, MetroDialogOptions);
        }

        /// <summary>
        /// Maps the selected tab's name to a mode. Assigning currentTab rebinds the lists through
        /// CurrentTabChanged, and the panels and labels are then switched to match. An unknown tab
        /// name leaves the mode unchanged, but the flyout still opens.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var tabCtrl = sender as TabControl;

            if (tabCtrl.SelectedItem == null)
                return;
            switch ((tabCtrl.SelectedItem as TabItem).Name)
            {
                
                case "tiMultiple":
                    this.currentTab = FinderType.MultipleText;
                    this.tbFlyoutTitle.Text = "Search for plagiarism online.";
                    this.spSingleText.Visibility = Visibility.Collapsed;
                    this.spMultipleTexts.Visibility = Visibility.Visible;
                    this.btnSelectMultipleFiles.Content = "Select source";
                    this.spCheckEngines.Visibility = Visibility.Visible;
                    break;
                case "tiOneAnother":
                    this.currentTab = FinderType.TwoTexts;
                    this.tbFlyoutTitle.Text = "Compare text similarity.";
                    this.spSingleText.Visibility = Visibility.Visible;
                    // In comparison mode both panels stay visible, one for the source and one for
                    // the targets, while the search-engine choices are hidden.
                    this.spMultipleTexts.Visibility = Visibility.Visible;
                    this.btnSelectMultipleFiles.Content = "Select target";
                    this.spCheckEngines.Visibility = Visibility.Collapsed;
                    break;
                default: break;
            }

            settingsFlyout.IsOpen = true;
        }

        private void btnShowReport_Click(object sender, RoutedEventArgs e)
        {

            // Uses currentDocument, which falls back to an empty Document when nothing is loaded.
            var win = new ReportWindow(this.currentDocument);
            win.Show();
        }

        private async void btnSaveReport_Click(object sender, RoutedEventArgs e)
        {
            await SaveReport(this.currentDocument);
        }

        /// <summary>
        /// Builds the report on a worker thread from the ReportTemplate resource, with placeholders
        /// {0} name, {1} time, {2} word count, {3} match percentage, {4} marked text, {5} source
        /// list and {6} version label. Without a path it asks for a file, and with one it writes a
        /// timestamped file into that folder. Errors are shown through the dispatcher.
        /// </summary>
        private async System.Threading.Tasks.Task SaveReport(Document doc, string path = null)
        {
            await System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    var resultHtm = Properties.Resources.ReportTemplate;
                    var htmlMarkedDoc = GetMarkedHtmlText(doc);
                    StringBuilder sb = new StringBuilder();

                    var urlsWithNumbers = GetUrlsWithNumbers(doc);

                    if (urlsWithNumbers != null)
                    {
                        // The sources are listed by descending percentage. Each row's class "resN"
                        // matches the span classes in the marked text.
                        foreach (var url in urlsWithNumbers.OrderByDescending(z=>z.Percentage))
                        {
                            string urlTemplate = "<div class='{0}'><span class='percentage'>{1}%</span><span class='plag-source-name' title='{2}'>{3}</span><a class='plag-source-link' title='{2}' target='_blank' href='{2}'></a></div>";
                            var href = currentTab == FinderType.TwoTexts ? String.Format("file:///{0}", url.Href) : url.Href;
                            // The percentage is rounded to a whole number here, so 66.67 shows as
                            // 67.
                            var str = String.Format(urlTemplate, String.Format("res{0}", url.Number), Math.Round(url.Percentage, 0), href, currentTab == FinderType.TwoTexts ? System.IO.Path.GetFileName(url.Href) : url.Href);
                            sb.AppendLine(str);
                        }
                    }
                    var urlStr = sb.ToString();
                    // The "G" format gives the general date and long time in the current culture.
                    var time = DateTime.Now.ToString("G");
                    var version = (Application.Current as App).LicensingData.ProductID == (int)VersionType.DEMO ? "You are using DEMO" : ((Fenvinia.Enums.VersionType)(Application.Current as App).LicensingData.ProductID).ToString();
                    var html = String.Format(resultHtm, doc.Name, time, doc.WordsCount, doc.Result.PlagiarismPercentage, htmlMarkedDoc, urlStr, version);

                    if (path == null)
                    {
                        SaveFileDialog dlg = new SaveFileDialog();
                        dlg.FileName = String.Format("PlagiarismFinderReport - {0}", Path.GetFileNameWithoutExtension(doc.Name));
                        dlg.DefaultExt = ".html";
                        dlg.Filter = "HTML document (.html)|*.html";

                        // The dialog is shown on the UI thread through Dispatcher.Invoke, since
                        // this code runs on a worker thread.
                        var result = Dispatcher.Invoke(() => dlg.ShowDialog());

                        // A cancelled dialog returns from the task without writing anything.
                        if (result == true)
                            path = dlg.FileName;
                        else
                            return;

                    }
                    else
                        path += String.Format("\\PlagiarismFinderReport - {0}_{1}-{2}-{3}-{4}.html", Path.GetFileNameWithoutExtension(doc.Name), DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second, DateTime.Now.Millisecond);

                    File.WriteAllText(path, html);
                }
                catch (Exception e)
                {
                    // The error dialog is queued on the UI thread without being awaited, because
                    // the catch runs on the worker thread.
                    Dispatcher.InvokeAsync(() => ShowMessage(string.Format("Error saving report: {0}", e.Message), dialogStyle: MessageDialogStyle.Affirmative));
                }
            });
        }

        private void btnGeneralSettings_Click(object sender, RoutedEventArgs e)
        {
            Window setWin = new SettingsWindow();
            setWin.Owner = this;
            setWin.ShowDialog();
        }

        /// <summary>
        /// Unlike the start-up licence check, a failed or dismissed activation here only shows a
        /// message and leaves the window open.
        /// </summary>
        private async void btnActivate_Click(object sender, RoutedEventArgs e)
        {
            var form = new Activation();
            form.Owner = this;
            form.ShowDialog();
            if (form.DialogResult.HasValue && form.DialogResult.Value)
            {
                await ShowMessage(String.Format("Application successfully activated"), dialogStyle: MessageDialogStyle.Affirmative);
            }
            else
            {
                await ShowMessage(String.Format("Activation failed"), dialogStyle: MessageDialogStyle.Affirmative);
            }
        }

        /// <summary>
        /// Runs the blocking connectivity probe. If it succeeds, it starts CheckLicense without
        /// awaiting it. If it fails, it reports the problem and suppresses the closing-time update
        /// prompt.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            IsInternetConectionAvailable = IsInternetConnection();
            if (!IsInternetConectionAvailable)
            {
                await ShowMessage("Licensing server is not available. Please check your internet connection.", dialogStyle: MessageDialogStyle.Affirmative);
                isAlreadyAskedAboutUpdate = true;
            }
            else
            {
                CheckLicense();
            }
        }

        /// <summary>
        /// Offers an update only when auto-update is on, the prompt has not been handled yet, a
        /// connection is available and a newer version exists. e.Cancel must be set before the
        /// first await, because once the handler awaits, closing continues with whatever value
        /// e.Cancel has. The flag is set first so the later Close calls pass straight through.
        /// </summary>
        private async void Window_Closing(object sender, CancelEventArgs e)
        {
            if (Settings.Default.IsAutoUpdate && !isAlreadyAskedAboutUpdate)
            {
                if (IsInternetConectionAvailable)
                {
                    if (isNewVersionAvailable())
                    {
                        isAlreadyAskedAboutUpdate = true;
                        e.Cancel = true;
                        var res = await ShowMessage("There is a new version available. Do you want to update Plagiarism Finder now?", dialogStyle: MessageDialogStyle.AffirmativeAndNegative);
                        // Declining closes the window without updating. Otherwise the installer is
                        // downloaded and launched before the window closes.
                        if (res == MessageDialogResult.Negative)
                            this.Close();
                        else
                        {
                            await UpdateVersion();
                            this.Close();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when the fetched text is non-empty, differs from the stored version,
        /// parses as a Version and is higher. For example, "2.1.0" against a stored "2.0.5" gives
        /// true, and "2.0.5" against "2.1.0" gives false. Version.Parse throws if the stored
        /// version text is not a valid version.
        /// </summary>
        private bool isNewVersionAvailable()
        {
            var check = GetNewVersion();
            if (String.IsNullOrEmpty(check))
                return false;

            if (check.Equals(RegistryUtils.GetCurrentVersion()))
                return false;

            Version available;
            if (!Version.TryParse(check, out available))
                return false;

            if (Version.Parse(RegistryUtils.GetCurrentVersion()) >= available)
                return false;
            return true;
        }


        private string GetNewVersion()
        {
            // Returns the fetched text unchanged. isNewVersionAvailable does all the parsing.
            return WebUtils.GetTextFromUrl("https://vendor.example/licenses/checknewversion.ashx");
        }

        private async void btnSupport_Click(object sender, RoutedEventArgs e)
        {
            Support win = new Support();
            win.Owner = this;
            win.ShowDialog();
            // Only an OK result from the support form shows the confirmation.
            if (win.DialogResult.HasValue)
            {
                if (win.DialogResult.Value)
                {
                    await ShowMessage(String.Format("Message sent. You will receive a reply within 24 hours."), dialogStyle: MessageDialogStyle.Affirmative);
                }
            }
        }

        private void btnTwitter_Click(object sender, RoutedEventArgs e)
        {
            // Process.Start with a URL hands it to the shell, which opens the default browser.
            System.Diagnostics.Process.Start("https://twitter.com/ExampleVendor");
        }

        private void btnGoogle_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://plus.google.com/+ExampleVendor/posts");
        }

        private void btnFacebook_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://www.facebook.com/ExampleVendor");
        }
        #endregion
    }
}
