/*
 * Runs the desktop tool that issues and manages software license keys. The constructor loads
 * licensable, non-deprecated products from the registration data layer into a product/version
 * tree, wires the controls, and starts a 30-minute refresh timer. On the key tab,
 * performLicenseKeyGenerationChecks validates the inputs and fills shared fields (emailAddresses,
 * selectedSoftwareItem, emailResult, failedToSend). A worker task then builds an ALicenseGenerator
 * from the form values, creates keys, optionally links them in ZOHO or mails them, and reports
 * each step through update, which marshals onto the UI thread and re-enables the UI after the last
 * step. Other tabs turn encrypted activation files into license files, and browse, edit, export or
 * link registrations in a grid whose column choice is saved and restored.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net.Mail;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using AutoUpdater;
using TELVOTRORegistrationUtil;
using CryptoStream_NS;
using EncryptionFramework;
using EnvironmentVariables;
using GuiTemplates;
using LicenseNS;
using PropertiesManagerNS.GUIElements;
using ReaderInterface;
using RegistrationDataLayer;
using Telerik.WinControls;
using Telerik.WinControls.Data;
using Telerik.WinControls.Themes;
using Telerik.WinControls.UI;

namespace LicenseManager {
    /// <summary>
    /// Main window built on UpdateableMainForm; the protected overrides below supply the identity,
    /// version and update-check setting that the updater base class asks for.
    /// </summary>
    public class LicenseManagerForm : UpdateableMainForm {
        /// <summary>
        /// Exposes the one static LicenseService client, so buildLicenseGenerator and any caller
        /// outside the form share the same service instance.
        /// </summary>
        public static RegistrationService.LicenseService LicenseClient { get { return licenseClient; } }

        /// <summary>
        /// Set by the constructor, so it points at the most recently constructed form.
        /// </summary>
        public static LicenseManagerForm Instance = null;

        /// <summary>
        /// Controls the visibility of terminalDate and licenseDateRadioButton. While it is false,
        /// the date-based annual option stays hidden, so keys are built from a day count.
        /// </summary>
        public static readonly bool ALLOW_FINAL_DATE_LICENSES = false;
        /// <summary>
        /// These header texts are also the keys that dataGrid_CommandCellClick matches on, so
        /// renaming one changes both the visible header and which action the button runs.
        /// </summary>
        private static readonly string REMOVE_COLUMN_NAME = "Remove From DB";
        private static readonly string ZOHO_LINK_COLUMN_NAME = "Link with ZOHO";
        private static readonly string INVALIDATE_COLUMN_NAME = "Invalidate";
        /// <summary>
        /// Written into licenseKey when the generator returns null, so the progress log prints this
        /// text instead of the previous key.
        /// </summary>
        private static readonly string NO_KEY_ISSUED = "No key was issued for this address!";

        /// <summary>
        /// Fallback used when the literal "[SERIAL]" is absent. Without RegexOptions.Singleline the
        /// dot skips newlines, so a match stays on one line. Greedy .* makes it start at the first
        /// '[' and end at the last ']' on that line: in "[a] key: [SERIAL ]" the whole span is
        /// matched and later replaced.
        /// </summary>
        private static Regex serialRegex = new Regex(@"\[.*SERIAL.*\]", RegexOptions.Compiled);
        /// <summary>
        /// Same pattern for the installer placeholder, used by replaceDownloadTag when neither
        /// literal form is present.
        /// </summary>
        private static Regex downloadLinkRegex = new Regex(@"\[.*INSTALLER.*\]", RegexOptions.Compiled);

        /// <summary>
        /// Caching data-access singleton. Every product, registration and release read and write in
        /// this form goes through it; a true flag on its calls asks for fresh data instead of
        /// cached data.
        /// </summary>
        private RegDbDAO_LocalCacheWrapper dao = RegDbDAO_LocalCacheWrapper.Instance;
        private RegistrationService.BGSRegistrationService registrationClient = new RegistrationService.BGSRegistrationService();
        private static RegistrationService.LicenseService licenseClient = new RegistrationService.LicenseService();
        /// <summary>
        /// Re-entrancy guard. Changing a radio's CheckState inside Radio_CheckStateChanged raises
        /// the same event again, and IsPerpetualAndReset sets it so that clearing both radios does
        /// not run setDefaultDurations.
        /// </summary>
        private bool disableRadioUpdate = false;

        /// <summary>
        /// Settings panel placed on the "Settings" page, which the constructor adds to tabControl1.
        /// </summary>
        private PropertiesProfilePanel properties = new PropertiesProfilePanel(new PropertiesManagerNS.AbstractPropertiesProfile[] { LicenseManagerProperties.getInstance() }, SoftwareVersionType.Unknown, false, false, false);
        /// <summary>
        /// Windows Forms timer, so timer_Tick runs on the UI thread and can touch the grid
        /// directly.
        /// </summary>
        private Timer timer = new Timer();
        /// <summary>
        /// Read-only viewer for the decrypted text of a deactivation file chosen on the
        /// license-file tab.
        /// </summary>
        private RadTextBox encryptedFileViewer = new RadTextBox();

        /// <summary>
        /// Autocomplete source for emailBox, loaded from the database; addEmail_Click adds each
        /// accepted address, and the set ignores duplicates.
        /// </summary>
        private HashSet<string> allEmailAdresses;
        /// <summary>
        /// Stays true until the first updateRegistrationDB call has restored the column layout;
        /// saveUserSelectedColumns does nothing while it is true.
        /// </summary>
        private bool firstTimeSetup = true;
        /// <summary>
        /// Set by performLicenseKeyGenerationChecks on the UI thread. threadGenerate reads it to
        /// decide whether to mail, and update reads it to print "Yes" or "No".
        /// </summary>
        private DialogResult emailResult;
        private SoftwareItem selectedSoftwareItem;
        /// <summary>
        /// Cleared at the start of each run and filled by sendLicenseEmail after three failed
        /// attempts; update writes it to a file and reloads the address list from it.
        /// </summary>
        private List<LicenseInfo> failedToSend = new List<LicenseInfo>();
        /// <summary>
        /// Most recent key, shared between the worker, sendLicenseEmail and update. threadGenerate
        /// must set it before mailing and before logging, because both read this field rather than
        /// a parameter.
        /// </summary>
        private string licenseKey;
        /// <summary>
        /// Snapshot of the address list taken by performLicenseKeyGenerationChecks, so
        /// threadGenerate iterates a fixed array instead of the live list box.
        /// </summary>
        private string[] emailAddresses;

        /// <summary>
        /// Created here, not in the designer block. Field initializers run before the constructor
        /// body, so these controls already exist when InitializeComponent puts them on
        /// licenseTypeGroupBox.
        /// </summary>
        private RadRadioButton licenseDurationRadioButton = new RadRadioButton();
        private RadRadioButton licenseDateRadioButton = new RadRadioButton();
        /// <summary>
        /// Covers the template preview when the chosen HTML has no serial placeholder. Its Visible
        /// flag also decides whether performLicenseKeyGenerationChecks may offer automatic mailing.
        /// </summary>
        private RadLabel emailInvalidOverlayLabel = new RadLabel();
        private RadLabel nrLicensesLabel = new RadLabel();
        private RadTextBox nrOfLicensesTextBox = new RadTextBox();

        private LicenseManager.Perspectives.UsageStatisticsPanel statsPanel = new LicenseManager.Perspectives.UsageStatisticsPanel();
        private LicenseManager.Perspectives.EmailEditorPanel emailPanel = new LicenseManager.Perspectives.EmailEditorPanel();

        /// <summary>
        /// Leaf node for one product version in the software tree. It carries everything key
        /// generation and mailing need: product id, reply folder and address, external name, latest
        /// installer URL and default annual duration.
        /// </summary>
        public class SoftwareItem : RadTreeNode {
            public readonly string id;
            public readonly string product;
            public readonly string version;
            public readonly string replyEmailAddress;
            public readonly string emailPW;
            public readonly string replyEmailPath;
            public readonly string externalName;
            public readonly string latestUpdateVersion;
            public readonly string latestUpdateURL;
            /// <summary>
            /// Day count that setDefaultDurations puts into terminalDuration when the annual type
            /// is chosen.
            /// </summary>
            public readonly int defaultDurationInDays;

            public SoftwareItem(string product, string version, string displayName, string id, string replyEmailPath, string email, string emailPW, string externalName, string latestUpdateVersion, string latestUpdateURL, int defaultDurationInDays) {
                this.id = id;
                this.product = product;
                this.version = version;
                replyEmailAddress = email;
                this.replyEmailPath = replyEmailPath;
                this.emailPW = emailPW;
                // Display name shown in the tree; ToString is used for the mail subject instead.
                Text = displayName;
                this.externalName = externalName;
                this.latestUpdateVersion = latestUpdateVersion;
                this.latestUpdateURL = latestUpdateURL;
                this.defaultDurationInDays = defaultDurationInDays;
            }

            /// <summary>
            /// Joins product and external name; product "Viewer" with external name "Pro" gives
            /// "Viewer Pro", which sendLicenseEmail turns into the subject "Viewer Pro License
            /// Key".
            /// </summary>
            public override string ToString() {
                return product + " " + externalName;
            }
        }

        /// <summary>
        /// Parent node grouping the versions of one product. Handlers test for SoftwareItem, so
        /// selecting one of these nodes is ignored.
        /// </summary>
        public class ProductTreeNode : RadTreeNode {
            public ProductTreeNode(string name) : base(name) { }

            public override string ToString() {
                return Text;
            }
        }

        public class CustomAutoCompleteSuggestHelper : AutoCompleteSuggestHelper {

            public CustomAutoCompleteSuggestHelper(RadDropDownListElement owner)
                : base(owner) {
            }

            protected override bool DefaultFilter(RadListDataItem item) {
                return item.Text.ToLower().Contains(Filter.ToLower());
            }

            public override void AutoComplete(KeyPressEventArgs e) {
                base.AutoComplete(e);
            }
        }

        /// <summary>
        /// Template entry whose visible text is only the file name, while FilePath keeps the full
        /// path for reading the HTML.
        /// </summary>
        public class ResponseEmailItem : RadListDataItem {
            public readonly string FilePath;
            public ResponseEmailItem(string path) {
                FileInfo info = new FileInfo(path);
                Text = info.Name;
                FilePath = path;
            }
        }

        /// <summary>
        /// InitializeComponent must run first because every following line configures controls it
        /// creates. The product tree is filled before the combo's handlers are attached, and the
        /// column buttons are added before any data is bound.
        /// </summary>
        public LicenseManagerForm() {
            InitializeComponent();
            RadPageViewPage propertiesPage = new RadPageViewPage();
            Instance = this;
            properties.Dock = DockStyle.Fill;
            propertiesPage.Text = "Settings";
            propertiesPage.Controls.Add(properties);
            tabControl1.Controls.Add(propertiesPage);

            ThemeResolutionService.ApplicationThemeName = metroTheme.ThemeName;
            // 1000 ms × 30 × 60 = 1,800,000 ms, so every 30 minutes timer_Tick forces a full
            // reload of the registration grid.
            timer.Interval = 1000 * 30 * 60;
            timer.Tick += new EventHandler(timer_Tick);
            ((RadPageViewStripElement)tabControl1.ViewElement).StripButtons = ~StripViewButtons.None;

            try {
                // Only products that require a license and are not deprecated get a tree entry and
                // a reply-template folder.
                Product[] products = dao.getAllProducts();
                Dictionary<string, ProductTreeNode> productNodes = new Dictionary<string, ProductTreeNode>();
                foreach (Product prod in products) {
                    if (prod.RequiresLicense && !prod.IsDeprecated) {
                        // One template folder per product name and version type. It is created
                        // when missing, because softwareCombo_SelectedIndexChanged calls
                        // Directory.GetFiles on it, which throws for a missing directory.
                        string path = LicenseManagerProperties.getInstance().getReplayEmailFolder() + "/" + prod.ProductName + " " + prod.SoftwareVersionType;
                        if (!Directory.Exists(path)) {
                            Directory.CreateDirectory(path);
                        }
                        // Groups versions under one parent per ProductName: two rows "Viewer"/A
                        // and "Viewer"/B produce one "Viewer" node with two SoftwareItem children.
                        if (!productNodes.ContainsKey(prod.ProductName)) {
                            productNodes[prod.ProductName] = new ProductTreeNode(prod.ProductName);
                            productNodes[prod.ProductName].Image = IconHandler.getIconFromResourceAsImage(prod.ProductName, 20);
                            softwareCombo.Nodes.Add(productNodes[prod.ProductName]);
                        }
                        productNodes[prod.ProductName].Nodes.Add(new SoftwareItem(prod.ProductName, prod.SoftwareVersionType, prod.DisplayName, prod.ProductID, path, prod.ReplyAddress,
                            "EMAIL_PASSWORD_PLACEHOLDER", prod.ExternelName, prod.LatestVersion, prod.UpdateURL, prod.DefaultDurationInDays));
                    }
                }
            }
            catch (Exception ex) {
                // A load failure is only reported; the form keeps running with whatever nodes were
                // added before the exception.
                RadMessageBox.Show("Products could not be loaded from the database:\n" + ex.Message, "Error", MessageBoxButtons.OK, RadMessageIcon.Error);
            }

            softwareCombo.DropDownStyle = RadDropDownStyle.DropDownList;
            // The index is set before the SelectedIndexChanged handler is attached, so this
            // initial selection loads no templates and selectedSoftwareItem stays null until the
            // user picks a version.
            softwareCombo.SelectedIndex = 0;
            softwareCombo.SelectedIndexChanged += new Telerik.WinControls.UI.Data.PositionChangedEventHandler(softwareCombo_SelectedIndexChanged);
            // Both paths are only filled through the browse dialogs, keeping them valid
            // file-dialog results.
            regFileDestTextBox.ReadOnly = true;
            licenseFileTextBox.ReadOnly = true;
            emailBox.Focus();

            this.tabControl1.SelectedPageChanged += new EventHandler(tabControl1_SelectedPageChanged);
            this.refreshButton.Click += new EventHandler(refreshButton_Click);
            this.dataGrid.CellValueChanged += new GridViewCellEventHandler(dataGrid_CellValueChanged);
            dataGrid.AllowAddNewRow = false;
            dataGrid.EnableAlternatingRowColor = true;
            dataGrid.AllowSearchRow = true;
            dataGrid.SearchRowPosition = SystemRowPosition.Bottom;
            generateUSBKey.Click += new EventHandler(GenerateUSBKey_Click);


            // The remove button column starts hidden but can be switched on from the column
            // chooser; invalidate and ZOHO buttons are visible from the start.
            GridViewCommandColumn remove = new GridViewCommandColumn();
            dataGrid.MasterTemplate.Columns.Add(remove);
            remove.HeaderText = REMOVE_COLUMN_NAME;
            remove.UseDefaultText = true;
            remove.DefaultText = "Remove";
            remove.IsVisible = false;
            remove.VisibleInColumnChooser = true;

            GridViewCommandColumn invalidate = new GridViewCommandColumn();
            dataGrid.MasterTemplate.Columns.Add(invalidate);
            invalidate.HeaderText = INVALIDATE_COLUMN_NAME;
            invalidate.UseDefaultText = true;
            invalidate.DefaultText = "Invalidate";

            GridViewCommandColumn updateZoho = new GridViewCommandColumn();
            dataGrid.MasterTemplate.Columns.Add(updateZoho);
            updateZoho.HeaderText = ZOHO_LINK_COLUMN_NAME;
            updateZoho.UseDefaultText = true;
            updateZoho.DefaultText = "ZOHO";

            // These two radios choose between a day count and a fixed terminal date for annual
            // licenses.
            licenseDateRadioButton.CheckStateChanged += new EventHandler(LicenseDateRadioButton_CheckStateChanged);
            licenseDurationRadioButton.CheckStateChanged += new EventHandler(LicenseDurationRadioButton_CheckStateChanged);

            dataGrid.CommandCellClick += new CommandCellClickEventHandler(dataGrid_CommandCellClick);
            dataGrid.GroupSummaryEvaluate += new GroupSummaryEvaluateEventHandler(dataGrid_GroupSummaryEvaluate);

            licenseTextBox.Multiline = true;
            licenseTextBox.ReadOnly = true;
            licenseTextBox.BackColor = Color.White;
            emailBox.KeyDown += new KeyEventHandler(emailBox_KeyDown);
            emailListBox.KeyDown += new KeyEventHandler(emailListBox_KeyDown);

            ResizeEnd += new EventHandler(LicenseManagerForm_ResizeEnd);
            exportButton.Click += new EventHandler(exportButton_Click);
            linkAllWithZoho.Click += new EventHandler(LinkAllWithZoho_Click);

            this.Icon = Properties.Resources.LicenseManager;
            this.WindowState = FormWindowState.Maximized;
            timer.Start();
            Shown += new EventHandler(LicenseManagerForm_Shown);

            // Both license-type radios share one handler, which also resets the duration defaults.
            perpetualLicenseRadio.CheckStateChanged += Radio_CheckStateChanged;
            annualLicenseRadio.CheckStateChanged += Radio_CheckStateChanged;

            updateEndDate.Format = DateTimePickerFormat.Custom;
            updateEndDate.CustomFormat = "yyyy-MM-dd";
            terminalDate.Format = DateTimePickerFormat.Custom;
            terminalDate.CustomFormat = "yyyy-MM-dd";

            // Loads the known addresses once at startup; later additions go into the same set
            // through addEmail_Click.
            allEmailAdresses = dao.getAllEmailAdresses();
            emailBox.AutoCompleteDataSource = allEmailAdresses;
            // Default end of the update period for perpetual licenses is one year ahead.
            updateEndDate.Value = DateTime.Now.AddDays(365);

            EnableTextBox(terminalDuration, false);
            EnableTextBox(updateEndDate, false);
            EnableTextBox(nrOfLicensesTextBox, true);
            nrOfLicensesTextBox.TextBoxElement.Border.Width = 1;
            terminalDuration.TextBoxElement.Border.Width = 1;
            emailBox.AutoCompleteMode = AutoCompleteMode.Suggest;
            emailBox.DropDownListElement.AutoCompleteSuggest = new CustomAutoCompleteSuggestHelper(emailBox.DropDownListElement);

            // Starts with neither license type checked, so the user must pick one; the returned
            // flag is not needed here.
            IsPerpetualAndReset();



            //License file generation tab
            RadButton browseEncryptedFileButton = new RadButton();
            // This button and the viewer are placed on the license-file tab in code rather than in
            // InitializeComponent.
            browseEncryptedFileButton.Text = "Browse Encrypted File...";
            browseEncryptedFileButton.Location = new Point(20, 140);
            browseEncryptedFileButton.Click += new EventHandler(BrowseEncryptedFileButton_Click);
            browseEncryptedFileButton.Size = new Size(180, 25);

            // Default terminal date 30 days ahead; setDefaultDurations overwrites it once a type
            // and a product are chosen.
            terminalDate.Value = DateTime.Now.AddDays(30);
            terminalDate.Text = terminalDate.Value.ToString("yyyy MM dd");
            terminalDate.Visible = LicenseManagerForm.ALLOW_FINAL_DATE_LICENSES;
            licenseDateRadioButton.Visible = LicenseManagerForm.ALLOW_FINAL_DATE_LICENSES;

            encryptedFileViewer.WordWrap = true;
            encryptedFileViewer.Multiline = true;
            encryptedFileViewer.ReadOnly = true;
            encryptedFileViewer.Location = new Point(20, 180);
            // Width is taken at construction time; the right anchor then keeps the same right
            // margin as the window resizes.
            encryptedFileViewer.Size = new Size(Width - 60, 120);
            encryptedFileViewer.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right);
            tabPage2.Controls.Add(encryptedFileViewer);
            tabPage2.Controls.Add(browseEncryptedFileButton);
            // Saves the visible grid columns when the window closes.
            FormClosing += new System.Windows.Forms.FormClosingEventHandler(LicenseManagerForm_FormClosing);

        }

        /// <summary>
        /// Reads the user setting that decides whether the updater checks at startup.
        /// </summary>
        protected override bool doCheckForUpdatesOnStartup() {
            return LicenseManagerProperties.getInstance().showUpdateMessage.get();
        }

        /// <summary>
        /// Returns no key; this tool reports none of its own to the updater.
        /// </summary>
        protected override string getLicenseKey() {
            return null;
        }

        protected override string getSoftwareID() {
            // Identifier under which the updater looks up this application.
            return "LICENSE_MANAGER_SOFTWARE_ID_PLACEHOLDER";
        }

        protected override string getMainExecutableVersion() {
            string version = Assembly.GetEntryAssembly().GetName().Version.ToString();
            version = version.Substring(0, version.LastIndexOf('.'));
            return version;
        }

        protected override SoftwareVersionType getSoftwareVersion() {
            return SoftwareVersionType.VisualStudioNET;
        }

        protected override string getSimpleSoftwareName() {
            return "License Manager";
        }

        protected override void setUpdateOnStartupChange(bool checkForUpdates) {
            // Stores the user's startup-update choice in the same setting that
            // doCheckForUpdatesOnStartup reads.
            LicenseManagerProperties.getInstance().showUpdateMessage.set(checkForUpdates);
        }

        private void LicenseManagerForm_FormClosing(object sender, FormClosingEventArgs e) {
            saveUserSelectedColumns();
        }

        /// <summary>
        /// Collects the grid's current child rows, asks for confirmation with a count such as "3
        /// selected licenses", and links them on a long-running task, so the UI stays responsive
        /// while ZOHO calls run.
        /// </summary>
        private void LinkAllWithZoho_Click(object sender, EventArgs e) {
            List<LicenseInfo> allVisible = new List<LicenseInfo>();
            foreach (GridViewRowInfo gridRowInfo in this.dataGrid.ChildRows) {
                allVisible.Add((LicenseInfo)gridRowInfo.DataBoundItem);
            }
            if (allVisible.Count > 0) {
                ZohoConnectionForm zohoForm = new ZohoConnectionForm();
                zohoForm.Icon = Icon;
                zohoForm.Message = "Do you want to connect the currently " + allVisible.Count.ToFormattedString() + " selected " + EnvironmentVariables.Util.CheckPlural(allVisible.Count, "license ", "licenses ") + "to ZOHO CRM?";
                if (zohoForm.ShowDialog(this) == DialogResult.Yes) {
                    // The buttons are hidden before the task starts, so the bulk link cannot be
                    // started twice or overlap an export or a refresh.
                    setProgressBarRunning(true);
                    this.Cursor = Cursors.AppStarting;
                    Task.Factory.StartNew(() => {
                        threadConnectToZoho(allVisible);
                    }, TaskCreationOptions.LongRunning | TaskCreationOptions.AttachedToParent);
                }
            }
        }

        /// <summary>
        /// Runs on the worker task. It links each license in turn with fullySyncCall true and
        /// reports progress after each one: for three licenses the bar shows 0 / 3, 1 / 3, 2 / 3
        /// and 3 / 3. It then restores the buttons.
        /// </summary>
        private void threadConnectToZoho(List<LicenseInfo> licenses) {
            int i = 0;
            updateProgress(i, licenses.Count);

            foreach (LicenseInfo info in licenses) {
                linkExistingLicenseWithZOHO(info, true);
                updateProgress(++i, licenses.Count);
            }
            setProgressBarRunning(false);
        }

        /// <summary>
        /// Callable from any thread: off the UI thread it re-invokes itself through Invoke and
        /// blocks until the bar is updated.
        /// </summary>
        private void updateProgress(int i, int from) {
            if (InvokeRequired) {
                Invoke(new Action<int, int>(updateProgress), i, from);
            } else {
                progressBar.Maximum = from;
                progressBar.Value1 = i;
                progressBar.Text = i.ToFormattedString() + " / " + from.ToFormattedString();
            }
        }

        /// <summary>
        /// Swaps the grid buttons for the progress bar while work runs. On completion it refreshes
        /// the grid, so the new ZOHO flags show, and restores the cursor set by
        /// LinkAllWithZoho_Click.
        /// </summary>
        private void setProgressBarRunning(bool inProgress) {
            if (InvokeRequired) {
                Invoke(new Action<bool>(setProgressBarRunning), inProgress);
            } else {
                linkAllWithZoho.Visible = !inProgress;
                exportButton.Visible = !inProgress;
                refreshButton.Visible = !inProgress;
                progressBar.Visible = inProgress;
                if (!inProgress) {
                    dataGrid.Refresh();
                    this.Cursor = Cursors.Default;
                }
            }
        }

        /// <summary>
        /// Enables the day-count box for this mode and re-applies the combined rules in
        /// updateCheckBoxStates.
        /// </summary>
        private void LicenseDurationRadioButton_CheckStateChanged(object sender, EventArgs e) {
            terminalDuration.Enabled = licenseDurationRadioButton.IsChecked;
            updateCheckBoxStates();
        }

        private void LicenseDateRadioButton_CheckStateChanged(object sender, EventArgs e) {
            terminalDate.Enabled = licenseDateRadioButton.IsChecked;
            updateCheckBoxStates();
        }

        /// <summary>
        /// Decrypts the chosen file with the key and vector derived from License.SEED1 and SEED2,
        /// the same derivation createLicenseFile uses, and shows the whole plain text.
        /// </summary>
        private void BrowseEncryptedFileButton_Click(object sender, EventArgs e) {
            OpenFileDialog fileDia = SmartFileDialog.getOpenFileDialog("DeactivationFile");
            fileDia.FileName = "deactivation.info";
            if (fileDia.ShowDialog() == DialogResult.OK) {
                CryptoReader reader = new CryptoReader(getKey(LicenseNS.License.SEED1), getVector(LicenseNS.License.SEED2), fileDia.FileName);
                encryptedFileViewer.Text = reader.ReadToEnd();
                reader.Close();
            }
        }

        public enum LicenseType {
            Annual,
            Perpetual
        }
        /// <summary>
        /// The guard stops the nested events raised by the CheckState changes below. lastState is
        /// restored, not forced to false, so an outer caller that set the guard keeps it. Checking
        /// perpetual clears annual and switches to duration mode, because updateCheckBoxStates
        /// disables the terminal-date option for perpetual licenses.
        /// </summary>
        private void Radio_CheckStateChanged(object sender, EventArgs e) {
            if (!disableRadioUpdate) {
                bool lastState = disableRadioUpdate;
                disableRadioUpdate = true;
                if (sender == perpetualLicenseRadio) {
                    if (perpetualLicenseRadio.CheckState == CheckState.Checked) {
                        annualLicenseRadio.CheckState = CheckState.Unchecked;
                        licenseDurationRadioButton.IsChecked = true;
                    }
                }
                updateCheckBoxStates();
                setDefaultDurations();
                disableRadioUpdate = lastState;
            }
        }

        /// <summary>
        /// The day box is enabled only when a type is chosen and duration mode is active. The
        /// update end date is enabled only for perpetual licenses. The terminal date is usable only
        /// for non-perpetual licenses in date mode.
        /// </summary>
        private void updateCheckBoxStates() {
            EnableTextBox(terminalDuration, (annualLicenseRadio.IsChecked || perpetualLicenseRadio.IsChecked) && licenseDurationRadioButton.IsChecked);
            EnableTextBox(updateEndDate, perpetualLicenseRadio.IsChecked);
            licenseDateRadioButton.Enabled = !perpetualLicenseRadio.IsChecked;
            EnableTextBox(terminalDate, licenseDateRadioButton.Enabled && licenseDateRadioButton.IsChecked);
        }

        /// <summary>
        /// Takes any Control so the same enabled-white, disabled-gray look applies to text boxes
        /// and date pickers alike.
        /// </summary>
        private void EnableTextBox(Control box, bool enabled) {
            box.Enabled = enabled;
            if (box.Enabled) {
                box.BackColor = Color.White;
            } else {
                box.BackColor = Color.LightGray;
            }
        }

        /// <summary>
        /// Does nothing until a product version has been selected. Annual uses the product default:
        /// 90 days gives "90" and a terminal date 90 days ahead, and clears the update end.
        /// Perpetual uses 365 days for both the duration and the update end. Neither type checked
        /// clears both boxes.
        /// </summary>
        private void setDefaultDurations() {
            if (selectedSoftwareItem != null) {
                if (annualLicenseRadio.IsChecked) {
                    terminalDuration.Text = selectedSoftwareItem.defaultDurationInDays.ToString();
                    terminalDate.Value = DateTime.Now.AddDays(selectedSoftwareItem.defaultDurationInDays);
                    terminalDate.Text = terminalDate.Value.ToString("yyyy MM dd");
                    updateEndDate.Text = "";
                } else {
                    if (perpetualLicenseRadio.IsChecked) {
                        terminalDuration.Text = "365";
                        terminalDate.Value = DateTime.Now.AddDays(365);
                        terminalDate.Text = terminalDate.Value.ToString("yyyy MM dd");
                        updateEndDate.Enabled = true;
                        updateEndDate.Value = DateTime.Now.AddDays(365);
                        updateEndDate.Text = updateEndDate.Value.ToString("yyyy MM dd");
                    } else {
                        updateEndDate.Text = "";
                        terminalDuration.Text = "";
                    }
                }
            }
        }

        private void LicenseManagerForm_Shown(object sender, EventArgs e) {
            // Runs the update check once the window is visible rather than during construction.
            base.checkForUpdates(null, true);
        }

        /// <summary>
        /// A full refresh even while the browser tab is hidden, so the grid is current when the
        /// user switches to it.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e) {
            updateRegistrationDB(true);
        }

        /// <summary>
        /// Lists the *.html templates in the selected version's reply folder and preselects the one
        /// named body.html, ignoring case, otherwise the first file. The handler is detached while
        /// the list is cleared and refilled, so intermediate selections load no preview, and it is
        /// reattached just before SelectedIndex is set, so the default template loads. When the
        /// folder has no templates the handler stays detached.
        /// </summary>
        private void softwareCombo_SelectedIndexChanged(object sender, Telerik.WinControls.UI.Data.PositionChangedEventArgs e) {
            if (softwareCombo.SelectedItem is SoftwareItem) {
                SoftwareItem item = (SoftwareItem)softwareCombo.SelectedItem;
                selectedSoftwareItem = item;
                string[] htmlFiles = Directory.GetFiles(item.replyEmailPath, "*.html");
                int defaultPos = 0;
                responseEmailCombo.SelectedIndexChanged -= responseEmailCombo_SelectedIndexChanged;
                responseEmailCombo.SelectedItem = null;
                responseEmailCombo.Items.Clear();
                setDefaultDurations();
                if (htmlFiles.Length > 0) {
                    for (int i = 0; i < htmlFiles.Length; ++i) {
                        ResponseEmailItem htmlFile = new ResponseEmailItem(htmlFiles[i]);
                        if (htmlFile.Text.Equals("body.html", StringComparison.OrdinalIgnoreCase)) {
                            defaultPos = i;
                        }
                        responseEmailCombo.Items.Add(htmlFile);
                    }
                    responseEmailCombo.SelectedIndexChanged += responseEmailCombo_SelectedIndexChanged;
                    responseEmailCombo.SelectedIndex = defaultPos;
                    responseEmailCombo.Enabled = true;
                }
            }
        }

        /// <summary>
        /// A template counts as valid if it contains the literal "[SERIAL]" or anything serialRegex
        /// matches. The file is read on each call, and I/O errors reach the caller.
        /// </summary>
        public static bool checkEmailValidity(string path) {
            bool returnValue = false;
            StreamReader reader = new StreamReader(path);
            string html = reader.ReadToEnd();
            reader.Close();
            returnValue = html.Contains("[SERIAL]");
            if (!returnValue) {
                returnValue = serialRegex.Match(html).Success;
            }
            return returnValue;
        }

        /// <summary>
        /// Shows the template with the installer placeholder already filled from the selected
        /// version's URL, leaving the serial placeholder in place, and shows the overlay when no
        /// serial placeholder exists. With no item selected the preview is emptied through an empty
        /// stream.
        /// </summary>
        private void responseEmailCombo_SelectedIndexChanged(object sender, Telerik.WinControls.UI.Data.PositionChangedEventArgs e) {
            if (responseEmailCombo.SelectedItem != null && responseEmailCombo.SelectedItem is ResponseEmailItem) {
                ResponseEmailItem item = (ResponseEmailItem)responseEmailCombo.SelectedItem;

                StreamReader reader = new StreamReader(item.FilePath);
                string html = reader.ReadToEnd();
                string modifiedHTML = replaceDownloadTag(html, selectedSoftwareItem.latestUpdateURL);
                reader.Close();
                webBrowser.DocumentText = modifiedHTML;
                emailInvalidOverlayLabel.Visible = !checkEmailValidity(item.FilePath);
            } else {
                webBrowser.DocumentStream = new MemoryStream();
            }
        }

        private void dataGrid_GroupSummaryEvaluate(object sender, GroupSummaryEvaluationEventArgs e) {
            // A group of 12 rows whose summary value is "Annual" shows "(12 Entries)  -  Annual".
            e.FormatString = "(" + e.Group.ItemCount + " Entries)  -  " + e.Value;
        }

        /// <summary>
        /// Writes a tab-separated text file with an .xls name, such as a timestamp plus "_DB.xls".
        /// It exports the whole array last bound by updateRegistrationDB, so grid filters do not
        /// narrow the export.
        /// </summary>
        private void exportButton_Click(object sender, EventArgs e) {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "Tab Separated XLS File(*.xls)|*.xls|All files (*.*)|*.*";
            string time = EnvironmentVariables.Util.getTimeStampString();
            saveFileDialog.FileName = time + "_DB.xls";
            if (saveFileDialog.ShowDialog() == DialogResult.OK) {
                LicenseInfo[] licenses = (LicenseInfo[])dataGrid.DataSource;

                StreamWriter writer = new StreamWriter(saveFileDialog.FileName);
                writer.WriteLine(LicenseInfo.getExportHeader('\t'));
                foreach (LicenseInfo info in licenses) {
                    writer.WriteLine(info.getExportString('\t'));
                }
                writer.Close();
            }

        }
        private void LicenseManagerForm_ResizeEnd(object sender, EventArgs e) {
            // Re-fits the column widths once a resize has finished, not during every resize step.
            dataGrid.BestFitColumns();
        }

        private void tabControl1_SelectedPageChanged(object sender, EventArgs e) {
            // Switching to the browser tab loads from the cache (false); only refresh and the
            // timer force a full reload.
            if (tabControl1.SelectedPage == browserPage) {
                updateRegistrationDB(false);
            }
        }

        /// <summary>
        /// Persists a grid edit at once. It first fetches a fresh copy of the record (true) and
        /// takes its machine IDs into the edited object through updateMachineIDs, then writes the
        /// edited object back.
        /// </summary>
        private void dataGrid_CellValueChanged(object sender, GridViewCellEventArgs e) {
            if (e.Row.DataBoundItem != null) {
                if (e.Row.DataBoundItem is LicenseInfo) {
                    LicenseInfo info = (LicenseInfo)e.Row.DataBoundItem;
                    LicenseInfo server = dao.getLicenseInfo(info.LicenseKey, info.SoftwareID, true);
                    if (server != null) {
                        info.updateMachineIDs(server);
                    }
                    dao.setLicenseInfo(info);
                }
            }
        }

        /// <summary>
        /// Uses reflection to set Telerik's private static radMessageBoxForm field to null,
        /// discarding the shared message-box form that the remove dialog had a text box added to.
        /// </summary>
        public static void ResetMessageBox() {

            // Reset the form when the message box closes
            FieldInfo formInfo = typeof(RadMessageBox).GetField("radMessageBoxForm",
            BindingFlags.Static | BindingFlags.NonPublic);
            formInfo.SetValue(null, null);
        }


        /// <summary>
        /// Dispatches on the clicked button column's header text and acts on the record of the
        /// first selected grid row.
        /// </summary>
        private void dataGrid_CommandCellClick(object sender, EventArgs e) {
            if (sender is GridCommandCellElement) {
                GridCommandCellElement cell = (GridCommandCellElement)sender;
                if (cell.ColumnInfo.HeaderText.Equals(REMOVE_COLUMN_NAME)) {
                    // The text box is put onto the shared RadMessageBox form so the confirmation
                    // dialog shows a field for the user to type the keyword into.
                    RadTextBox textBox = new RadTextBox();
                    textBox.NullText = "Type DELETE";
                    textBox.Text = "";
                    textBox.Location = new Point(50, 38);
                    textBox.Size = new Size(300, 130);
                    RadMessageBox.Instance.Controls.Add(textBox);
                    textBox.BringToFront();
                    if (RadMessageBox.Show("Do you really want to remove this entry from the database?\nType in \"DELETE\" to proof that you really mean it.\n\n\n", "Remove Registration", MessageBoxButtons.OKCancel, RadMessageIcon.Exclamation) == DialogResult.OK) {
                        ResetMessageBox();
                        // Contains, not equality, so any text that includes "DELETE", such as
                        // "xDELETEx", confirms the deletion.
                        if (textBox.Text.Contains("DELETE")) {
                            LicenseInfo info = (LicenseInfo)dataGrid.SelectedRows[0].DataBoundItem;
                            string licenseKey = info.LicenseKey;
                            int index = cell.RowIndex;
                            // After a successful delete the grid reloads from the cache and
                            // scrolls back to the row position that was clicked; position 0 needs
                            // no scrolling.
                            if (dao.delete(licenseKey)) {
                                updateRegistrationDB(false);
                                if (index > 0) {
                                    dataGrid.TableElement.ScrollTo(index, 0);
                                }
                            } else {
                                RadMessageBox.Show("Registration could not be removed!", "Error", MessageBoxButtons.OK, RadMessageIcon.Error);
                            }
                        } else {
                            RadMessageBox.Show("Wrong Keyword!", "Error", MessageBoxButtons.OK, RadMessageIcon.Error);
                        }
                    }
                    // Runs on the cancel path too, so the added text box never stays on the shared
                    // message box.
                    ResetMessageBox();

                } else if (cell.ColumnInfo.HeaderText.Equals(ZOHO_LINK_COLUMN_NAME)) {
                    LicenseInfo info = (LicenseInfo)dataGrid.SelectedRows[0].DataBoundItem;
                    this.Cursor = Cursors.AppStarting;
                    // Single-row link on the UI thread with fullySyncCall false; the grid is
                    // refreshed afterwards to show the new link flag.
                    linkExistingLicenseWithZOHO(info, false);
                    dataGrid.Refresh();
                    this.Cursor = Cursors.Default;
                } else if (cell.ColumnInfo.HeaderText.Equals(INVALIDATE_COLUMN_NAME)) {
                    if (RadMessageBox.Show(this, "Do you really want to invalidate this license key?\nThere is no way to reverse this action.", "Invalidate", MessageBoxButtons.YesNo, RadMessageIcon.Exclamation) == DialogResult.Yes) {
                        LicenseInfo info = (LicenseInfo)dataGrid.SelectedRows[0].DataBoundItem;
                        // The record is marked invalid and written straight to the database; the
                        // dialog warns that this cannot be undone.
                        info.setLicenseInvalid();
                        dao.setLicenseInfo(info);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the key to the ZOHO contact for the email address. For activated licenses it parses
        /// the activation date, derives the end date from the key and that date, and sends both
        /// only when an end date could be derived. fullySyncCall is passed on negated. The record
        /// is then flagged as linked and saved. It is called from the UI thread for a single row
        /// and from the worker for bulk linking.
        /// </summary>
        private void linkExistingLicenseWithZOHO(LicenseInfo info, bool fullySyncCall) {
            ZohoFunctions.AddLicenseKey(info.Email, info.LicenseKey, false);
            if (info.Activated) {
                DateTime release = TELVOTRORegistrationUtil.Util.parseActivationDateString(info.ActivationDate);
                DateTime? end = TELVOTRORegistrationUtil.Util.parseLicenseEndDateFromKey(info.LicenseKey, release);
                if (end.HasValue) {
                    ZohoFunctions.SetActivationDate(info.LicenseKey, release, end.Value, !fullySyncCall);
                }
            }
            info.setZohoLinked(true);
            dao.setLicenseInfo(info);
        }


        private void emailListBox_KeyDown(object sender, KeyEventArgs e) {
            // Delete removes the highlighted recipient from the list used for the next run.
            if (e.KeyCode == Keys.Delete) {
                if (emailListBox.SelectedItem != null) {
                    emailListBox.Items.Remove(emailListBox.SelectedItem);
                }
            }
        }

        private void emailBox_KeyDown(object sender, KeyEventArgs e) {
            // Enter in the address box acts like the Add button, but only on the key tab.
            if (e.KeyCode == Keys.Return) {
                if (tabControl1.SelectedPage == tabPage1) {
                    addEmail_Click(null, null);
                }
            }
        }

        private void refreshButton_Click(object sender, EventArgs e) {
            updateRegistrationDB(true);
        }

        /// <summary>
        /// Loads registrations (fullRefresh true asks for a fresh fetch instead of the cache) and
        /// binds them inside BeginUpdate/EndUpdate so the grid redraws once. The first call also
        /// restores the column layout and read-only flags. The bound array is returned to the
        /// caller.
        /// </summary>
        public LicenseInfo[] updateRegistrationDB(bool fullRefresh) {
            this.Cursor = Cursors.AppStarting;
            LicenseInfo[] licenses = dao.getAllRegistrations(fullRefresh);

            dataGrid.MasterTemplate.BeginUpdate();
            dataGrid.EnableFiltering = true;
            dataGrid.DataSource = licenses;
            dataGrid.MasterTemplate.EndUpdate();
            dataGrid.BestFitColumns();

            //Restoring column selection and toggle on later changes.
            if (firstTimeSetup) {
                // A stored selection is used only if it names more than two columns. Those columns
                // become visible and are moved to the front in stored order:
                // ["Email","LicenseKey","Product"] ends at positions 0, 1 and 2. Names no longer
                // in the grid are skipped without taking a position.
                List<string> columnSelection = TELVOTRORegistrationUtil.Util.getCustomUserColumnSelection();

                if (columnSelection != null && columnSelection.Count > 2) {
                    foreach (GridViewDataColumn column in dataGrid.Columns) {
                        column.IsVisible = columnSelection.Contains(column.Name);
                    }
                    int i = 0;

                    foreach (string columnName in columnSelection) {
                        GridViewDataColumn column = dataGrid.Columns[columnName];
                        if (column != null) {
                            dataGrid.Columns.Move(column.Index, i++);
                        }
                    }

                } else {
                    // With no usable stored selection, four technical id and version columns are
                    // hidden by default.
                    dataGrid.Columns["MachineID"].IsVisible = false;
                    dataGrid.Columns["SoftwareID"].IsVisible = false;
                    dataGrid.Columns["SoftwareVersionNr"].IsVisible = false;
                    dataGrid.Columns["MajorSoftwareVersionNr"].IsVisible = false;
                }

                // Cleared before the CollectionChanged handler is attached, so the first column
                // change after this is saved.
                firstTimeSetup = false;

                // These columns hold system-set values. Only the remaining columns can be edited,
                // and their edits are saved through dataGrid_CellValueChanged.
                dataGrid.Columns["ProductVersionType"].ReadOnly = true;
                dataGrid.Columns["Product"].ReadOnly = true;
                dataGrid.Columns["RegistrationDate"].ReadOnly = true;
                dataGrid.Columns["ActivationDate"].ReadOnly = true;
                dataGrid.Columns["ExpirationDate"].ReadOnly = true;
                dataGrid.Columns["PerpetualExpiration"].ReadOnly = true;
                dataGrid.Columns["TrialDuration"].ReadOnly = true;
                dataGrid.Columns["RegistrationGroup"].ReadOnly = true;
                dataGrid.Columns["SoftwareVersionNr"].ReadOnly = true;
                dataGrid.Columns["MajorSoftwareVersionNr"].ReadOnly = true;
                dataGrid.Columns["MachineID"].ReadOnly = true;
                dataGrid.Columns["SoftwareID"].ReadOnly = true;
                dataGrid.Columns["LicenseKey"].ReadOnly = true;

                // Removing before adding keeps exactly one subscription even if this block runs
                // more than once.
                dataGrid.Columns.CollectionChanged -= Columns_CollectionChanged;
                dataGrid.Columns.CollectionChanged += Columns_CollectionChanged;
            }

            this.Cursor = Cursors.Default;
            return licenses;
        }

        void Columns_CollectionChanged(object sender, Telerik.WinControls.Data.NotifyCollectionChangedEventArgs e) {
            saveUserSelectedColumns();
        }

        /// <summary>
        /// Stores the names of the visible columns in their current order, which
        /// updateRegistrationDB later uses for both visibility and position. Before the first load
        /// it does nothing, so closing the form without opening the browser keeps the stored list
        /// unchanged.
        /// </summary>
        private void saveUserSelectedColumns() {
            if (!firstTimeSetup) {
                List<string> visible = new List<string>();
                foreach (GridViewDataColumn column in dataGrid.Columns) {
                    if (column.IsVisible) {
                        visible.Add(column.Name);
                    }
                }
                TELVOTRORegistrationUtil.Util.setCustomUserColumnSelection(visible);
            }
        }

        /// <summary>
        /// Validates the inputs on the UI thread and prepares the shared run state. A valid address
        /// still in the box is added first. An empty address list returns false without a message.
        /// A missing license type, or an unparsable day count in duration mode, shows an error and
        /// returns false before any control is disabled. On success the inputs are disabled, so
        /// every caller that later cancels must call enableUI.
        /// </summary>
        private bool performLicenseKeyGenerationChecks(bool doEmailCheck = true) {
            bool returnValue = false;
            if (softwareCombo.SelectedItem is SoftwareItem) {
                if (!String.IsNullOrEmpty(emailBox.Text) && TELVOTRORegistrationUtil.Util.IsValidEmail(emailBox.Text)) {
                    addEmail_Click(null, null);
                }
                if (emailListBox.Items.Count > 0 && softwareCombo.SelectedItem != null) {
                    this.Cursor = Cursors.WaitCursor;
                    emailAddresses = getEmailAddresses();
                    selectedSoftwareItem = (SoftwareItem)softwareCombo.SelectedItem;
                    failedToSend.Clear();
                    licenseTextBox.Text = "";

                    int terminalDurationInDays = 0;
                    bool terminalDateUsed = licenseDateRadioButton.IsChecked;
                    bool terminalDurationSuccessfullyParsed = int.TryParse(terminalDuration.Text, out terminalDurationInDays);

                    if (!annualLicenseRadio.IsChecked && !perpetualLicenseRadio.IsChecked) {
                        this.Cursor = Cursors.Default;
                        MessageBox.Show("Please specify a license type!", "No License Type Selected", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }

                    // When doEmailCheck is true and the selected template has a serial
                    // placeholder, the user is asked about automatic mailing. Otherwise
                    // emailResult is No and no mail is sent.
                    if (doEmailCheck) {
                        if (!emailInvalidOverlayLabel.Visible) {
                            emailResult = MessageBox.Show("Do you want to send the license key directly to this email address?", "Automatic Email", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                        } else {
                            emailResult = DialogResult.No;
                        }
                    } else {
                        emailResult = DialogResult.No;
                    }

                    if (!terminalDurationSuccessfullyParsed && !terminalDateUsed) {
                        this.Cursor = Cursors.Default;
                        MessageBox.Show("Please specify a valid duration in days or use -1 for unlimited duration.", "Parsing Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }

                    // Locks the inputs and shows the per-address progress bar; update calls
                    // enableUI after the last step.
                    if (emailAddresses.Length >= 1 && (terminalDurationSuccessfullyParsed || terminalDateUsed)) {
                        multiMailProgress.Visible = true;
                        emailBox.Enabled = false;
                        addEmailButton.Enabled = false;
                        tabControl1.Enabled = false;
                        generateLicenseKeyButton.Enabled = false;
                        terminalDuration.Enabled = false;
                        multiMailProgress.Value = 0;
                    }
                    this.Cursor = Cursors.Default;
                    returnValue = true;
                }
            } else {
                if (!(softwareCombo.SelectedItem is SoftwareItem)) {
                    MessageBox.Show("Please Select a Product and Version first!", "No Product Selected", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Captures the perpetual choice, then clears both type radios with the guard set, so
        /// setDefaultDurations does not run. The day count and dates therefore keep their values
        /// for buildLicenseGenerator on the worker, while the form is ready for the next run.
        /// </summary>
        private bool IsPerpetualAndReset() {
            bool isPerpetual = perpetualLicenseRadio.IsChecked;

            disableRadioUpdate = true;
            perpetualLicenseRadio.CheckState = CheckState.Unchecked;
            annualLicenseRadio.CheckState = CheckState.Unchecked;

            EnableTextBox(terminalDuration, licenseDurationRadioButton.IsChecked);
            EnableTextBox(terminalDate, licenseDateRadioButton.IsChecked);
            EnableTextBox(updateEndDate, false);
            disableRadioUpdate = false;
            return isPerpetual;
        }

        /// <summary>
        /// The ZOHO question has three outcomes. Cancel restores the UI locked by the checks. Yes
        /// or No starts generation on a task, with linking on or off.
        /// </summary>
        private void generateLicenseKeyButton_Click(object sender, EventArgs e) {
            if (performLicenseKeyGenerationChecks(false)) {
                bool isPerpetual = IsPerpetualAndReset();

                DialogResult result = askForZohoConnection();
                if (result != DialogResult.Cancel) {
                    bool connectWithZoho = result == DialogResult.Yes;
                    Task.Factory.StartNew(() => {
                        threadGenerate(isPerpetual, connectWithZoho);
                    });
                } else {
                    enableUI();
                }
            }
        }

        /// <summary>
        /// Shows the ZOHO dialog modally over this form and returns its raw result, so callers can
        /// tell Yes, No and Cancel apart.
        /// </summary>
        public DialogResult askForZohoConnection() {
            Form zohoForm = new ZohoConnectionForm();
            zohoForm.Icon = this.Icon;

            return zohoForm.ShowDialog(this);
        }

        /// <summary>
        /// Generates one key per selected USB drive. Cancelling the drive dialog, or selecting no
        /// drive, unlocks the UI again. The optional installer copy runs on the UI thread before
        /// the key task starts, so the window waits until the download and copies finish.
        /// </summary>
        private void GenerateUSBKey_Click(object sender, EventArgs e) {
            if (performLicenseKeyGenerationChecks(false)) {

                USBKeySelection selectionDialog = new USBKeySelection();
                if (selectionDialog.ShowDialog() == DialogResult.OK && selectionDialog.getSelected().Length > 0) {
                    bool isPerpetual = IsPerpetualAndReset();

                    DriveInfo[] selectedDrives = selectionDialog.getSelected();

                    selectedSoftwareItem = (SoftwareItem)softwareCombo.SelectedItem;
                    if (RadMessageBox.Show(this, "Do you want to copy the latest installer for " + selectedSoftwareItem.product + " " + selectedSoftwareItem.externalName + " as well?", "Copy Installer", MessageBoxButtons.YesNo) == DialogResult.Yes) {
                        copyLatestInstallerToUSB(selectedDrives, selectedSoftwareItem.id);
                    }

                    Task.Factory.StartNew(() => {
                        treadGenerateUSBKeys(selectedDrives, isPerpetual);
                    }, TaskCreationOptions.LongRunning | TaskCreationOptions.AttachedToParent);
                } else {
                    enableUI();
                }
            }
        }

        private void copyLatestInstallerToUSB(DriveInfo[] selectedDrives, string softwareID) {
            // Installers are cached in a tmp folder under the registration user path and
            // downloaded only when that file is not already there.
            string path = TELVOTRORegistrationUtil.Util.getRegUserPath() + "/tmp";
            if (!Directory.Exists(path)) {
                Directory.CreateDirectory(path);
            }
            ProductRelease latest = dao.getLatestRelease(softwareID, true);
            if (latest != null) {
                string fileName = FileUtil.getFileNameSimple(latest.UpdateURL, true);
                string fileDiscAddress = path + "/" + fileName;
                if (!File.Exists(fileDiscAddress)) {
                    FileUtil.DownloadFile(latest.UpdateURL, fileDiscAddress);
                }
                // Copies only if the download left a file; each selected drive gets it at its root
                // under the file name taken from the release URL.
                if (File.Exists(fileDiscAddress)) {
                    foreach (DriveInfo drive in selectedDrives) {
                        FileUtil.CopyFileWindowsNative(fileDiscAddress, drive.RootDirectory + fileName, false);
                    }
                }
            }
        }

        /// <summary>
        /// Runs on a task. Only removable drives are processed, and each processed drive advances
        /// progress by one step out of drives.Length. Every key is issued to the first address in
        /// the list. The software id is captured once at the start.
        /// </summary>
        private void treadGenerateUSBKeys(DriveInfo[] drives, bool isPerpetual) {
            int i = 0;
            string softwareID = selectedSoftwareItem.id;

            ALicenseGenerator generator = buildLicenseGenerator(isPerpetual);

            foreach (DriveInfo drive in drives) {

                // First character of the drive name, so "E:\" gives 'E', which getDriveID uses to
                // identify the device.
                char drivePath = drive.Name[0];
                if (drive.DriveType == DriveType.Removable) {
                    drive.VolumeLabel = "SN_USBKey";
                    selectedSoftwareItem = (SoftwareItem)softwareCombo.SelectedItem;

                    string email = getEmailAddresses()[0];
                    string name = selectedSoftwareItem.product.Replace(" ", "");
                    LicenseInfo info = generator.generate(email, softwareID);
                    if (info == null) {
                        this.licenseKey = NO_KEY_ISSUED;
                        update(++i, drives.Length, email);
                        continue;
                    }
                    string serial = info.LicenseKey;
                    string driveID = EnvironmentVariables.Util.getDriveID(drivePath);
                    Encryptor encrypt = new Encryptor();
                    // The software id is encrypted twice, first with a null key and then with the
                    // drive's id. This ties the written license to that particular drive.
                    string encryptedSoftwareID = encrypt.encrypt(encrypt.encrypt(softwareID, null), driveID);
                    // The license file goes to the drive root, named after the product without
                    // spaces: "Data Tool" gives "DataTool.bgl".
                    string fileName = drive.RootDirectory.FullName + FileUtil.toValidFileName(name) + ".bgl";
                    LicenseNS.License newLicense = new LicenseNS.License(softwareID, fileName, "", encryptedSoftwareID);
                    newLicense.registerFromLicenseManager(serial, softwareID, true, fileName);
                    // Re-reads the new key with the refresh flag, so the local cache holds the
                    // registration just made.
                    dao.getLicenseInfo(serial, selectedSoftwareItem.id, true);
                    update(++i, drives.Length, "");
                }
            }
        }

        /// <summary>
        /// Chooses the generator from the form values. Perpetual uses the day count plus the update
        /// end date. Annual uses either the terminal date, in date mode, or the day count.
        /// int.Parse throws on text that is not a number; performLicenseKeyGenerationChecks has
        /// already checked the day count with TryParse when date mode is off.
        /// </summary>
        public ALicenseGenerator buildLicenseGenerator(bool isPerpetual) {
            RegistrationService.LicenseService client = LicenseClient;

            bool terminalDateUsed = licenseDateRadioButton.IsChecked;

            if (isPerpetual) {
                int terminalDurationInDays = int.Parse(terminalDuration.Text);

                DateTime updateEnd = updateEndDate.Value;

                return new PerpetualLicense(client, terminalDurationInDays, updateEnd);
            } else {
                if (terminalDateUsed) {
                    DateTime terminalDurationDate = terminalDate.Value;
                    return new AnnualLicenseByDate(client, terminalDurationDate);
                } else {
                    int terminalDurationInDays = int.Parse(terminalDuration.Text);
                    return new AnnualLicenseByDays(client, terminalDurationInDays);
                }
            }
        }

        /// <summary>
        /// Issues the requested number of keys for each address; a non-numeric or non-positive
        /// count falls back to 1. With 3 addresses and "2", total is 6 and progress runs from 1/6
        /// to 6/6, and the sixth update unlocks the UI. A null result is logged as NO_KEY_ISSUED
        /// and still counts as a step.
        /// </summary>
        private void threadGenerate(bool isPerpetual, bool connectToZoho) {
            int i = 1;
            if (!int.TryParse(nrOfLicensesTextBox.Text, out i) || i <= 0) {
                i = 1;
            }
            int total = emailAddresses.Length * i;
            int current = 0;

            ALicenseGenerator generator = buildLicenseGenerator(isPerpetual);

            for (int j = 0; j < emailAddresses.Length; ++j) {
                for (int k = 0; k < i; ++k) {
                    string email = emailAddresses[j].Trim();
                    LicenseInfo info = generator.generate(email, selectedSoftwareItem.id);
                    if (info == null) {
                        this.licenseKey = NO_KEY_ISSUED;
                        update(++current, total, email);
                        continue;
                    }
                    string licenseKey = info.LicenseKey;
                    // Stored in the shared field before mailing and before update, because both
                    // read the key from this field.
                    this.licenseKey = licenseKey;
                    // Refreshes the cache entry for the new key so the browser grid shows it.
                    dao.getLicenseInfo(licenseKey, selectedSoftwareItem.id, true);
                    if (connectToZoho) {
                        ZohoFunctions.AddLicenseKey(email, licenseKey, true);
                        info.setZohoLinked(true);
                        dao.setLicenseInfo(info);
                    }
                    if (emailResult == DialogResult.Yes) {
                        sendLicenseEmail(email, selectedSoftwareItem.latestUpdateURL);
                    }
                    update(++current, total, email);
                }
            }
        }

        /// <summary>
        /// Tries up to three times and stops after the first successful send. Each try fills the
        /// selected template with the current shared key and the download link, then sends it by
        /// SMTP. Exceptions are printed and retried. If all three fail, or no template item is
        /// selected so nothing is attempted, the address and key are added to failedToSend.
        /// </summary>
        private void sendLicenseEmail(string address, string downloadLink) {
            bool mailSent = false;
            for (int i = 0; i < 3 && !mailSent; ++i) {
                try {
                    if (responseEmailCombo.SelectedItem is ResponseEmailItem) {
                        ResponseEmailItem item = (ResponseEmailItem)responseEmailCombo.SelectedItem;
                        string html = null;

                        MailMessage mail;

                        if (File.Exists(item.FilePath)) {
                            StreamReader reader = new StreamReader(item.FilePath);
                            html = reader.ReadToEnd();
                            if (html.Contains("[SERIAL]")) {
                                html = html.Replace("[SERIAL]", licenseKey);
                            } else {
                                Match match = serialRegex.Match(html);
                                if (match.Success) {
                                    html = html.Replace(match.Value, licenseKey);
                                }
                            }
                            html = replaceDownloadTag(html, downloadLink);
                            reader.Close();
                        }

                        // Plain SMTP on port 25 without SSL or credentials; the 100000 ms timeout
                        // allows 100 seconds per send.
                        SmtpClient client = new SmtpClient("smtp.mail.example", 25);
                        client.EnableSsl = false;
                        client.Timeout = 100000;
                        client.DeliveryMethod = SmtpDeliveryMethod.Network;
                        client.UseDefaultCredentials = false;

                        // Sender and reply-to are the product's reply address, and the display
                        // name is the product name.
                        mail = new MailMessage(selectedSoftwareItem.replyEmailAddress, address);
                        mail.IsBodyHtml = true;
                        mail.ReplyToList.Add(selectedSoftwareItem.replyEmailAddress);
                        mail.From = new MailAddress(selectedSoftwareItem.replyEmailAddress, selectedSoftwareItem.product);
                        mail.Subject = selectedSoftwareItem.ToString() + " License Key";
                        mail.Body = html;

                        mail.BodyEncoding = UTF8Encoding.UTF8;
                        // Addresses containing this domain get no CC or BCC copies; all others get
                        // the addresses configured under the CC and BCC keys.
                        if (!address.Contains("@company.example")) {
                            AddEmailsFromConfigurationFile("CC", mail.CC);
                            AddEmailsFromConfigurationFile("BCC", mail.Bcc);
                        }
                        // Asks the server to report delivery failures only.
                        mail.DeliveryNotificationOptions = DeliveryNotificationOptions.OnFailure;

                        client.Send(mail);
                        mailSent = true;
                    }
                }
                catch (Exception e) {
                    Console.WriteLine(e.Message);
                    mailSent = false;
                }
            }
            if (!mailSent) {
                failedToSend.Add(new LicenseInfo(licenseKey, selectedSoftwareItem.id, address, "", ""));
            }
        }

        private void AddEmailsFromConfigurationFile(string key, MailAddressCollection addressCollection) {
            string address = System.Configuration.ConfigurationManager.AppSettings.Get(key);
            if (!string.IsNullOrEmpty(address)) {
                foreach (string currentAddress in address.Split(';')) {
                    addressCollection.Add(currentAddress);
                }
            }
        }

        /// <summary>
        /// Leaves the HTML unchanged when there is no link. The URL-encoded form "%5bINSTALLER%5d",
        /// which editors may write inside an href, is first turned back into "[INSTALLER]", and
        /// every literal occurrence is then replaced. Otherwise the first regex match is taken, and
        /// every occurrence of that exact text is replaced.
        /// </summary>
        private string replaceDownloadTag(string htmlText, string downloadLink) {
            if (!string.IsNullOrEmpty(downloadLink)) {
                string link = downloadLink;
                if (htmlText.Contains("[INSTALLER]") || htmlText.Contains("%5bINSTALLER%5d")) {
                    htmlText = htmlText.Replace("%5bINSTALLER%5d", "[INSTALLER]");
                    htmlText = htmlText.Replace("[INSTALLER]", link);
                } else {
                    Match match = downloadLinkRegex.Match(htmlText);
                    if (match.Success) {
                        htmlText = htmlText.Replace(match.Value, link);
                    }
                }
            }
            return htmlText;
        }

        /// <summary>
        /// Runs on the UI thread, re-invoking itself when needed. Progress is i/n as a percentage:
        /// step 1 of 4 gives 25. A line is FAILED when the newest failure belongs to this address;
        /// otherwise the mail choice is printed. After the last step it unlocks the UI, writes the
        /// failures to a timestamped file under the registration user path, and refills the address
        /// list with only the failed addresses, leaving it empty when all succeeded.
        /// </summary>
        private void update(int i, int n, string currentMail) {
            if (InvokeRequired) {
                Invoke(new Action<int, int, string>(update), i, n, currentMail);
            } else {
                multiMailProgress.Value = (int)(((float)(i) / (float)n) * 100);

                string sent = "Yes";
                if (failedToSend.Count > 0 && failedToSend[failedToSend.Count - 1].Email.Equals(currentMail)) {
                    sent = "FAILED";
                } else {
                    sent = emailResult == DialogResult.Yes ? "Yes" : "No";
                }
                licenseTextBox.Text += "Email: " + currentMail + Environment.NewLine + "Sent Mail: " + sent + Environment.NewLine + "Serial: " + licenseKey + Environment.NewLine + Environment.NewLine;

                if (i == n) {
                    enableUI();
                    List<string> retry = new List<string>();
                    if (failedToSend.Count > 0) {
                        string path = EnvironmentVariables.Util.getTimeStampString() + "_failed.txt";
                        StreamWriter writer = new StreamWriter(TELVOTRORegistrationUtil.Util.getRegUserPath() + "/" + path);
                        foreach (LicenseInfo info in failedToSend) {
                            retry.Add(info.Email);
                            writer.WriteLine(info.ToFormatedString() + Environment.NewLine);
                        }
                        writer.Close();
                        MessageBox.Show("Some emails could not be sent!\nGo to:\n" + TELVOTRORegistrationUtil.Util.getRegUserPath() + "/" + path + "\nto get more details.", "Email Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }

                    emailListBox.Items.Clear();
                    foreach (string email in retry) {
                        emailListBox.Items.Add(email);
                    }
                }
            }
        }

        /// <summary>
        /// Undoes the locking done by performLicenseKeyGenerationChecks; it can be called from the
        /// worker because it marshals itself onto the UI thread.
        /// </summary>
        private void enableUI() {
            if (InvokeRequired) {
                Invoke(new Action(enableUI));
            } else {
                multiMailProgress.Visible = false;
                emailBox.Enabled = true;
                tabControl1.Enabled = true;
                generateLicenseKeyButton.Enabled = true;
                addEmailButton.Enabled = true;
                terminalDuration.Enabled = true;
            }
        }

        private void browseRegFileButton_Click(object sender, EventArgs e) {
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.FileName = "activation.info";
            if (fileDialog.ShowDialog() == DialogResult.OK) {
                regFileDestTextBox.Text = fileDialog.FileName;
            }
        }

        private void browseLicenseFileButton_Click(object sender, EventArgs e) {
            SaveFileDialog saveDialog = new SaveFileDialog();
            saveDialog.FileName = "license";
            if (saveDialog.ShowDialog() == DialogResult.OK) {
                licenseFileTextBox.Text = saveDialog.FileName;
            }
        }

        private void generateLicenseFileButton_Click(object sender, EventArgs e) {
            // Runs only when a destination name was chosen and the activation file exists;
            // otherwise the click does nothing.
            if (!String.IsNullOrEmpty(licenseFileTextBox.Text) && File.Exists(regFileDestTextBox.Text)) {
                createLicenseFile(regFileDestTextBox.Text, licenseFileTextBox.Text);
            }
        }

        /// <summary>
        /// The decrypted activation file must hold three lines in order: serial, software id and
        /// encrypted software id. They are registered into a new license file at dest. Success
        /// refreshes the cache entry for the serial. Errors are shown in a message box, and the
        /// reader is closed in every case.
        /// </summary>
        private void createLicenseFile(string regFile, string dest) {
            CryptoReader reader = new CryptoReader(getKey(LicenseNS.License.SEED1), getVector(LicenseNS.License.SEED2), regFile);
            try {
                string serial = reader.ReadLine();
                string softwareID = reader.ReadLine();
                string encryptedSoftwareID = reader.ReadLine();

                LicenseNS.License license2 = new LicenseNS.License(softwareID, dest, "", encryptedSoftwareID);
                if (license2.registerFromLicenseManager(serial, softwareID, true, dest)) {
                    dao.getLicenseInfo(serial, softwareID, true);
                    MessageBox.Show("Registration Complete, send license file back to customer.");
                } else {
                    MessageBox.Show("Registration failed!\nLicense might already be registered to a different user.", "Registration Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception exc) {
                MessageBox.Show(exc.Message);
            }
            finally {
                reader.Close();
            }
        }
        /// <summary>
        /// Derives a 32-byte key from a seeded System.Random. The same seed gives the same bytes on
        /// every run, which is what lets files be decrypted later. Next(255) yields values from 0
        /// to 254.
        /// </summary>
        private static byte[] getKey(int seed) {
            byte[] key = new byte[32];
            Random random = new Random(seed);
            for (byte i = 1; i <= key.Length; ++i) {
                key[i - 1] = (byte)random.Next(255);

            }
            return key;
        }
        /// <summary>
        /// Same derivation as getKey, but with 16 bytes for the initialization vector.
        /// </summary>
        private static byte[] getVector(int seed) {
            byte[] vector = new byte[16];
            Random random = new Random(seed);
            for (byte i = 1; i <= vector.Length; ++i) {
                vector[i - 1] = (byte)random.Next(255);
            }
            return vector;
        }

        /// <summary>
        /// Copies the list box values into a new array in display order; the item values are the
        /// address strings added by addEmail_Click and update.
        /// </summary>
        public string[] getEmailAddresses() {
            string[] emailAdresses = new string[emailListBox.Items.Count];
            int i = 0;
            foreach (ListViewDataItem item in emailListBox.Items) {
                emailAdresses[i++] = item.Value.ToString();
            }
            return emailAdresses;
        }

        /// <summary>
        /// Works only on the key tab. A valid address is added to the autocomplete set and to the
        /// list; the list accepts the same address twice, but the set does not. It is also called
        /// with null arguments from the Enter handler and from the generation checks.
        /// </summary>
        private void addEmail_Click(object sender, EventArgs e) {
            if (tabControl1.SelectedPage == tabPage1) {
                if (TELVOTRORegistrationUtil.Util.IsValidEmail(emailBox.Text)) {
                    allEmailAdresses.Add(emailBox.Text);
                    emailListBox.Items.Add(emailBox.Text);
                    emailBox.Text = "";
                } else {
                    MessageBox.Show("Not a valid email address", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void webBrowser_SizeChanged(object sender, EventArgs e) {
            // Keeps the warning overlay exactly over the template preview whenever the browser is
            // resized.
            emailInvalidOverlayLabel.Location = new Point(webBrowser.Left, webBrowser.Top);
            emailInvalidOverlayLabel.Size = new Size(webBrowser.Width, webBrowser.Height);
        }

        #region InitializeComponent
        /// <summary>
        /// Builds the tab layout: key generation, license renewal, license file, database browser,
        /// usage statistics, product management and email editor. The type-specific day and date
        /// inputs sit in a borderless panel beside the type radios, and layout is suspended until
        /// all controls are added.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LicenseManagerForm));
            this.windows7Theme1 = new Telerik.WinControls.Themes.Windows7Theme();
            this.officeBlackTheme = new Telerik.WinControls.Themes.Office2010BlackTheme();
            this.metroTheme = new Telerik.WinControls.Themes.TelerikMetroTheme();
            this.label1 = new Telerik.WinControls.UI.RadLabel();
            this.productPage = new LicenseManager.Perspectives.ProductManagementPage();
            this.emailBox = new Telerik.WinControls.UI.RadDropDownList();
            this.softwarComboLabel = new Telerik.WinControls.UI.RadLabel();
            this.softwareCombo = new GuiTemplates.TemplateDropDownTreeBox();
            this.responseEmailGroupBox = new Telerik.WinControls.UI.RadGroupBox();
            this.licenseGroupBox = new Telerik.WinControls.UI.RadGroupBox();
            this.licenseTextBox = new Telerik.WinControls.UI.RadTextBox();
            this.generateLicenseKeyButton = new Telerik.WinControls.UI.RadButton();
            this.tabControl1 = new Telerik.WinControls.UI.RadPageView();
            this.tabPage1 = new Telerik.WinControls.UI.RadPageViewPage();
            this.addEmailButton = new Telerik.WinControls.UI.RadButton();
            this.emailListBox = new Telerik.WinControls.UI.RadListView();
            this.multiMailProgress = new System.Windows.Forms.ProgressBar();
            this.tabPage2 = new Telerik.WinControls.UI.RadPageViewPage();
            this.usagePage = new Telerik.WinControls.UI.RadPageViewPage();
            this.emailsPage = new Telerik.WinControls.UI.RadPageViewPage();
            this.generateLicenseFileButton = new Telerik.WinControls.UI.RadButton();
            this.browseLicenseFileButton = new Telerik.WinControls.UI.RadButton();
            this.licenseFileTextBox = new Telerik.WinControls.UI.RadTextBox();
            this.label4 = new Telerik.WinControls.UI.RadLabel();
            this.browseRegFileButton = new Telerik.WinControls.UI.RadButton();
            this.generateUSBKey = new Telerik.WinControls.UI.RadButton();
            this.regFileDestTextBox = new Telerik.WinControls.UI.RadTextBox();
            this.label3 = new Telerik.WinControls.UI.RadLabel();
            this.browserPage = new Telerik.WinControls.UI.RadPageViewPage();
            this.refreshButton = new Telerik.WinControls.UI.RadButton();
            this.exportButton = new Telerik.WinControls.UI.RadButton();
            this.linkAllWithZoho = new Telerik.WinControls.UI.RadButton();
            this.annualLicenseRadio = new Telerik.WinControls.UI.RadRadioButton();
            this.perpetualLicenseRadio = new Telerik.WinControls.UI.RadRadioButton();
            this.terminalDuration = new Telerik.WinControls.UI.RadTextBox();
            this.updateEndDate = new Telerik.WinControls.UI.RadDateTimePicker();
            this.terminalDate = new Telerik.WinControls.UI.RadDateTimePicker();
            this.progressBar = new Telerik.WinControls.UI.RadProgressBar();
            this.dataGrid = new Telerik.WinControls.UI.RadGridView();
            this.responseEmailCombo = new Telerik.WinControls.UI.RadDropDownList();
            this.responseEmailCombo.SuspendLayout();
            this.responseEmailGroupBox.SuspendLayout();
            this.licenseGroupBox.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.usagePage.SuspendLayout();
            this.emailsPage.SuspendLayout();
            this.browserPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGrid)).BeginInit();
            this.SuspendLayout();
            this.ClientSize = new System.Drawing.Size(538, 562);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 19);
            this.label1.Size = new System.Drawing.Size(35, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Email:";
            // 
            // emailBox
            // 
            this.emailBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.emailBox.Location = new System.Drawing.Point(70, 16);
            this.emailBox.Size = new System.Drawing.Size(359, 20);
            this.emailBox.TabIndex = 1;
            // 
            // softwarComboLabel
            // 
            this.softwarComboLabel.AutoSize = true;
            this.softwarComboLabel.Location = new System.Drawing.Point(12, 167);
            this.softwarComboLabel.Size = new System.Drawing.Size(52, 13);
            this.softwarComboLabel.TabIndex = 2;
            this.softwarComboLabel.Text = "Software:";
            // 
            // annualLicenseRadio
            // 
            this.annualLicenseRadio.AutoSize = true;
            this.annualLicenseRadio.Location = new System.Drawing.Point(22, 194);
            this.annualLicenseRadio.Size = new System.Drawing.Size(52, 13);
            this.annualLicenseRadio.TabIndex = 2;
            this.annualLicenseRadio.Text = "Annual License";
            // 
            // perpetualLicenseRadio
            // 
            this.perpetualLicenseRadio.AutoSize = true;
            this.perpetualLicenseRadio.Location = new System.Drawing.Point(22, 224);
            this.perpetualLicenseRadio.Size = new System.Drawing.Size(52, 13);
            this.perpetualLicenseRadio.TabIndex = 2;
            this.perpetualLicenseRadio.Text = "Perpetual License";
            // 
            // terminalDuration
            // 
            this.terminalDuration.Location = new System.Drawing.Point(110, 0);
            this.terminalDuration.NullText = "in Days";
            this.terminalDuration.Enabled = false;
            // 
            // terminalDate
            // 
            this.terminalDate.Location = new System.Drawing.Point(360, 0);
            this.terminalDate.NullText = "in Days";
            this.terminalDate.AutoSize = false;
            this.terminalDate.Height = 24;
            this.terminalDate.Width = this.terminalDuration.Width;
            // 
            // updateEndDate
            // 
            this.updateEndDate.Location = new System.Drawing.Point(280, 223);
            this.updateEndDate.NullText = "in Days";
            this.updateEndDate.AutoSize = false;
            this.updateEndDate.Width = this.terminalDuration.Width;
            this.updateEndDate.Height = 24;
            // 
            // licenseTypeGroupBox
            // 
            var licenseTypeGroupBox = new GuiTemplates.BorderlessPanel();
            licenseTypeGroupBox.Location = new System.Drawing.Point(170, 193);
            licenseTypeGroupBox.Size = new System.Drawing.Size(600, 24);
            licenseTypeGroupBox.Controls.Add(this.terminalDuration);
            licenseTypeGroupBox.Controls.Add(this.terminalDate);
            licenseTypeGroupBox.Controls.Add(this.licenseDurationRadioButton);
            licenseTypeGroupBox.Controls.Add(this.licenseDateRadioButton);

            var updateDurationLabel = new RadLabel();
            updateDurationLabel.Text = "Update Duration:";
            updateDurationLabel.Location = new System.Drawing.Point(170, 223);

            // 
            // licenseDurationRadioButton
            // 
            this.licenseDurationRadioButton.Text = "Duration (Days):";
            this.licenseDurationRadioButton.Location = new System.Drawing.Point(0, 0);
            this.licenseDurationRadioButton.IsChecked = true;

            // 
            // licenseDateRadioButton
            // 
            this.licenseDateRadioButton.Text = "Terminal Date:";
            this.licenseDateRadioButton.Location = new System.Drawing.Point(230, 0);

            // 
            // nrLicensesLabel
            // 
            this.nrLicensesLabel.AutoSize = true;
            this.nrLicensesLabel.Location = new System.Drawing.Point(430, 225);
            this.nrLicensesLabel.Size = new System.Drawing.Size(52, 13);
            this.nrLicensesLabel.TabIndex = 2;
            this.nrLicensesLabel.Text = "Nr of Licenses:";

            // 
            // nrOfLicensesTextBox
            // 
            this.nrOfLicensesTextBox.Text = "1";
            this.nrOfLicensesTextBox.Location= new System.Drawing.Point(530, 223);
            this.nrLicensesLabel.Size = new System.Drawing.Size(150, 21);


            // 
            // softwareCombo
            // 
            this.softwareCombo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.softwareCombo.FormattingEnabled = true;
            this.softwareCombo.Location = new System.Drawing.Point(70, 164);
            this.softwareCombo.DropDownHeight = 400;
            this.softwareCombo.Size = new System.Drawing.Size(449, 21);
            this.softwareCombo.TabIndex = 3;
            // 
            // responseEmailCombo
            // 
            this.responseEmailCombo.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.responseEmailCombo.Location = new System.Drawing.Point(419, 253);
            this.responseEmailCombo.Size = new System.Drawing.Size(100, 25);
            this.responseEmailCombo.Enabled = false;
            this.responseEmailCombo.DropDownListElement.DropDownStyle = RadDropDownStyle.DropDownList;

            // 
            // webBrowser
            // 
            this.webBrowser = new System.Windows.Forms.WebBrowser();
            this.webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser.SizeChanged += webBrowser_SizeChanged;

            // 
            // emailInvalidOverlayLabel
            // 
            this.emailInvalidOverlayLabel.Font = new System.Drawing.Font(this.emailInvalidOverlayLabel.Font.FontFamily, 16, FontStyle.Bold);
            this.emailInvalidOverlayLabel.ForeColor = GuiTemplates.TemplateColors.TELVOTRO_RED;
            this.emailInvalidOverlayLabel.BackColor = Color.White;
            this.emailInvalidOverlayLabel.Visible = false;
            this.emailInvalidOverlayLabel.AutoSize = false;
            this.emailInvalidOverlayLabel.TextAlignment = ContentAlignment.MiddleCenter;
            this.emailInvalidOverlayLabel.Text = "Could not find [SERIAL] tag!\nPlease check the HTML code for validity!";

            //
            // responseEmailGroupBox
            //
            this.responseEmailGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.responseEmailGroupBox.Location = new System.Drawing.Point(419, 278);
            this.responseEmailGroupBox.Size = new System.Drawing.Size(100, 202);
            this.responseEmailGroupBox.Controls.Add(this.emailInvalidOverlayLabel);
            this.responseEmailGroupBox.Controls.Add(this.webBrowser);
            this.responseEmailGroupBox.TabIndex = 4;
            this.responseEmailGroupBox.TabStop = false;
            this.responseEmailGroupBox.Text = "Response Email";
            this.responseEmailGroupBox.Padding = new System.Windows.Forms.Padding(2, 25, 2, 2);

            //
            // licenseTextBox
            //
            this.licenseTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.licenseTextBox.Location = new System.Drawing.Point(3, 16);
            this.licenseTextBox.Multiline = true;
            this.licenseTextBox.AutoSize = false;
            this.licenseTextBox.Size = new System.Drawing.Size(498, 258);
            this.licenseTextBox.TabIndex = 0;
            //
            // licenseGroupBox
            //
            this.licenseGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)));
            this.licenseGroupBox.Text = "License Keys";
            this.licenseGroupBox.Padding = new System.Windows.Forms.Padding(2, 25, 2, 2);
            this.licenseGroupBox.Controls.Add(this.licenseTextBox);
            this.licenseGroupBox.Location = new System.Drawing.Point(12, 253);
            this.licenseGroupBox.Size = new System.Drawing.Size(402, 227);

            //
            // generateLicenseKeyButton
            //
            this.generateLicenseKeyButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.generateLicenseKeyButton.Location = new System.Drawing.Point(440, 504);
            this.generateLicenseKeyButton.Size = new System.Drawing.Size(79, 25);
            this.generateLicenseKeyButton.TabIndex = 5;
            this.generateLicenseKeyButton.Text = "Generate";
            this.generateLicenseKeyButton.Click += new System.EventHandler(this.generateLicenseKeyButton_Click);

            //
            // generateUSBKey
            //
            this.generateUSBKey.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.generateUSBKey.Location = new System.Drawing.Point(260, 504);
            this.generateUSBKey.Size = new System.Drawing.Size(178, 25);
            this.generateUSBKey.TabIndex = 2;
            this.generateUSBKey.Text = "Generate USB Key";

            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(new LicenseManager.Perspectives.RenewLicensePage());
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Controls.Add(this.browserPage);
            this.tabControl1.Controls.Add(this.usagePage);
            this.tabControl1.Controls.Add(this.productPage);
            this.tabControl1.Controls.Add(this.emailsPage);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Size = new System.Drawing.Size(538, 562);
            this.tabControl1.TabIndex = 6;

            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.addEmailButton);
            this.tabPage1.Controls.Add(this.responseEmailCombo);
            this.tabPage1.Controls.Add(this.emailListBox);
            this.tabPage1.Controls.Add(this.multiMailProgress);
            this.tabPage1.Controls.Add(this.licenseGroupBox);
            this.tabPage1.Controls.Add(this.responseEmailGroupBox);
            this.tabPage1.Controls.Add(this.generateLicenseKeyButton);
            this.tabPage1.Controls.Add(this.generateUSBKey);
            this.tabPage1.Controls.Add(this.label1);
            this.tabPage1.Controls.Add(this.emailBox);
            this.tabPage1.Controls.Add(this.softwareCombo);
            this.tabPage1.Controls.Add(this.softwarComboLabel);
            this.tabPage1.Controls.Add(this.updateEndDate);
            this.tabPage1.Controls.Add(licenseTypeGroupBox);
            this.tabPage1.Controls.Add(updateDurationLabel);
            this.tabPage1.Controls.Add(this.perpetualLicenseRadio);
            this.tabPage1.Controls.Add(this.annualLicenseRadio);
            this.tabPage1.Controls.Add(this.nrOfLicensesTextBox);
            this.tabPage1.Controls.Add(nrLicensesLabel);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(530, 536);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Generate Serial Key";

            // 
            // addEmailButton
            // 
            this.addEmailButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.addEmailButton.Location = new System.Drawing.Point(440, 15);
            this.addEmailButton.Size = new System.Drawing.Size(79, 25);
            this.addEmailButton.TabIndex = 8;
            this.addEmailButton.Text = "Add";
            this.addEmailButton.Click += new System.EventHandler(this.addEmail_Click);

            // 
            // emailListBox
            // 
            this.emailListBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.emailListBox.Location = new System.Drawing.Point(70, 42);
            this.emailListBox.Size = new System.Drawing.Size(449, 108);
            this.emailListBox.TabIndex = 7;

            // 
            // multiMailProgress
            // 
            this.multiMailProgress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.multiMailProgress.Location = new System.Drawing.Point(15, 486);
            this.multiMailProgress.Size = new System.Drawing.Size(504, 12);
            this.multiMailProgress.TabIndex = 6;
            this.multiMailProgress.Visible = false;

            this.statsPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.usagePage.Controls.Add(statsPanel);
            this.usagePage.Text = "Usage Statistics";

            this.emailPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.emailsPage.Controls.Add(emailPanel);
            this.emailsPage.Text = "Email Editor";

            this.progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar.Location = new System.Drawing.Point(20, 507);
            this.progressBar.Size = new System.Drawing.Size(this.browserPage.Width, 20);
            this.progressBar.Visible = false;
            this.progressBar.TabIndex = 2;

            this.exportButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.exportButton.Location = new System.Drawing.Point(320, 507);
            this.exportButton.Size = new System.Drawing.Size(94, 24);
            this.exportButton.TabIndex = 2;
            this.exportButton.Text = "Export...";
            // 
            // linkAllWithZoho
            // 
            this.linkAllWithZoho.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.linkAllWithZoho.Location = new System.Drawing.Point(20, 507);
            this.linkAllWithZoho.Size = new System.Drawing.Size(110, 24);
            this.linkAllWithZoho.TabIndex = 2;
            this.linkAllWithZoho.Text = "Link with ZOHO";
            // 
            // refreshButton
            // 
            this.refreshButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.refreshButton.Location = new System.Drawing.Point(428, 507);
            this.refreshButton.Size = new System.Drawing.Size(94, 24);
            this.refreshButton.TabIndex = 1;
            this.refreshButton.Text = "Refresh...";
            // 
            // dataGrid
            // 
            this.dataGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dataGrid.Location = new System.Drawing.Point(3, 3);
            this.dataGrid.Size = new System.Drawing.Size(524, 498);
            this.dataGrid.TabIndex = 0;

            //
            // tabPage2
            //
            this.tabPage2.Controls.Add(this.generateLicenseFileButton);
            this.tabPage2.Controls.Add(this.browseLicenseFileButton);
            this.tabPage2.Controls.Add(this.licenseFileTextBox);
            this.tabPage2.Controls.Add(this.label4);
            this.tabPage2.Controls.Add(this.browseRegFileButton);
            this.tabPage2.Controls.Add(this.regFileDestTextBox);
            this.tabPage2.Controls.Add(this.label3);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(530, 536);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Generate License File";

            // 
            // generateLicenseFileButton
            // 
            this.generateLicenseFileButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.generateLicenseFileButton.Location = new System.Drawing.Point(444, 75);
            this.generateLicenseFileButton.Size = new System.Drawing.Size(78, 25);
            this.generateLicenseFileButton.TabIndex = 6;
            this.generateLicenseFileButton.Text = "Generate";
            this.generateLicenseFileButton.Click += new System.EventHandler(this.generateLicenseFileButton_Click);

            // 
            // browseLicenseFileButton
            // 
            this.browseLicenseFileButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.browseLicenseFileButton.Location = new System.Drawing.Point(444, 45);
            this.browseLicenseFileButton.Size = new System.Drawing.Size(78, 25);
            this.browseLicenseFileButton.TabIndex = 5;
            this.browseLicenseFileButton.Text = "browse";
            this.browseLicenseFileButton.Click += new System.EventHandler(this.browseLicenseFileButton_Click);

            // 
            // licenseFileTextBox
            // 
            this.licenseFileTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.licenseFileTextBox.Location = new System.Drawing.Point(105, 45);
            this.licenseFileTextBox.Size = new System.Drawing.Size(320, 20);
            this.licenseFileTextBox.TabIndex = 4;

            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(11, 48);
            this.label4.Size = new System.Drawing.Size(63, 13);
            this.label4.TabIndex = 3;
            this.label4.Text = "License File";

            // 
            // browseRegFileButton
            // 
            this.browseRegFileButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.browseRegFileButton.Location = new System.Drawing.Point(444, 18);
            this.browseRegFileButton.Size = new System.Drawing.Size(78, 25);
            this.browseRegFileButton.TabIndex = 2;
            this.browseRegFileButton.Text = "browse";
            this.browseRegFileButton.Click += new System.EventHandler(this.browseRegFileButton_Click);

            // 
            // regFileDestTextBox
            // 
            this.regFileDestTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.regFileDestTextBox.Location = new System.Drawing.Point(105, 19);
            this.regFileDestTextBox.Size = new System.Drawing.Size(320, 20);
            this.regFileDestTextBox.TabIndex = 1;

            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(11, 22);
            this.label3.Size = new System.Drawing.Size(82, 13);
            this.label3.TabIndex = 0;
            this.label3.Text = "Registration File";

            // 
            // browserPage
            // 
            this.browserPage.Controls.Add(this.linkAllWithZoho);
            this.browserPage.Controls.Add(this.exportButton);
            this.browserPage.Controls.Add(this.refreshButton);
            this.browserPage.Controls.Add(this.progressBar);
            this.browserPage.Controls.Add(this.dataGrid);
            this.browserPage.Location = new System.Drawing.Point(4, 22);
            this.browserPage.Size = new System.Drawing.Size(530, 536);
            this.browserPage.TabIndex = 2;
            this.browserPage.Text = "DB Browser";

            // 
            // LicenseManagerForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(538, 562);
            this.Controls.Add(this.tabControl1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "License Manager";
            this.responseEmailGroupBox.ResumeLayout(false);
            this.licenseGroupBox.ResumeLayout(false);
            this.responseEmailGroupBox.PerformLayout();
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.responseEmailCombo.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            this.browserPage.ResumeLayout(false);
            this.usagePage.ResumeLayout(false);
            this.emailsPage.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGrid)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Disposes the designer container when one exists, then lets the base form release its own
        /// resources.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components;
        private RadDropDownList responseEmailCombo;
        private RadLabel label1;
        private RadDropDownList emailBox;
        private RadLabel softwarComboLabel;
        /// <summary>
        /// Tree selector holding ProductTreeNode parents and SoftwareItem leaves; only a leaf
        /// selection drives templates and generation.
        /// </summary>
        private GuiTemplates.TemplateDropDownTreeBox softwareCombo;
        private RadGroupBox responseEmailGroupBox;
        private RadGroupBox licenseGroupBox;
        private RadTextBox licenseTextBox;
        private RadButton generateLicenseKeyButton;
        private Telerik.WinControls.UI.RadPageView tabControl1;
        private Telerik.WinControls.UI.RadPageViewPage tabPage1;
        private Telerik.WinControls.UI.RadPageViewPage tabPage2;
        private Telerik.WinControls.UI.RadPageViewPage usagePage;
        private Telerik.WinControls.UI.RadPageViewPage emailsPage;
        private RadButton generateLicenseFileButton;
        private RadButton browseLicenseFileButton;
        private RadTextBox licenseFileTextBox;
        private RadLabel label4;
        private RadButton browseRegFileButton;
        private RadTextBox regFileDestTextBox;
        private RadButton generateUSBKey;
        private RadLabel label3;
        private System.Windows.Forms.WebBrowser webBrowser;
        private RadPageViewPage browserPage;
        /// <summary>
        /// Bound to the LicenseInfo array from updateRegistrationDB; edits and button clicks act on
        /// those objects.
        /// </summary>
        private RadGridView dataGrid;
        private LicenseManager.Perspectives.ProductManagementPage productPage;
        private RadButton refreshButton;
        private RadButton linkAllWithZoho;
        private RadButton exportButton;
        /// <summary>
        /// Percentage bar for key generation, separate from progressBar, which counts bulk ZOHO
        /// linking.
        /// </summary>
        private System.Windows.Forms.ProgressBar multiMailProgress;
        private RadButton addEmailButton;
        private RadListView emailListBox;
        private Telerik.WinControls.Themes.Windows7Theme windows7Theme1;
        private Telerik.WinControls.Themes.Office2010BlackTheme officeBlackTheme;
        private Telerik.WinControls.Themes.TelerikMetroTheme metroTheme;
        private RadRadioButton annualLicenseRadio;
        private RadRadioButton perpetualLicenseRadio;
        /// <summary>
        /// Text parsed as whole days; the error message tells users to enter -1 for an unlimited
        /// duration.
        /// </summary>
        private RadTextBox terminalDuration;
        private RadDateTimePicker terminalDate;
        private RadDateTimePicker updateEndDate;
        private RadProgressBar progressBar;
    }
}
