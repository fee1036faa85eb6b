/*
 * Shows a two-pane editor for product releases: a tree on the left, grouped by product name, then
 * product, then Official or R&D releases, then major version, and a detail form on the right for
 * the selected node's release. The tree is rebuilt from the cached data-access singleton at
 * startup, every three minutes, and after each successful save. Selecting a node fills the form
 * and disables Commit Changes; editing a field enables it again. Saving goes through
 * passwordConfirm, and both the edit and add paths write through the DAO and then rebuild the
 * tree.
 */
using GuiTemplates.GenericTreeFiltering;
using RegistrationDataLayer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Telerik.WinControls;
using Telerik.WinControls.UI;
using LicenseManager.Sys;
using System.Drawing;

namespace LicenseManager.Perspectives {
    public class ProductManagementPage : RadPageViewPage {
        /// <summary>
        /// Border colour applied to the editable text boxes in the constructor so they match the
        /// rest of the form.
        /// </summary>
        private static Color BORDERCOLOR = Color.FromArgb(196, 199, 182);
        private static readonly string COMMIT_PW = "CHANGE_ME";
        /// <summary>
        /// Static, so it is shared by every instance of the page: once passwordConfirm caches the
        /// constant here, later saves from any page skip the prompt for the rest of the process.
        /// </summary>
        private static string enteredPassword = null;
        /// <summary>
        /// Shared data-access singleton; releases are read through its cache, which Timer_Tick
        /// clears before each periodic rebuild.
        /// </summary>
        private RegDbDAO_LocalCacheWrapper dao = RegDbDAO_LocalCacheWrapper.Instance;
        /// <summary>
        /// Records which tree paths were expanded before buildProductTree clears the nodes, and
        /// restores them afterwards.
        /// </summary>
        private PathBasedTreeExpansionStateManager expansionStateManager;

        private RadButton commitChangesButton = new RadButton();
        /// <summary>
        /// Set while one radio button is being changed from code, so the CheckStateChanged that
        /// this raises is ignored instead of looping.
        /// </summary>
        private bool suspendCheckSynch = false;
        private RadButton newReleaseButton = new RadButton();

        private Timer timer = new System.Windows.Forms.Timer();

        public ProductManagementPage() {
            InitializeComponent();
            // The expansion manager needs the tree that InitializeComponent created, so it must be
            // built after that call and before the first buildProductTree.
            expansionStateManager = new PathBasedTreeExpansionStateManager(productsTree);
            buildProductTree();
            Text = "Product Management";

            productsTree.SelectedNodeChanged += ProductsTree_SelectedNodeChanged;

            // 180000 ms is three minutes between cache clears and tree rebuilds.
            timer.Interval = 180000;
            timer.Tick += Timer_Tick;
            timer.Start();


            commitChangesButton.Text = "Commit Changes";
            newReleaseButton.Text = "New Release";

            versionTextBox.TextBoxElement.BackColor = Color.White;
            versionTextBox.TextBoxElement.BorderColor = BORDERCOLOR;
            urlTextBox.TextBoxElement.BackColor = Color.White;
            urlTextBox.TextBoxElement.BorderColor = BORDERCOLOR;
            releaseNotesTextBox.TextBoxElement.Border.ForeColor = BORDERCOLOR;
            releaseNotesTextBox.TextBoxElement.BackColor = Color.White;

            releaseNotesTextBox.AcceptsReturn = true;
            // Lifts the length cap so long release notes are not cut off.
            releaseNotesTextBox.MaxLength = int.MaxValue;

            commitChangesButton.Enabled = false;
            // Places the button 131 px from the right and 30 px from the bottom of the detail
            // pane; the bottom-right anchor below keeps it there when the pane is resized.
            commitChangesButton.Location = new System.Drawing.Point(this.splitPanel2.Width - 131, this.splitPanel2.Height - 30);
            this.splitPanel2.Controls.Add(commitChangesButton);
            commitChangesButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

            // Sits to the left of Commit Changes with a 10 px gap on the same row, using the
            // button's default width at this point.
            newReleaseButton.Location = new System.Drawing.Point(commitChangesButton.Left - (newReleaseButton.Width + 10), commitChangesButton.Top);
            newReleaseButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;



            releaseNotesTextBox.KeyDown += ReleaseNotesTextBox_KeyDown;
            // Any edit to notes, version or URL enables Commit Changes;
            // ProductsTree_SelectedNodeChanged disables it again after loading a node.
            releaseNotesTextBox.TextChanged += dbEntryChanged;
            rndCheckButton.CheckStateChanged += checkStateChanged;
            versionTextBox.TextChanged += dbEntryChanged;
            urlTextBox.TextChanged += dbEntryChanged;
            commitChangesButton.Click += CommitChangesButton_Click;
            newReleaseButton.Click += NewReleaseButton_Click;
            this.splitPanel2.Controls.Add(newReleaseButton);

            this.productsTree.ItemHeight = 25;
            
        }

