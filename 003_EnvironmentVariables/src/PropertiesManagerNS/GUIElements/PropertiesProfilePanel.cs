using EnvironmentVariables;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace PropertiesManagerNS.GUIElements
{
    /// <summary>
    /// Lists the properties of the given profiles, one box per CollectionProperty in the order
    /// of their sort keys, and lets the user edit them. Each accepted change is saved to the
    /// profile's defaultDestination at once, or, with a Save button, when it is clicked.
    /// </summary>
    public class PropertiesProfilePanel : UserControl
    {
        private readonly bool showSaveButton, readOnly;
        private FlowLayoutPanel flow = new FlowLayoutPanel();
        private Button saveButton = new Button();

        /// <param name="profiles">the profiles to edit</param>
        /// <param name="softwareVersion">only profiles of this software are shown; Unknown shows all</param>
        /// <param name="showProfileNames">each profile's name heads its properties</param>
        /// <param name="showSaveButton">changes are saved by a Save button instead of at once</param>
        /// <param name="readOnly">the values are shown only</param>
        public PropertiesProfilePanel(AbstractPropertiesProfile[] profiles, SoftwareVersionType softwareVersion, bool showProfileNames, bool showSaveButton, bool readOnly)
        {
            this.showSaveButton = showSaveButton;
            this.readOnly = readOnly;
            AutoScroll = true;
            BackColor = Color.White;
            flow.FlowDirection = FlowDirection.TopDown;
            flow.WrapContents = false;
            flow.AutoSize = true;
            flow.Padding = new Padding(10);
            flow.Location = Point.Empty;
            var shown = profiles.Where(p => softwareVersion == SoftwareVersionType.Unknown || p.getSoftwareVersion() == softwareVersion).ToArray();
            foreach (var profile in shown)
            {
                if (showProfileNames)
                    flow.Controls.Add(new Label { Text = profile.getName(), AutoSize = true, Font = new Font(Font.FontFamily, Font.Size * 1.3f, FontStyle.Bold), Margin = new Padding(3, 6, 3, 6) });
                foreach (var collection in profile.getPropertyFields().GroupBy(f => f.Item2.Name).OrderBy(g => g.First().Item2.SortKey, StringComparer.Ordinal))
                {
                    var rows = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Location = new Point(10, 20) };
                    foreach (var field in collection)
                        addEditor(rows, profile, (AProperty)field.Item1.GetValue(profile));
                    var box = new GroupBox { Text = collection.Key };
                    box.Controls.Add(rows);
                    // the box follows the rows, which size themselves to their editors
                    EventHandler fit = (s, e) => box.Size = new Size(Math.Max(520, rows.Width + 20), rows.Height + 30);
                    rows.SizeChanged += fit;
                    fit(null, null);
                    flow.Controls.Add(box);
                }
            }
            if (showSaveButton)
            {
                saveButton.Text = "Save";
                saveButton.Enabled = false;
                saveButton.Click += (s, e) =>
                {
                    foreach (var profile in shown)
                        save(profile);
                    saveButton.Enabled = false;
                };
                flow.Controls.Add(saveButton);
            }
            Controls.Add(flow);
        }

        private void addEditor(FlowLayoutPanel rows, AbstractPropertiesProfile profile, AProperty property)
        {
            bool enabled = !readOnly && profile.editable.get();
            if (property is BoolProperty)
            {
                var prop = (BoolProperty)property;
                var check = new CheckBox { Text = prop.Name, Checked = prop.get(), AutoSize = true, Enabled = enabled };
                check.CheckedChanged += (s, e) =>
                {
                    prop.set(check.Checked);
                    check.Checked = prop.get();
                    changed(profile);
                };
                rows.Controls.Add(check);
            }
            else if (property is DirectoryProperty)
            {
                var prop = (DirectoryProperty)property;
                rows.Controls.Add(new Label { Text = prop.Name, AutoSize = true, Margin = new Padding(3, 6, 3, 0) });
                var line = new FlowLayoutPanel { AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, WrapContents = false, Margin = new Padding(0) };
                var text = new TextBox { Text = prop.get(), Width = 420, Enabled = enabled };
                var browse = new Button { Text = "...", Width = 30, Enabled = enabled };
                Action commit = () =>
                {
                    if (text.Text == prop.get())
                        return;
                    prop.set(text.Text);
                    // a cancelled change shows the kept value again
                    text.Text = prop.get();
                    changed(profile);
                };
                text.Validated += (s, e) => commit();
                text.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) commit(); };
                browse.Click += (s, e) =>
                {
                    using (var dialog = new FolderBrowserDialog { SelectedPath = prop.get() })
                    {
                        if (dialog.ShowDialog(FindForm()) == DialogResult.OK)
                        {
                            text.Text = dialog.SelectedPath;
                            commit();
                        }
                    }
                };
                line.Controls.Add(text);
                line.Controls.Add(browse);
                rows.Controls.Add(line);
            }
            if (!String.IsNullOrEmpty(property.Description))
                rows.Controls.Add(new Label { Text = property.Description, AutoSize = true, ForeColor = Color.DimGray, MaximumSize = new Size(480, 0), Margin = new Padding(20, 0, 3, 6) });
        }

        private void changed(AbstractPropertiesProfile profile)
        {
            if (showSaveButton)
                saveButton.Enabled = true;
            else
                save(profile);
        }

        private void save(AbstractPropertiesProfile profile)
        {
            try
            {
                profile.save();
            }
            catch (Exception ex)
            {
                MessageBox.Show(FindForm(), "The settings could not be saved:\n" + ex.Message, profile.getName(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
