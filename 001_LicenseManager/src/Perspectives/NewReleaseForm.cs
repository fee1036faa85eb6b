/*
 * Modal dialog that collects a new product release: the product, version, download URL, release
 * notes, and whether the release is official or of the other type. The public constructor fills
 * the product drop-down, preselects the given product and copies version, URL and notes from a
 * template release when one is passed. Publish checks that a release type and a product leaf are
 * chosen, then closes with DialogResult.OK. The caller then reads the result through getRelease,
 * which builds it from the closed form's controls.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using RegistrationDataLayer;
using Telerik.WinControls;
using Telerik.WinControls.UI;
using EnvironmentVariables;
using System.IO;

namespace LicenseManager.Perspectives
{
    public partial class NewReleaseForm : Form
    {
        private System.ComponentModel.IContainer components;
        private RadLabel productTypeLabel;
        private RadLabel radLabel3;
        private RadLabel radLabel4;
        private RadLabel radLabel6;
        private RadPanel releaseNotesPanel;
        private RadButton publishButton;
        private RadTextBoxControl urlTextBox;
        private RadTextBoxControl versionTextBox;
        private RadLabel releaseTypeLabel;
        private GuiTemplates.TemplateDropDownTreeBox productDropDown;
        private RadRadioButton officialReleaseRadioButton;
        private RadRadioButton rdReleaseRadioButton;
        /// <summary>
        /// Created as a field initializer so the constructor can dock it into releaseNotesPanel
        /// after InitializeComponent.
        /// </summary>
        private GuiTemplates.MultiLineTextEditorTemplate releaseNotes = new GuiTemplates.MultiLineTextEditorTemplate(false);
        /// <summary>
        /// Border color shared by the notes, URL and version inputs.
        /// </summary>
        private static Color BORDERCOLOR = Color.FromArgb(196, 199, 182);

		/// <summary>
		/// Reachable only through the public constructor, which also loads the products.
		/// </summary>
		private NewReleaseForm()
        {
            InitializeComponent();
            this.releaseNotes.Dock = DockStyle.Fill;
            this.releaseNotesPanel.Controls.Add(this.releaseNotes);
            this.releaseNotes.TextBoxElement.Border.ForeColor = BORDERCOLOR;
            this.releaseNotes.TextBoxElement.BackColor = Color.White;
			this.releaseNotes.AcceptsReturn = true;
            this.urlTextBox.TextBoxElement.BackColor = Color.White;
            this.urlTextBox.TextBoxElement.BorderColor = BORDERCOLOR;
            this.versionTextBox.TextBoxElement.BackColor = Color.White;
            this.versionTextBox.TextBoxElement.BorderColor = BORDERCOLOR;
			this.publishButton.Click += PublishButton_Click;
			// Cancel is the default, so closing the window any way other than a successful Publish
			// reports Cancel.
			this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.officialReleaseRadioButton.CheckStateChanged += checkStateChanged;
			this.rdReleaseRadioButton.CheckStateChanged += checkStateChanged;
		}
		
		/// <summary>
		/// Keeps the two radio buttons opposite: checking or unchecking one sets the other to the
		/// reverse state. Setting the other button raises this handler again, and the flag makes
		/// that nested call return without flipping the first button back.
		/// </summary>
		private void checkStateChanged(object sender, EventArgs e)
		{
			if(!suspendCheckSynch)
			{
				suspendCheckSynch = true;
				RadRadioButton otherRadioButton = sender == officialReleaseRadioButton ? rdReleaseRadioButton : officialReleaseRadioButton;
				RadRadioButton radioButton = (RadRadioButton)sender;
				otherRadioButton.IsChecked = !radioButton.IsChecked;
				suspendCheckSynch = false;
			}
		}
		

		/// <summary>
		/// True only while checkStateChanged is updating the other button.
		/// </summary>
		private bool suspendCheckSynch = false;

		/// <summary>
		/// Unlike the editor panel, this includes every product, not only licensed ones, and
		/// creates each product's email folder as a side effect. An exception is shown to the user,
		/// leaving whatever nodes were already added.
		/// </summary>
		private void initializeProductDropDown(Product defaultProduct)
        {
            // Stays null when defaultProduct is null or no loaded product has its ID, which leaves
            // the drop-down without a selection.
            LicenseManagerForm.SoftwareItem selectedItem = null;
            try
            {
                Product[] p = RegDbDAO_LocalCacheWrapper.Instance.getAllProducts();
                // One ProductTreeNode per product name, created the first time the name is seen,
                // with every product added as a SoftwareItem child in the order the products are
                // returned.
                Dictionary<string, LicenseManagerForm.ProductTreeNode> productNodes = new Dictionary<string, LicenseManagerForm.ProductTreeNode>();
                foreach (Product product in p)
                {
                    string emailFolder = LicenseManagerProperties.getInstance().getReplayEmailFolder() + "/" + product.ProductName + " " + product.SoftwareVersionType;
                    if (!Directory.Exists(emailFolder))
                    {
                       Directory.CreateDirectory(emailFolder);
                    }
                    if (!productNodes.ContainsKey(product.ProductName))
                    {
                        productNodes[product.ProductName] = new LicenseManagerForm.ProductTreeNode(product.ProductName);
                        productNodes[product.ProductName].Image = IconHandler.getIconFromResourceAsImage(product.ProductName, 20);
                        this.productDropDown.Nodes.Add(productNodes[product.ProductName]);
                    }
                    var item = new LicenseManagerForm.SoftwareItem(product.ProductName, product.SoftwareVersionType, product.DisplayName, product.ProductID, emailFolder,
                        product.ReplyAddress, "<REPLY_MAIL_PASSWORD>", product.ExternelName, product.LatestVersion, product.UpdateURL,product.DefaultDurationInDays);
                    
                    // Products are matched by ProductID rather than by object reference.
                    if (defaultProduct != null && product.ProductID.Equals(defaultProduct.ProductID))
                    {
                        selectedItem = item;
                    }
                    productNodes[product.ProductName].Nodes.Add(item);
                }
            }
            catch (Exception ex)
            {
                RadMessageBox.Show("Products could not be loaded:\n" + ex.Message, "Error", MessageBoxButtons.OK, RadMessageIcon.Error);
            }
            // Applied after loading whether it succeeded or failed, so entries can only be picked
            // from the list.
            this.productDropDown.DropDownStyle = RadDropDownStyle.DropDownList;
			if(selectedItem != null)
			{
				this.productDropDown.SelectedItem = selectedItem;
			}
		}

        /// <summary>
        /// Both label colors are reset first so a warning from an earlier attempt clears. The
        /// release type is checked before the product, so at most one label turns red per click.
        /// </summary>
        private void PublishButton_Click(object sender, EventArgs e)
        {
            this.productTypeLabel.ForeColor = Color.Black;
            this.releaseTypeLabel.ForeColor = Color.Black;
			// Null when a group node or nothing is selected.
			string selectedProduct = this.SelectedProductID;
            if(!rdReleaseRadioButton.IsChecked && !officialReleaseRadioButton.IsChecked)
            {
                this.releaseTypeLabel.ForeColor = Color.Red;
				RadMessageBox.Show(this, "No release type specified!", "Missing Input", MessageBoxButtons.OK, RadMessageIcon.Exclamation);
				return;
            }
            else if (string.IsNullOrEmpty(selectedProduct))
            {
                this.productTypeLabel.ForeColor = Color.Red;
				RadMessageBox.Show(this, "No Product Selected!", "Missing Input", MessageBoxButtons.OK, RadMessageIcon.Exclamation);
				return;
            }
			// Reached only when both checks pass.
			DialogResult = DialogResult.OK;
			this.Close();
		}

        /// <summary>
        /// The id of the selected SoftwareItem; a product-name group node yields null.
        /// </summary>
        private string SelectedProductID
        {
            get
            {
                if (this.productDropDown.SelectedItem != null && this.productDropDown.SelectedItem is LicenseManagerForm.SoftwareItem)
                {
                    return ((LicenseManagerForm.SoftwareItem)this.productDropDown.SelectedItem).id;
                }
                else
                {
                    return null;
                }
            }
        }
		
		/// <summary>
		/// Built fresh from the current inputs on each call, stamped with DateTime.Now; the
		/// official flag is taken from the official radio button.
		/// </summary>
		public ProductRelease getRelease()
		{
			return new ProductRelease(this.SelectedProductID, this.urlTextBox.Text,
					this.releaseNotes.Text, this.versionTextBox.Text, DateTime.Now, officialReleaseRadioButton.IsChecked, true);
		}

		public NewReleaseForm(Product product, ProductRelease templateRelease) : this()
        {
            setReleaseInfo(product, templateRelease);
        }
        
        /// <summary>
        /// A null product means no preselection. A null template leaves version, URL and notes
        /// empty.
        /// </summary>
        private void setReleaseInfo(Product product, ProductRelease template)
        {
            this.initializeProductDropDown(product);
            if (template != null)
            {
                this.versionTextBox.Text = template.VersionNumber;
                this.urlTextBox.Text = template.UpdateURL;
                this.releaseNotes.Text = template.ReleaseNotes;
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

    }
}