        /// <summary>
        /// Keeps the two radio buttons mutually exclusive: the sender's state decides the other's,
        /// and the guard flag stops the partner's own CheckStateChanged from running this logic
        /// again. A user change also enables Commit Changes.
        /// </summary>
        private void checkStateChanged(object sender, EventArgs e) {
            if (!suspendCheckSynch) {
                suspendCheckSynch = true;
                RadRadioButton uncheck;
                uncheck = (sender == this.officialCheckButton) ? rndCheckButton : officialCheckButton;
                RadRadioButton check = ((RadRadioButton)sender);

                uncheck.IsChecked = !check.IsChecked;
                suspendCheckSynch = false;
                this.commitChangesButton.Enabled = true;
            }
        }

        /// <summary>
        /// Drops the cached releases so the rebuild reads current data; the selected path and
        /// expanded nodes survive the rebuild.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e) {
            dao.ClearReleasesCache();
            buildProductTree();
        }

        /// <summary>
        /// Opens the new-release dialog prefilled from the selected node's product and release, or
        /// empty when no release node is selected.
        /// </summary>
        private void NewReleaseButton_Click(object sender, EventArgs e) {
            var currentTN = getSelectedRelease();
            NewReleaseForm f;
            if (currentTN != null) {
                f = new NewReleaseForm(currentTN.Product, currentTN.Release);
            } else {
                f = new NewReleaseForm(null, null);
            }
            f.StartPosition = FormStartPosition.CenterParent;
            f.Icon = this.FindForm().Icon;
            f.ShowInTaskbar = false;
            var dialogResult = f.ShowDialog(this.FindForm());
            // The && short-circuits, so the password is asked for only after the dialog returns
            // OK, and nothing is written when either step is cancelled.
            if (dialogResult == DialogResult.OK && passwordConfirm()) {
                dao.AddRelease(f.getRelease());
                buildProductTree();
            }
        }

        /// <summary>
        /// Saves the form over the selected release. A warning is shown only when the trimmed
        /// version text differs from the stored one: stored "1.2.0" with " 1.2.0 " in the box goes
        /// straight to the password step, while "1.3.0" asks first.
        /// </summary>
        private void CommitChangesButton_Click(object sender, EventArgs e) {
            var currentTN = getSelectedRelease();
            var result = DialogResult.Yes; if (currentTN != null && !currentTN.Release.VersionNumber.Trim().Equals(versionTextBox.Text.Trim())) {
                result = Telerik.WinControls.RadMessageBox.Show(this, 
                  "Are you absolutely sure you want to EDIT an existing release or was that a mistake?\n" +
                  "If you want make a new release or a tag update, please click on \"New Release\" instead!\n\n" + 
                  "So... You really wanna do this... Punk?",
                  "Are you sure that was on purpose?",
                  System.Windows.Forms.MessageBoxButtons.YesNo, Telerik.WinControls.RadMessageIcon.Question);
            }

            // A release node must be selected; otherwise nothing happens, even after a Yes.
            if (result == DialogResult.Yes && currentTN != null && passwordConfirm() ) {
                // The release ID, product ID and release date come from the selected node and are
                // not editable here. URL, notes and version come from the form, and the official
                // flag comes from the Official radio button.
                ProductRelease changes = new ProductRelease(currentTN.Release.ReleaseID, currentTN.Product.ProductID, urlTextBox.Text, releaseNotesTextBox.Text, versionTextBox.Text, currentTN.Release.ReleaseDate, this.officialCheckButton.CheckState == System.Windows.Forms.CheckState.Checked, true);
                dao.UpdateRelease(changes);
                buildProductTree();
            }
        }

