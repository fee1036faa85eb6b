/*
 * Lets the user browse and edit per-product HTML reply-email templates. When the panel is built,
 * init fills the tree with licensed products grouped under their product name. Selecting a product
 * leaf resolves that product's folder under the reply-email folder, creating it if needed, then
 * lists the folder's .html files in the combo and preselects body.html. Choosing a combo entry
 * copies that file into memory and shows it in the embedded browser. A red overlay covers the
 * browser when LicenseManagerForm.checkEmailValidity rejects the file. The two buttons add a
 * skeleton template or open the selected file in Word, and both depend on the tree selection and
 * the combo contents kept by the selection handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Telerik.WinControls;
using Telerik.WinControls.UI;
using EnvironmentVariables;
using System.Diagnostics;
using System.Text.RegularExpressions;
using GuiTemplates;

namespace LicenseManager.Perspectives
{
    public class EmailEditorPanel : UserControl
    {
        private IContainer components;
        private RadDropDownList responseEmailCombo;
        /// <summary>
        /// Shared singleton instance; it is read only in init to fetch the product list.
        /// </summary>
        RegDbDAO_LocalCacheWrapper dao = RegDbDAO_LocalCacheWrapper.Instance;
        RadTreeView productsTree;
        private RadPanel buttonPanel;
        private WebBrowser webBrowser;
        private RadButton openInWordButton;
        /// <summary>
        /// Created as a field initializer so it already exists when InitializeComponent styles it
        /// and adds it to fillPanel.
        /// </summary>
        RadLabel emailInvalidOverlayLabel = new RadLabel();
        RadButton newTemplateButton;
        public EmailEditorPanel()
        {
            InitializeComponent();
            // Set before init adds any nodes, so groups and products appear in ascending text
            // order.
            productsTree.SortOrder = SortOrder.Ascending;
            productsTree.SelectedNodeChanged += productsTree_SelectedNodeChanged;
            init();
        }

        private void productsTree_SelectedNodeChanged(object sender, RadTreeViewEventArgs e)
        {
            // Null when a group node or nothing is selected; then only the template button is
            // disabled and the combo and preview keep their state.
            string dir = getSelectedProductEmailDir();
            newTemplateButton.Enabled = dir != null;
            if (dir != null)
            {
                // Full paths, in no guaranteed order; each one becomes a combo item.
                string[] responseEmails = Directory.GetFiles(dir,"*.html");
                // Stays 0, the first file, when no item's Text equals body.html ignoring case.
                int preselectItem = 0;
                // Detached while the items are cleared so that nulling the selection does not
                // trigger a preview load. It is attached again only when the folder holds at least
                // one .html file; otherwise the old product's preview is cleared.
                responseEmailCombo.SelectedIndexChanged -= responseEmailCombo_SelectedIndexChanged;
                responseEmailCombo.SelectedItem = null;
                responseEmailCombo.Items.Clear();
               if (responseEmails.Length > 0)
                { 
                    for(int i = 0; i < responseEmails.Length; i++)
                    { 
						var item  = new LicenseManagerForm.ResponseEmailItem(responseEmails[i]);
						if (item.Text.Equals("body.html", StringComparison.OrdinalIgnoreCase))
						{
							preselectItem = i;
						}
						responseEmailCombo.Items.Add(item);
					}
                    responseEmailCombo.SelectedIndexChanged += responseEmailCombo_SelectedIndexChanged;
                    // The handler is attached again before the index is set, so this assignment
                    // fires it and loads the preselected file into the browser.
                    responseEmailCombo.SelectedIndex = preselectItem;
                    responseEmailCombo.Enabled = true;
                    newTemplateButton.Enabled = true;
                }
                else
                {
                    responseEmailCombo.Enabled = false;
                    // Hides the warning, which may still be showing for the previous product's
                    // file.
                    emailInvalidOverlayLabel.Visible = false;
                    webBrowser.DocumentStream = new MemoryStream();
                }
            }
        }

        /// <summary>
        /// Creates &lt;input&gt;.html in the selected product's folder with an empty skeleton.
        /// An existing file of the same name is kept and the user is told. The list is rebuilt
        /// afterwards whether or not the dialog was confirmed.
        /// </summary>
        private void newTemplateButton_Click(object sender, EventArgs e)
        {
            string dir = getSelectedProductEmailDir();
            if(dir != null)
            {
                //start input form
                SimpleTextInputForm form = new SimpleTextInputForm("Generate new Template", "", new Regex(@"\w+"), true, true);
                // The panel must be hosted on a form, because the result of FindForm is used
                // without a null check.
                form.Icon = FindForm().Icon;
                form.NullText = "Template Name";
                // The OK-and-exists test runs first, and the else branch checks DialogResult again
                // so a cancelled dialog writes nothing. Example: the input renewal is checked as
                // dir/renewal.html.
                if(form.ShowDialog() == DialogResult.OK && File.Exists(dir + "/" + form.getUserInputText() + ".html"))
                {
                    RadMessageBox.Show(this, "A template named \"" + form.getUserInputText() + "\" already exists!", "Create New Template", MessageBoxButtons.OK, RadMessageIcon.Exclamation);
                }
                else if(form.DialogResult == DialogResult.OK)
                {
                    // The existing-file case was handled above, so this only ever creates a new
                    // file holding the styled, empty-bodied skeleton.
                    StreamWriter sWriter = new StreamWriter(dir + "/" + form.getUserInputText() + ".html");
                    sWriter.WriteLine("<html>\n<head>\n<meta http-equiv=\"content-type\" content=\"text/html; \"><title></title><style>a, a:hover, a:active, a:visited { color:#2B98D4;Text-decoration:none; }p.normal {font-family:\"Calibri\",Calibri,sans-serif;}p.mono {font-family:\"Courier New\",Calibri,Verdana,monospace;}</style></head><body text=\"#000000\" bgcolor=\"#FFFFFF\"></body></html>");
                    sWriter.Close();
                }
                //update panel
                productsTree_SelectedNodeChanged(null, null);
            }
        }

        /// <summary>
        /// Tree leaf that carries its product record; getSelectedProductEmailDir uses this type to
        /// tell leaves apart from group nodes.
        /// </summary>
        public class ProductNode : RadTreeNode
        {
            public readonly RegistrationDataLayer.Product Product;
            public ProductNode(RegistrationDataLayer.Product p)
            {
                this.Text = p.DisplayName;
                this.Product = p;
            }
        }

        /// <summary>
        /// Previews the selected template and updates the overlay. With no selection, or an item of
        /// another type, the browser is blanked.
        /// </summary>
        private void responseEmailCombo_SelectedIndexChanged(object sender, Telerik.WinControls.UI.Data.PositionChangedEventArgs e)
        {
            if (responseEmailCombo.SelectedItem != null && responseEmailCombo.SelectedItem is LicenseManagerForm.ResponseEmailItem)
            {
                //load new html file in browser.documentstream
                LicenseManagerForm.ResponseEmailItem item = (LicenseManagerForm.ResponseEmailItem)responseEmailCombo.SelectedItem;
                // FileShare.ReadWrite lets the file be read while another program, such as Word
                // started by the edit button, has it open for writing.
                FileStream fs = new FileStream(item.FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                // The file is copied into memory so its handle is closed at once rather than held
                // by the browser.
                MemoryStream mem = new MemoryStream();
                fs.CopyTo(mem);
                fs.Close();
                // CopyTo leaves the position at the end, so the stream is rewound before the
                // browser reads it.
                mem.Seek(0, SeekOrigin.Begin);
                webBrowser.DocumentStream = mem;
                // The overlay text reports a missing [SERIAL] tag whenever the check fails.
                emailInvalidOverlayLabel.Visible = !LicenseManagerForm.checkEmailValidity(item.FilePath);
                return;
            }
            webBrowser.DocumentStream = new MemoryStream();
        }
        /// <summary>
        /// Makes one top-level node per product name, each holding a ProductNode for every product
        /// with RequiresLicense set. A name with no licensed product gets no group. Example: two
        /// licensed products named X with different version types give node X with two children.
        /// </summary>
        private void init()
        {
            productsTree.Nodes.Clear();
            RegistrationDataLayer.Product[] products = dao.getAllProducts();
            Dictionary<string, List<RegistrationDataLayer.Product>> productGroups = new Dictionary<string, List<RegistrationDataLayer.Product>>();
            for (int i = 0; i < products.Length; i++)
            {
                if (products[i].RequiresLicense)
                {
                    if (!productGroups.ContainsKey(products[i].ProductName))
                    {
                        productGroups[products[i].ProductName] = new List<RegistrationDataLayer.Product>();
                    }
                    productGroups[products[i].ProductName].Add(products[i]);
                }
            }
            foreach (KeyValuePair<string, List<RegistrationDataLayer.Product>> producrGroup in productGroups)
            {
                RadTreeNode main = new RadTreeNode(producrGroup.Key);
                foreach (RegistrationDataLayer.Product producr in producrGroup.Value)
                {
                    main.Nodes.Add(new ProductNode(producr));
                }
                // The icon is looked up by the group's product name at size 20.
                main.Image = IconHandler.getIconFromResourceAsImage(producrGroup.Key, 20);
                this.productsTree.Nodes.Add(main);
            }
        }

        /// <summary>
        /// The path is the reply-email folder, a slash, the product name, a space and the version
        /// type; for example, name A with type Pro gives folder/A Pro. The folder is created on
        /// first use, so GetFiles and template creation never meet a missing directory.
        /// </summary>
        private string getSelectedProductEmailDir()
        {
            if (this.productsTree.SelectedNode is ProductNode)
            {
                RegistrationDataLayer.Product selectedProduct = ((ProductNode)this.productsTree.SelectedNode).Product;
                string emailFolder = LicenseManagerProperties.getInstance().getReplayEmailFolder() + "/" + selectedProduct.ProductName + " " + selectedProduct.SoftwareVersionType;
                if (!Directory.Exists(emailFolder))
                {
                    Directory.CreateDirectory(emailFolder);
                }
                return emailFolder;
            }
            return null;
        }

        /// <summary>
        /// Builds the same folder path with /body.html appended but creates nothing. It returns the
        /// path when the file exists or when returnIfNotExists is true; the non-short-circuit |
        /// calls File.Exists in both cases.
        /// </summary>
        private string getSelectedEmailLocation(bool returnIfNotExists = false)
        {
            if (this.productsTree.SelectedNode is ProductNode)
            {
                RegistrationDataLayer.Product selectedProduct = ((ProductNode)this.productsTree.SelectedNode).Product;
                string emailPath = LicenseManagerProperties.getInstance().getReplayEmailFolder() + "/" + selectedProduct.ProductName + " " + selectedProduct.SoftwareVersionType + "/body.html";
                if (File.Exists(emailPath) | returnIfNotExists)
                {
                    return emailPath;
                }
            }
            return null;
        }


        /// <summary>
        /// Opens the selected template in winword.exe, quoting the path so spaces in folder names
        /// survive. A missing file is first recreated with the new-template skeleton and then
        /// opened. An existing file that fails FileUtil.checkResource is not opened.
        /// </summary>
        private void openInWordButton_Click(object sender, EventArgs e)
        {
            if (responseEmailCombo.SelectedItem != null && responseEmailCombo.SelectedItem is LicenseManagerForm.ResponseEmailItem)
            {
            	string bodyPath = ((LicenseManagerForm.ResponseEmailItem)responseEmailCombo.SelectedItem).FilePath;
            	if (bodyPath != null && File.Exists(bodyPath) && FileUtil.checkResource(bodyPath, false))
            	{
            		Process.Start("winword.exe", "\"" + bodyPath + "\"");
            		return;
            	}
            	if (bodyPath != null && !File.Exists(bodyPath))
            	{
            		StreamWriter sWriter = new StreamWriter(bodyPath);
            		sWriter.WriteLine("<html>\n<head>\n<meta http-equiv=\"content-type\" content=\"text/html; \"><title></title><style>a, a:hover, a:active, a:visited { color:#2B98D4;Text-decoration:none; }p.normal {font-family:\"Calibri\",Calibri,sans-serif;}p.mono {font-family:\"Courier New\",Calibri,Verdana,monospace;}</style></head><body text=\"#000000\" bgcolor=\"#FFFFFF\"></body></html>");
            		sWriter.Close();
            		Process.Start("winword.exe", "\"" + bodyPath + "\"");
            	}
            }
        }

		
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			this.productsTree = new Telerik.WinControls.UI.RadTreeView();
			this.buttonPanel = new Telerik.WinControls.UI.RadPanel();
			this.webBrowser = new System.Windows.Forms.WebBrowser();
			this.responseEmailCombo = new Telerik.WinControls.UI.RadDropDownList();
			this.openInWordButton = new Telerik.WinControls.UI.RadButton();
			this.newTemplateButton = new Telerik.WinControls.UI.RadButton();
			((System.ComponentModel.ISupportInitialize)(this.productsTree)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.buttonPanel)).BeginInit();
			this.buttonPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.openInWordButton)).BeginInit();
			this.SuspendLayout();
			// 
			// productsTree
			// 
			this.productsTree.Dock = System.Windows.Forms.DockStyle.Left;
			this.productsTree.Location = new System.Drawing.Point(0, 0);
			this.productsTree.Size = new System.Drawing.Size(280, 509);
			this.productsTree.SpacingBetweenNodes = -1;
			this.productsTree.TabIndex = 0;
			// 
			// buttonPanel
			// 
			this.buttonPanel.Controls.Add(this.newTemplateButton);
			this.buttonPanel.Controls.Add(this.openInWordButton);
			this.buttonPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.buttonPanel.Location = new System.Drawing.Point(176, 479);
			this.buttonPanel.Size = new System.Drawing.Size(506, 30);
			this.buttonPanel.TabIndex = 2;
			// 
			// webBrowser
			// 
			this.webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
			this.webBrowser.Location = new System.Drawing.Point(176, 0);
			this.webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
			this.webBrowser.Size = new System.Drawing.Size(506, 479);
			this.webBrowser.TabIndex = 3;
			this.webBrowser.SizeChanged += new System.EventHandler(this.webBrowser_SizeChanged);
			// 
			// responseEmailCombo
			// 
			this.responseEmailCombo.Dock = System.Windows.Forms.DockStyle.Top;
			this.responseEmailCombo.Location = new System.Drawing.Point(419, 203);
			this.responseEmailCombo.Size = new System.Drawing.Size(100, 25);
			this.responseEmailCombo.Enabled = false;
			this.responseEmailCombo.Margin = new System.Windows.Forms.Padding(-1, -1, -1, 0);
			this.responseEmailCombo.DropDownListElement.DropDownStyle = Telerik.WinControls.RadDropDownStyle.DropDownList;
			// 
			// openInWordButton
			// 
			this.openInWordButton.Dock = System.Windows.Forms.DockStyle.Right;
			this.openInWordButton.Location = new System.Drawing.Point(396, 0);
			this.openInWordButton.Size = new System.Drawing.Size(150, 30);
			this.openInWordButton.TabIndex = 0;
			this.openInWordButton.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.openInWordButton.Text = "Edit Email";
			this.openInWordButton.Click += new System.EventHandler(this.openInWordButton_Click);
			// 
			// newTemplateButton
			// 
			this.newTemplateButton.Dock = System.Windows.Forms.DockStyle.Right;
			this.newTemplateButton.Location = new System.Drawing.Point(396, 0);
			this.newTemplateButton.Enabled = false;
			this.newTemplateButton.Size = new System.Drawing.Size(150, 30);
			this.newTemplateButton.TabIndex = 0;
			this.newTemplateButton.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.newTemplateButton.Text = "Create New Template";
			this.newTemplateButton.Click += new System.EventHandler(this.newTemplateButton_Click);
			// 
			// emailInvalidOverlayLabel
			// 
			this.emailInvalidOverlayLabel.Font = new System.Drawing.Font(this.emailInvalidOverlayLabel.Font.FontFamily, 16, FontStyle.Bold);
			this.emailInvalidOverlayLabel.ForeColor = TemplateColors.TELVOTRO_RED;
			this.emailInvalidOverlayLabel.BackColor = Color.White;
			this.emailInvalidOverlayLabel.Visible = false;
			this.emailInvalidOverlayLabel.AutoSize = false;
			this.emailInvalidOverlayLabel.TextAlignment = ContentAlignment.MiddleCenter;
			this.emailInvalidOverlayLabel.Text = "Could not find [SERIAL] tag!\nPlease check the HTML code for validity!";
			// 
			// EmailEditorPanel
			// 
			Telerik.WinControls.UI.RadPanel fillPanel = new RadPanel();
			fillPanel.Dock = DockStyle.Fill;
			fillPanel.Controls.Add(emailInvalidOverlayLabel);
			fillPanel.Controls.Add(webBrowser);
			fillPanel.Controls.Add(responseEmailCombo);
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(fillPanel);
			this.Controls.Add(this.buttonPanel);
			this.Controls.Add(this.productsTree);
			this.Size = new System.Drawing.Size(682, 509);
			((System.ComponentModel.ISupportInitialize)(this.productsTree)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.buttonPanel)).EndInit();
			this.buttonPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.openInWordButton)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Keeps the overlay on exactly the browser's bounds. Both controls share fillPanel, and
		/// the label was added first, so it sits in front and hides the preview.
		/// </summary>
		private void webBrowser_SizeChanged(object sender, EventArgs e)
		{
			emailInvalidOverlayLabel.Location = new Point(webBrowser.Left, webBrowser.Top);
			emailInvalidOverlayLabel.Size = new Size(webBrowser.Width, webBrowser.Height);
		}
	}
}
