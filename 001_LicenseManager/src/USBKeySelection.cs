/*
 * A dialog that offers the removable drives for selection and reports which ones the user ticked.
 * The constructor builds the tree from DriveInfo.GetDrives. Both links set DialogResult and close
 * the form, and getSelected afterwards reads back the checked children of the root as DriveInfo
 * objects.
 */
using GuiTemplates;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Telerik.WinControls.UI;

namespace LicenseManager
{
    /// <summary>
    /// Lists the removable drives present and ready (with media) when the dialog opens, as checkable
    /// children of one root node. The list is not refreshed while it is open.
    /// </summary>
    public class USBKeySelection : Form
    {
        RadTreeNode root;
        public USBKeySelection()
        {
            InitializeComponent();
            DriveInfo[] drives = DriveInfo.GetDrives();
            root = new RadTreeNode("All Removable Drives");
            // With AutoCheckChildNodes, checking the root ticks every drive. Tri-state mode lets
            // the root show when only some drives are ticked.
            this.radTreeView1.CheckBoxes = true;
            this.radTreeView1.TriStateMode = true;
            this.radTreeView1.AutoCheckChildNodes = true;
            foreach (DriveInfo drive in drives)
            {
                // Drives that are not ready are left out, because reading VolumeLabel in
                // DriveListEntry throws for them.
                if (drive.DriveType == DriveType.Removable && drive.IsReady)
                {
                    root.Nodes.Add(new DriveListEntry(drive));
                }
            }
            this.radTreeView1.Nodes.Add(root);
            this.selectlink.Click += Selectlink_Click;
            this.cancellink.Click += Cancellink_Click;
            radTreeView1.ExpandAll();
        }

        private void Cancellink_Click(object sender, EventArgs e)
        {
            // A caller of ShowDialog reads the DialogResult set here once the form closes.
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void Selectlink_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Only direct children of the root are checked, each cast back to DriveListEntry. With no
        /// removable drives, the result is an empty array.
        /// </summary>
        public DriveInfo[] getSelected()
        {
            return root.Nodes.Where(x => x.Checked).Select(x => ((DriveListEntry)x).Info).ToArray();
                
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private class DriveListEntry : RadTreeNode
        {
            public readonly DriveInfo Info;

            public DriveListEntry(DriveInfo info)
            {
                this.Info = info;
                // Example: drive E:\ labelled BACKUP is shown as "BACKUP (E:)".
                this.Text = info.VolumeLabel + " (" + info.Name.Replace("\\", "") + ")";
            }
        }

        private IContainer components;
        private Telerik.WinControls.UI.RadTreeView radTreeView1;
        private LinkLabelTemplate selectlink;
        private LinkLabelTemplate cancellink;

        /// <summary>
        /// Places the tree above the two links. The anchors keep Select at the bottom right and
        /// Cancel at the bottom left, and let the tree grow when the form is resized.
        /// </summary>
        private void InitializeComponent()
        {
            this.radTreeView1 = new Telerik.WinControls.UI.RadTreeView();
            this.selectlink = new GuiTemplates.LinkLabelTemplate();
            this.cancellink = new GuiTemplates.LinkLabelTemplate();
            ((System.ComponentModel.ISupportInitialize)(this.radTreeView1)).BeginInit();
            this.SuspendLayout();
            // 
            // radTreeView1
            // 
            this.radTreeView1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.radTreeView1.Location = new System.Drawing.Point(12, 12);
            this.radTreeView1.Size = new System.Drawing.Size(268, 334);
            this.radTreeView1.SpacingBetweenNodes = -1;
            this.radTreeView1.TabIndex = 0;
            // 
            // selectlink
            // 
            this.selectlink.ActiveLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(194)))), ((int)(((byte)(41)))), ((int)(((byte)(42)))));
            this.selectlink.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.selectlink.AutoSize = true;
            this.selectlink.Cursor = System.Windows.Forms.Cursors.Hand;
            this.selectlink.DisabledLooksLikeLabel = false;
            this.selectlink.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(43)))), ((int)(((byte)(152)))), ((int)(((byte)(212)))));
            this.selectlink.Location = new System.Drawing.Point(243, 356);
            this.selectlink.Size = new System.Drawing.Size(37, 13);
            this.selectlink.TabIndex = 1;
            this.selectlink.TabStop = true;
            this.selectlink.Text = "Select";
            // 
            // cancellink
            // 
            this.cancellink.ActiveLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(194)))), ((int)(((byte)(41)))), ((int)(((byte)(42)))));
            this.cancellink.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cancellink.AutoSize = true;
            this.cancellink.Cursor = System.Windows.Forms.Cursors.Hand;
            this.cancellink.DisabledLooksLikeLabel = false;
            this.cancellink.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(43)))), ((int)(((byte)(152)))), ((int)(((byte)(212)))));
            this.cancellink.Location = new System.Drawing.Point(12, 356);
            this.cancellink.Size = new System.Drawing.Size(40, 13);
            this.cancellink.TabIndex = 2;
            this.cancellink.TabStop = true;
            this.cancellink.Text = "Cancel";
            // 
            // USBKeySelection
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.ClientSize = new System.Drawing.Size(292, 378);
            this.Controls.Add(this.cancellink);
            this.Controls.Add(this.selectlink);
            this.Controls.Add(this.radTreeView1);
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "USBKeySelection";
            ((System.ComponentModel.ISupportInitialize)(this.radTreeView1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