        /// <summary>
        /// Returns true at once when the cached text equals the constant. Otherwise it adds a
        /// password box to the shared RadMessageBox instance, shows it, and accepts any entered
        /// text that contains the constant, caching that text. Text that only contains the constant
        /// passes now but fails the equality check next time, so the user is prompted again.
        /// </summary>
        private bool passwordConfirm() {
            if (enteredPassword == null || !enteredPassword.Equals(COMMIT_PW)) {
                var pwBox = new RadTextBox();
                pwBox.NullText = "Password";
                pwBox.PasswordChar = '\u2022';
                pwBox.Text = "";
                pwBox.Location = new System.Drawing.Point(53, 35); // fixes overlap issue with image
                pwBox.Size = new System.Drawing.Size(320, 130);
                // RadMessageBox.Instance is a shared dialog, so the added box has to be removed
                // again on every exit path, which the ResetMessageBox calls do.
                RadMessageBox.Instance.Controls.Add(pwBox);
                pwBox.BringToFront();
                if (RadMessageBox.Show("Enter Password!\nPlease be aware that these changes will be made in the database!\n\n\n\n", "Update Product", System.Windows.Forms.MessageBoxButtons.OKCancel, Telerik.WinControls.RadMessageIcon.Question) == DialogResult.OK) {
                    // ResetMessageBox runs right after the dialog closes and before the text is
                    // read; after a cancel it runs below, so the text box never stays on the box.
                    TelerikExtensionMethods.ResetMessageBox();
                    if (pwBox.Text.Contains(COMMIT_PW)) {
                        enteredPassword = pwBox.Text;
                        return true;
                    }
                }
                TelerikExtensionMethods.ResetMessageBox();
                return false;
            } else {
                return true;
            }
        }

        private void dbEntryChanged(object sender, EventArgs e) {
            commitChangesButton.Enabled = true;
        }

        private void ReleaseNotesTextBox_KeyDown(object sender, KeyEventArgs e) {
        }

        /// <summary>
        /// Returns the selected node only when it is a ProductReleaseNode; group roots built as
        /// plain RadTreeNode yield null.
        /// </summary>
        private ProductReleaseNode getSelectedRelease() {
            if (productsTree.SelectedNode is ProductReleaseNode) {
                return (ProductReleaseNode)productsTree.SelectedNode;
            } else {
                return null;
            }
        }

        /// <summary>
        /// Tree node carrying a product and one of its releases. Product, group and leaf nodes all
        /// use it, so selecting any of them loads a concrete release into the form.
        /// </summary>
        public class ProductReleaseNode : RadTreeNode {
            RegistrationDataLayer.Product p;
            RegistrationDataLayer.ProductRelease release;

            public ProductReleaseNode(Product p, ProductRelease release, String name) {
                this.p = p;
                this.release = release;
                this.Text = name;
            }

            public Product Product {
                get { return p; }
            }

            public ProductRelease Release {
                get { return release; }
            }
        }

        class ReleaseGroupNode : RadTreeNode {
            public ReleaseGroupNode(String name) : base(name) {
                
            }
        }

