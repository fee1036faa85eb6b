/*
 * Builds an editor window for settings profiles: it keeps only the profiles of the requested
 * software, then reads each one's marked property fields and groups them by collection name into
 * one box each. Every box holds a column of editors made by addEditor, one per field, each
 * followed by its description. An editor writes a changed value into the property object it shares
 * with the profile and then saves that whole profile through save. A save that fails shows a
 * message box, but the changed value stays in memory.
 */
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
    /// profile's defaultDestination at once.
    /// </summary>
    public class PropertiesProfilePanel : UserControl
    {
        private FlowLayoutPanel flow = new FlowLayoutPanel();

        /// <param name="profiles">the profiles to edit</param>
        /// <param name="softwareVersion">only profiles of this software are shown; Unknown shows all</param>
        /// <param name="showProfileNames">not used: the profiles are shown without their names</param>
        /// <param name="showSaveButton">not used: changes are saved at once</param>
        /// <param name="readOnly">not used: a profile's editable property decides</param>
        public PropertiesProfilePanel(AbstractPropertiesProfile[] profiles, SoftwareVersionType softwareVersion, bool showProfileNames, bool showSaveButton, bool readOnly)
        {
            AutoScroll = true;
            BackColor = Color.White;
            flow.FlowDirection = FlowDirection.TopDown;
            flow.WrapContents = false;
            flow.AutoSize = true;
            flow.Padding = new Padding(10);
            flow.Location = Point.Empty;
            // With Unknown every profile is shown; any other value keeps only the profiles whose
            // getSoftwareVersion matches exactly.
            var shown = profiles.Where(p => softwareVersion == SoftwareVersionType.Unknown || p.getSoftwareVersion() == softwareVersion).ToArray();
            foreach (var profile in shown)
            {
                // A collection is ordered by the SortKey of its first field, so fields that share
                // a name but give different sort keys use the first one. The ordinal comparison
                // puts "B" before "a", and OrderBy keeps the found order for equal keys.
                foreach (var collection in profile.getPropertyFields().GroupBy(f => f.Item2.Name).OrderBy(g => g.First().Item2.SortKey, StringComparer.Ordinal))
                {
                    var rows = new FlowLayoutPanel();
                    rows.FlowDirection = FlowDirection.TopDown;
                    rows.WrapContents = false;
                    rows.AutoSize = true;
                    rows.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                    // The offset keeps the rows clear of the box caption; the 20 and 30 added in
                    // fit cover this offset plus a margin.
                    rows.Location = new Point(10, 20);
                    foreach (var field in collection)
                        addEditor(rows, profile, (AProperty)field.Item1.GetValue(profile));
                    var box = new GroupBox();
                    box.Text = collection.Key;
                    box.Controls.Add(rows);
                    // the box follows the rows, which size themselves to their editors
                    EventHandler fit = (s, e) => box.Size = new Size(Math.Max(520, rows.Width + 20), rows.Height + 30);
                    rows.SizeChanged += fit;
                    // Sizes the box once from the rows' current size; later changes come through
                    // SizeChanged.
                    fit(null, null);
                    flow.Controls.Add(box);
                }
            }
            Controls.Add(flow);
        }

        private void addEditor(FlowLayoutPanel rows, AbstractPropertiesProfile profile, AProperty property)
        {
            // Read only once, when the editors are built; a later change to editable does not
            // enable or disable them.
            bool enabled = profile.editable.get();
            if (property is BoolProperty)
            {
                var prop = (BoolProperty)property;
                var check = new CheckBox();
                check.Text = prop.Name;
                check.Checked = prop.get();
                check.AutoSize = true;
                check.Enabled = enabled;
                check.CheckedChanged += (s, e) =>
                {
                    prop.set(check.Checked);
                    // If set kept a different value, assigning Checked raises CheckedChanged once
                    // more with that value, so the box and the property end up agreeing.
                    check.Checked = prop.get();
                    save(profile);
                };
                rows.Controls.Add(check);
            }
            else if (property is DirectoryProperty)
            {
                var prop = (DirectoryProperty)property;
                var name = new Label();
                name.Text = prop.Name;
                name.AutoSize = true;
                name.Margin = new Padding(3, 6, 3, 0);
                rows.Controls.Add(name);
                var line = new FlowLayoutPanel();
                line.AutoSize = true;
                line.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                line.WrapContents = false;
                line.Margin = new Padding(0);
                var text = new TextBox();
                text.Text = prop.get();
                text.Width = 420;
                text.Enabled = enabled;
                var browse = new Button();
                browse.Text = "...";
                browse.Width = 30;
                browse.Enabled = enabled;
                Action commit = () =>
                {
                    // Validated fires each time focus leaves the box, so this check stops saving
                    // when nothing changed, for example when Enter already committed the text.
                    if (text.Text == prop.get())
                        return;
                    prop.set(text.Text);
                    // a cancelled change shows the kept value again
                    text.Text = prop.get();
                    save(profile);
                };
                text.Validated += (s, e) => commit();
                text.KeyDown += (s, e) =>
                {
                    if (e.KeyCode == Keys.Enter)
                        commit();
                };
                browse.Click += (s, e) =>
                {
                    using (var dialog = new FolderBrowserDialog())
                    {
                        // The dialog starts at the stored value, not at text that was typed but
                        // not yet committed.
                        dialog.SelectedPath = prop.get();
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
            // Runs for every property type; a type other than BoolProperty or DirectoryProperty
            // gets only this label and no editor.
            if (!String.IsNullOrEmpty(property.Description))
            {
                var description = new Label();
                description.Text = property.Description;
                description.AutoSize = true;
                description.ForeColor = Color.DimGray;
                // A height of 0 leaves the height free, so long descriptions wrap at 480 pixels.
                description.MaximumSize = new Size(480, 0);
                description.Margin = new Padding(20, 0, 3, 6);
                rows.Controls.Add(description);
            }
        }

        private void save(AbstractPropertiesProfile profile)
        {
            try
            {
                // Saves every property of the profile, not only the one that changed.
                profile.save();
            }
            catch (Exception ex)
            {
                MessageBox.Show(FindForm(), "The settings could not be saved:\n" + ex.Message, profile.getName(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