        /// <summary>
        /// Fills the form from the selected node's product and release. Setting the text boxes
        /// raises dbEntryChanged, so Commit Changes is disabled last, after all fields are loaded.
        /// For nodes that are not releases, the fields keep their old values but Commit is still
        /// disabled.
        /// </summary>
        private void ProductsTree_SelectedNodeChanged(object sender, RadTreeViewEventArgs e) {
            if (productsTree.SelectedNode is ProductReleaseNode) {
                var rel = getSelectedRelease();
                var p = rel.Product;
                var release = rel.Release;

                productNameTextBox.Text = p.ProductName + " " + p.ExternelName;
                productIDTextBox.Text = p.ProductID;
                versionTypeTextBox.Text = p.SoftwareVersionType;
                versionTextBox.Text = release.VersionNumber;
                urlTextBox.Text = release.UpdateURL;
                // Raising the flag makes checkStateChanged skip both its sync and its enabling of
                // Commit while the buttons are set from the stored flag.
                suspendCheckSynch = true;
                officialCheckButton.CheckState = release.IsOfficialRelease ? CheckState.Checked : CheckState.Unchecked;
                rndCheckButton.CheckState = release.IsOfficialRelease ? CheckState.Unchecked : CheckState.Checked;
                suspendCheckSynch = false;
                releaseDateTextBox.Text = release.ReleaseDate.ToString("yyyy-MM-dd");
                releaseNotesTextBox.Text = release.ReleaseNotes;
                releaseNotesTextBox.Invalidate();
            }
            commitChangesButton.Enabled = false;
        }

        /// <summary>
        /// Rebuilds the whole tree. Before clearing, it saves the selected node's FullPath and the
        /// expansion state. After rebuilding, it restores the expansion and then reselects the node
        /// by path. When that path no longer exists, nothing is selected.
        /// </summary>
        private void buildProductTree() {
            string currentSelection = null;
            if (productsTree.SelectedNode != null) {
                currentSelection = productsTree.SelectedNode.FullPath;
            }

            expansionStateManager.RecordExpansionState();
            productsTree.BeginUpdate();

            this.productsTree.Nodes.Clear();


            Product[] products = dao.getAllProducts();

            // Groups products by ProductName, so variants sharing a name end up under one root
            // node.
            Dictionary<string, List<Product>> nestedProducts = new Dictionary<string, List<Product>>();
            for (int i = 0; i < products.Length; i++) {
                if (!nestedProducts.ContainsKey(products[i].ProductName)) {
                    nestedProducts[products[i].ProductName] = new List<Product>();
                }
                nestedProducts[products[i].ProductName].Add(products[i]);
            }
            foreach (var productGroup in nestedProducts) {
                RadTreeNode treeNode = new RadTreeNode(productGroup.Key);
                // Set for any non-deprecated product, even one with no releases. A group whose
                // only live product has zero releases still gets an empty root, while a group of
                // only deprecated products is left out.
                bool foundOnce = false;
                foreach (var p in productGroup.Value) {
                    if (!p.IsDeprecated) {
                        foundOnce = true;
                        List<ProductRelease> releases = dao.getAllReleases(p.ProductID);
                        if (releases.Count > 0) {
                            List<ProductRelease> officialReleases = releases.Where(r => r.IsOfficialRelease).ToList();
                            List<ProductRelease> rndReleases = releases.Where(r => !r.IsOfficialRelease).ToList();

                            ProductReleaseNode productNode = null;
                            // The product node takes its release from the first group built,
                            // Official when there is one, else R&D. That is the top entry of that
                            // group's descending sort.
                            var pnc = this.buildReleaseGroupNode(p, officialReleases, "Official Releases", true);
                            if (pnc != null) {
                                if (productNode == null) {
                                    productNode = new ProductReleaseNode(p, pnc.Release, p.DisplayName);
                                    productNode.Image = IconHandler.getIconFromResourceAsImage(p.ProductName, 20);
                                }
                                productNode.Nodes.Add(pnc);
                            }
                            pnc = this.buildReleaseGroupNode(p, rndReleases, "R&D Releases", true);
                            if (pnc != null) {
                                if (productNode == null) {
                                    productNode = new ProductReleaseNode(p, pnc.Release, p.DisplayName);
                                    productNode.Image = IconHandler.getIconFromResourceAsImage(p.ProductName, 20);
                                }
                                productNode.Nodes.Add(pnc);
                            }
                            if (productNode != null) {
                                treeNode.Nodes.Add(productNode);
                            }
                        }
                    }
                }
                if (foundOnce) {
                    treeNode.Image = IconHandler.getIconFromResourceAsImage(productGroup.Key, 20);                                    
                    this.productsTree.Nodes.Add(treeNode);
                }
            }            

            // Expansion must be restored while updates are still suspended and before reselecting,
            // so the restored path is visible when selected.
            expansionStateManager.RevertTreeExpansionState();
            productsTree.EndUpdate();

            if (currentSelection != null) {
                var r = productsTree.GetNodeByPath(currentSelection);
                if (r != null) {
                    productsTree.SelectedNode = r;
                }
            }
        }

        /// <summary>
        /// Sorts the list in place and reverses it, so releases[0] is the highest by
        /// ProductRelease's own ordering, and the group node carries that release. With splitting
        /// on, it recurses once per major version with splitting off, so those calls make leaf
        /// nodes. Example: majors 3, 1, 3 give child nodes "&lt;name&gt; 3" with two leaves, then
        /// "&lt;name&gt; 1" with one. An empty or null list returns null, and callers skip it.
        /// </summary>
        private ProductReleaseNode buildReleaseGroupNode(Product p, List<ProductRelease> releases, String nodeName, bool splitByMajorVersion) {
            if (releases != null && releases.Count > 0) {
                releases.Sort(); releases.Reverse();

                ProductReleaseNode releaseGroup = new ProductReleaseNode(p, releases[0], nodeName);

                if (splitByMajorVersion) {
                    Dictionary<int, List<ProductRelease>> grouped = new Dictionary<int, List<ProductRelease>>();
                    foreach (var release in releases) {
                        int majorVersion = release.MajorVersion;
                        List<ProductRelease> group;
                        if (!grouped.TryGetValue(majorVersion, out group)) {
                            group = new List<ProductRelease>();
                            grouped[majorVersion] = group;
                        }
                        group.Add(release);
                    }
                    // Orders the major-version groups descending, so the newest major version is
                    // listed first.
                    foreach (var grpPair in grouped.OrderByDescending(x => x.Key).ToList()) {
                        var newNode = buildReleaseGroupNode(p, grpPair.Value, p.ProductName + " " + grpPair.Key.ToString(), false);
                        if (newNode != null) {
                            releaseGroup.Nodes.Add(newNode);
                        }
                    }
                } else {
                    foreach (ProductRelease r in releases) {
                        releaseGroup.Nodes.Add(new ProductReleaseNode(p, r, r.VersionNumber));
                    }
                }
                return releaseGroup;
            } else {
                return null;
            }
        }

        #region Component Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        // NOTE: The following procedure is required by the Component Designer
        // It can be modified using the Component Designer.  
        // Do not modify it using the code editor.
        private void InitializeComponent() {
            this.radSplitContainer1 = new Telerik.WinControls.UI.RadSplitContainer();
            this.splitPanel1 = new Telerik.WinControls.UI.SplitPanel();
            this.productsTree = new Telerik.WinControls.UI.RadTreeView();
            this.splitPanel2 = new Telerik.WinControls.UI.SplitPanel();
            this.releaseNotesTextBox = new GuiTemplates.MultiLineTextEditorTemplate();
            this.productIDTextBox = new Telerik.WinControls.UI.RadTextBox();
            this.releaseDateTextBox = new Telerik.WinControls.UI.RadTextBox();
            this.urlTextBox = new Telerik.WinControls.UI.RadTextBoxControl();
            this.versionTextBox = new Telerik.WinControls.UI.RadTextBoxControl();
            this.versionTypeTextBox = new Telerik.WinControls.UI.RadTextBox();
            this.productNameTextBox = new Telerik.WinControls.UI.RadTextBox();
            this.radLabel8 = new Telerik.WinControls.UI.RadLabel();
            this.radLabel7 = new Telerik.WinControls.UI.RadLabel();
            this.releaseDateLabel = new Telerik.WinControls.UI.RadLabel();
            this.radLabel4 = new Telerik.WinControls.UI.RadLabel();
            this.radLabel3 = new Telerik.WinControls.UI.RadLabel();
            this.radLabel2 = new Telerik.WinControls.UI.RadLabel();
            this.radLabel1 = new Telerik.WinControls.UI.RadLabel();
            this.releaseTypeLabel = new Telerik.WinControls.UI.RadLabel();
            this.officialCheckButton = new Telerik.WinControls.UI.RadRadioButton();
            this.rndCheckButton = new Telerik.WinControls.UI.RadRadioButton();
            ((System.ComponentModel.ISupportInitialize)(this.radSplitContainer1)).BeginInit();
            this.radSplitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitPanel1)).BeginInit();
            this.splitPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.productsTree)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitPanel2)).BeginInit();
            this.splitPanel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.productIDTextBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.releaseDateTextBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.urlTextBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.versionTextBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.versionTypeTextBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.productNameTextBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel8)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel7)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.releaseDateLabel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel1)).BeginInit();
            this.SuspendLayout();
            // 
            // radSplitContainer1
            // 
            this.radSplitContainer1.Controls.Add(this.splitPanel1);
            this.radSplitContainer1.Controls.Add(this.splitPanel2);
            this.radSplitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.radSplitContainer1.Location = new System.Drawing.Point(0, 0);
            this.radSplitContainer1.RootElement.MinSize = new System.Drawing.Size(0, 0);
            this.radSplitContainer1.Size = new System.Drawing.Size(1031, 576);
            this.radSplitContainer1.TabIndex = 0;
            this.radSplitContainer1.TabStop = false;
            // 
            // splitPanel1
            // 
            this.splitPanel1.Controls.Add(this.productsTree);
            this.splitPanel1.Location = new System.Drawing.Point(0, 0);
            this.splitPanel1.RootElement.MinSize = new System.Drawing.Size(0, 0);
            this.splitPanel1.Size = new System.Drawing.Size(315, 576);
            this.splitPanel1.SizeInfo.AutoSizeScale = new System.Drawing.SizeF(-0.1932814F, 0F);
            this.splitPanel1.SizeInfo.SplitterCorrection = new System.Drawing.Size(-199, 0);
            this.splitPanel1.TabIndex = 0;
            this.splitPanel1.TabStop = false;
            // 
            // productsTree
            // 
            this.productsTree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.productsTree.Location = new System.Drawing.Point(0, 0);
            this.productsTree.Size = new System.Drawing.Size(315, 576);
            this.productsTree.SpacingBetweenNodes = -1;
            this.productsTree.TabIndex = 0;
            this.productsTree.Text = "radTreeView1";
            // 
            // splitPanel2
            // 
            this.splitPanel2.BackColor = System.Drawing.Color.White;
            this.splitPanel2.Controls.Add(this.releaseNotesTextBox);
            this.splitPanel2.Controls.Add(this.releaseTypeLabel);
            this.splitPanel2.Controls.Add(this.officialCheckButton);
            this.splitPanel2.Controls.Add(this.rndCheckButton);
            this.splitPanel2.Controls.Add(this.productIDTextBox);
            this.splitPanel2.Controls.Add(this.releaseDateTextBox);
            this.splitPanel2.Controls.Add(this.urlTextBox);
            this.splitPanel2.Controls.Add(this.versionTextBox);
            this.splitPanel2.Controls.Add(this.versionTypeTextBox);
            this.splitPanel2.Controls.Add(this.productNameTextBox);
            this.splitPanel2.Controls.Add(this.radLabel8);
            this.splitPanel2.Controls.Add(this.radLabel7);
            this.splitPanel2.Controls.Add(this.releaseDateLabel);
            this.splitPanel2.Controls.Add(this.radLabel4);
            this.splitPanel2.Controls.Add(this.radLabel3);
            this.splitPanel2.Controls.Add(this.radLabel2);
            this.splitPanel2.Controls.Add(this.radLabel1);
            this.splitPanel2.Location = new System.Drawing.Point(319, 0);
            this.splitPanel2.RootElement.MinSize = new System.Drawing.Size(0, 0);
            this.splitPanel2.Size = new System.Drawing.Size(712, 576);
            this.splitPanel2.SizeInfo.AutoSizeScale = new System.Drawing.SizeF(0.1932814F, 0F);
            this.splitPanel2.SizeInfo.SplitterCorrection = new System.Drawing.Size(199, 0);
            this.splitPanel2.TabIndex = 1;
            this.splitPanel2.TabStop = false;
            // 
            // releaseNotesTextBox
            // 
            this.releaseNotesTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.releaseNotesTextBox.AutoSize = false;
            this.releaseNotesTextBox.Location = new System.Drawing.Point(145, 227);
            this.releaseNotesTextBox.Multiline = true;
            this.releaseNotesTextBox.Size = new System.Drawing.Size(546, 310);
            this.releaseNotesTextBox.TabIndex = 8;
            this.releaseNotesTextBox.ScrollBars = ScrollBars.Both;
            // 
            // releaseTypeLabel
            // 
            this.releaseTypeLabel.Location = new System.Drawing.Point(20, 198);
            this.releaseTypeLabel.Size = new System.Drawing.Size(84, 18);
            this.releaseTypeLabel.TabIndex = 4;
            this.releaseTypeLabel.Text = "Release Type";
            // 
            // officialCheckButton
            // 
            this.officialCheckButton.Location = new System.Drawing.Point(145, 198);
            this.officialCheckButton.Text = "Official";
            // 
            // rndCheckButton
            // 
            this.rndCheckButton.Location = new System.Drawing.Point(220, 198);
            this.rndCheckButton.Text = "R&D";
            // 
            // productIDTextBox
            // 
            this.productIDTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.productIDTextBox.Location = new System.Drawing.Point(145, 167);
            this.productIDTextBox.ReadOnly = true;
            this.productIDTextBox.Size = new System.Drawing.Size(546, 20);
            this.productIDTextBox.TabIndex = 8;
            // 
            // releaseDateTextBox
            // 
            this.releaseDateTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.releaseDateTextBox.Location = new System.Drawing.Point(145, 137);
            this.releaseDateTextBox.ReadOnly = true;
            this.releaseDateTextBox.Size = new System.Drawing.Size(546, 20);
            this.releaseDateTextBox.TabIndex = 8;
            // 
            // urlTextBox
            // 
            this.urlTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.urlTextBox.Location = new System.Drawing.Point(145, 107);
            this.urlTextBox.Multiline = false;
            this.urlTextBox.Size = new System.Drawing.Size(546, 20);
            this.urlTextBox.TabIndex = 8;
            // 
            // versionTextBox
            // 
            this.versionTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.versionTextBox.Location = new System.Drawing.Point(145, 77);
            this.versionTextBox.Size = new System.Drawing.Size(546, 20);
            this.versionTextBox.TabIndex = 8;
            this.versionTextBox.Multiline = false;
            // 
            // versionTypeTextBox
            // 
            this.versionTypeTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.versionTypeTextBox.Location = new System.Drawing.Point(145, 47);
            this.versionTypeTextBox.ReadOnly = true;
            this.versionTypeTextBox.Size = new System.Drawing.Size(546, 20);
            this.versionTypeTextBox.TabIndex = 7;
            // 
            // productNameTextBox
            // 
            this.productNameTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.productNameTextBox.Location = new System.Drawing.Point(145, 17);
            this.productNameTextBox.ReadOnly = true;
            this.productNameTextBox.Size = new System.Drawing.Size(546, 20);
            this.productNameTextBox.TabIndex = 6;
            // 
            // radLabel8
            // 
            this.radLabel8.Location = new System.Drawing.Point(20, 228);
            this.radLabel8.Size = new System.Drawing.Size(77, 18);
            this.radLabel8.TabIndex = 2;
            this.radLabel8.Text = "Release Notes";
            // 
            // radLabel7
            // 
            this.radLabel7.Location = new System.Drawing.Point(20, 168);
            this.radLabel7.Size = new System.Drawing.Size(59, 18);
            this.radLabel7.TabIndex = 1;
            this.radLabel7.Text = "Product ID";
            // 
            // releaseDateLabel
            // 
            this.releaseDateLabel.Location = new System.Drawing.Point(20, 138);
            this.releaseDateLabel.Size = new System.Drawing.Size(84, 18);
            this.releaseDateLabel.TabIndex = 4;
            this.releaseDateLabel.Text = "Release Date";
            // 
            // radLabel4
            // 
            this.radLabel4.Location = new System.Drawing.Point(20, 108);
            this.radLabel4.Size = new System.Drawing.Size(98, 18);
            this.radLabel4.TabIndex = 3;
            this.radLabel4.Text = "Latest Update URL";
            // 
            // radLabel3
            // 
            this.radLabel3.Location = new System.Drawing.Point(20, 78);
            this.radLabel3.Size = new System.Drawing.Size(76, 18);
            this.radLabel3.TabIndex = 2;
            this.radLabel3.Text = "Latest Version";
            // 
            // radLabel2
            // 
            this.radLabel2.Location = new System.Drawing.Point(20, 48);
            this.radLabel2.Size = new System.Drawing.Size(113, 18);
            this.radLabel2.TabIndex = 1;
            this.radLabel2.Text = "Product Version Type";
            // 
            // radLabel1
            // 
            this.radLabel1.Location = new System.Drawing.Point(20, 18);
            this.radLabel1.Size = new System.Drawing.Size(78, 18);
            this.radLabel1.TabIndex = 0;
            this.radLabel1.Text = "Product Name";
            // 
            // ProductManagementPage
            // 
            this.Controls.Add(this.radSplitContainer1);
            this.Size = new System.Drawing.Size(1031, 576);
            ((System.ComponentModel.ISupportInitialize)(this.radSplitContainer1)).EndInit();
            this.radSplitContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitPanel1)).EndInit();
            this.splitPanel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.productsTree)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitPanel2)).EndInit();
            this.splitPanel2.ResumeLayout(false);
            this.splitPanel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.productIDTextBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.releaseDateTextBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.urlTextBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.versionTextBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.versionTypeTextBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.productNameTextBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel8)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel7)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.releaseDateLabel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.ComponentModel.IContainer components;
        private Telerik.WinControls.UI.RadSplitContainer radSplitContainer1;
        private Telerik.WinControls.UI.SplitPanel splitPanel1;
        /// <summary>
        /// Left pane tree; its nodes are replaced wholesale by buildProductTree.
        /// </summary>
        private Telerik.WinControls.UI.RadTreeView productsTree;
        private Telerik.WinControls.UI.SplitPanel splitPanel2;
        private GuiTemplates.MultiLineTextEditorTemplate releaseNotesTextBox;
        private Telerik.WinControls.UI.RadTextBox productIDTextBox;
        private Telerik.WinControls.UI.RadTextBox releaseDateTextBox;
        private Telerik.WinControls.UI.RadTextBoxControl urlTextBox;
        private Telerik.WinControls.UI.RadTextBoxControl versionTextBox;
        private Telerik.WinControls.UI.RadTextBox versionTypeTextBox;
        private Telerik.WinControls.UI.RadTextBox productNameTextBox;
        private Telerik.WinControls.UI.RadLabel radLabel8;
        private Telerik.WinControls.UI.RadLabel radLabel7;
        private Telerik.WinControls.UI.RadLabel releaseDateLabel;
        private Telerik.WinControls.UI.RadLabel radLabel4;
        private Telerik.WinControls.UI.RadLabel releaseTypeLabel;
        /// <summary>
        /// Official and R&amp;D together record the release type; only the Official state is
        /// written on commit.
        /// </summary>
        private Telerik.WinControls.UI.RadRadioButton officialCheckButton;
        private Telerik.WinControls.UI.RadRadioButton rndCheckButton;
        private Telerik.WinControls.UI.RadLabel radLabel3;
        private Telerik.WinControls.UI.RadLabel radLabel2;
        private Telerik.WinControls.UI.RadLabel radLabel1;

    }
}
