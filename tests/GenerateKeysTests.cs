/*
 * Drives LicenseManagerForm's key-issuing and licence-file code by calling its private handlers
 * through reflection with null sender and arguments. Private controls are read by field name.
 * Forms are shown without the Shown update check, in most tests with the first software item, one
 * added address and the annual licence chosen. Every dialog raised during an action is answered by
 * a timer in answering, which also records the dialog titles for the asserts. The tests then check
 * what the form shows afterwards (the address list, the result text, whether the tabs are enabled
 * again) and which files are written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CryptoStream_NS;
using LicenseManager;
using Telerik.WinControls.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Jobs 2, 3 and 5 of LicenseManager.exe: Generate Serial Key and USB Key (the licence-key
    /// stand-in issues no key) and Generate License File / Browse Encrypted File.
    /// </summary>
    public class GenerateKeysTests
    {
        /// <summary>
        /// Runs LicenseManagerTests' static setup first, whichever test class starts, so both
        /// classes share one user folder.
        /// </summary>
        static GenerateKeysTests()
        {
            // The same fresh user folder as LicenseManagerTests.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(LicenseManagerTests).TypeHandle);
        }

        static T field<T>(Form form, string name)
        {
            // A wrong name makes GetField return null and GetValue throw; T must match the field's
            // type or the cast throws.
            return (T)typeof(LicenseManagerForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        static object call(Form form, string name, params object[] args)
        {
            // BindingFlags.Static lets static helpers such as getKey be called with a null form,
            // since Invoke ignores the target for static methods.
            return typeof(LicenseManagerForm).GetMethod(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic).Invoke(form, args);
        }

        // Runs action while a timer answers the dialogs it opens: the CRM question with No, the drive list
        // with Select (nothing ticked), every other box is closed. Returns the titles of the dialogs.
        static List<string> answering(Form form, Action action)
        {
            var titles = new List<string>();
            TestSetup.Answering(f => {
                titles.Add(f.Text);
                if (f is ZohoConnectionForm) f.DialogResult = DialogResult.No;
                else if (f is USBKeySelection) f.DialogResult = DialogResult.OK;
                else f.Close();
            }, action);
            return titles;
        }

        // Shows the window without its update check (which reads the entry assembly, none under the test runner).
        static LicenseManagerForm shown()
        {
            var form = new LicenseManagerForm();
            form.Shown -= (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), form, "LicenseManagerForm_Shown");
            form.Show();
            return form;
        }

        static LicenseManagerForm withAddressAndProduct(string address)
        {
            // Picks the first child of the first node in the software tree, adds the address
            // through the same Add click a user makes, and chooses the annual licence.
            var form = shown();
            var combo = field<GuiTemplates.TemplateDropDownTreeBox>(form, "softwareCombo");
            combo.SelectedItem = combo.Nodes[0].Nodes[0];
            field<RadDropDownList>(form, "emailBox").Text = address;
            call(form, "addEmail_Click", null, null);
            field<RadRadioButton>(form, "annualLicenseRadio").IsChecked = true;
            return form;
        }

        [Fact]
        public void InvalidAddressIsRefused()
        {
            using (var form = withAddressAndProduct("first@lab.example"))
            {
                // Text without the form of an address is refused with a single dialog titled
                // Error, and the list keeps only the earlier address.
                field<RadDropDownList>(form, "emailBox").Text = "no address";
                Assert.Equal(new[] { "Error" }, answering(form, () => call(form, "addEmail_Click", null, null)));
                Assert.Equal(new[] { "first@lab.example" }, form.getEmailAddresses());
            }
        }

        [Fact]
        public void RefusedKeyIsReportedAndTheWindowComesBack()
        {
            using (var form = withAddressAndProduct("refused@lab.example"))
            {
                // No key is issued for this request. The tabs are disabled while it works, so
                // messages are pumped every 50 ms, up to 100 times (about 5 s), until they are
                // enabled again.
                answering(form, () => call(form, "generateLicenseKeyButton_Click", null, null));
                var tabs = field<RadPageView>(form, "tabControl1");
                for (int i = 0; i < 100 && !tabs.Enabled; i++) { Application.DoEvents(); Thread.Sleep(50); }
                Assert.True(tabs.Enabled);
                // The result text shows the address, that no mail was sent and that no key was
                // issued, each on its own line.
                Assert.Contains("refused@lab.example" + Environment.NewLine + "Sent Mail: No" + Environment.NewLine + "Serial: No key was issued",
                    field<RadTextBox>(form, "licenseTextBox").Text);
            }
        }

        [Fact]
        public void UsbKeyWithoutDriveGivesTheWindowBack()
        {
            using (var form = withAddressAndProduct("usb@lab.example"))
            {
                // The drive list is answered with nothing ticked, so it is the only dialog, and
                // the tabs are enabled again as soon as the call returns.
                Assert.Equal(new[] { "USBKeySelection" }, answering(form, () => call(form, "GenerateUSBKey_Click", null, null)));
                Assert.True(field<RadPageView>(form, "tabControl1").Enabled);
            }
        }

        [Fact]
        public void TemplatePreviewFillsTheInstallerLinkAndWarnsWithoutSerial()
        {
            string dir = Path.Combine(Path.GetTempPath(), "GenerateKeysTests" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // body.html holds both placeholders; other.html holds neither.
            File.WriteAllText(Path.Combine(dir, "body.html"), "<p>[SERIAL]</p><a href=\"[INSTALLER]\">get it</a>");
            File.WriteAllText(Path.Combine(dir, "other.html"), "<p>no key here</p>");
            using (var form = shown())
            {
                var combo = field<GuiTemplates.TemplateDropDownTreeBox>(form, "softwareCombo");
                // The item's template folder is dir and its update link is the local installer URL
                // that the preview should insert.
                var item = new LicenseManagerForm.SoftwareItem("Test", "Standard", "Test Standard", "TEST-STD", dir, "", "", "Standard", "1.0", "http://127.0.0.1/setup.exe", 30);
                combo.Nodes.Add(item);
                combo.SelectedItem = item;
                var overlay = field<RadLabel>(form, "emailInvalidOverlayLabel");
                // Mono's WebBrowser has no engine here and keeps no DocumentText: the replacement the preview shows is read directly.
                Assert.Equal("<a href=\"http://127.0.0.1/setup.exe\">", call(form, "replaceDownloadTag", "<a href=\"%5bINSTALLER%5d\">", item.latestUpdateURL));
                // The overlay is hidden with the current template; selecting the second response
                // template shows it.
                Assert.False(overlay.Visible);
                field<RadDropDownList>(form, "responseEmailCombo").SelectedIndex = 1;
                Assert.True(overlay.Visible);
            }
            // Runs only after the form is disposed; a failed assert leaves the folder behind.
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ActivationFileIsRefusedAndAnyOtherFileGivesAMessage()
        {
            string dir = Path.Combine(Path.GetTempPath(), "GenerateKeysTests" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string activation = Path.Combine(dir, "activation.info"), other = Path.Combine(dir, "notes.txt");
            LicenseNS.License.createRegistrationFile("KEY" + Guid.NewGuid().ToString("N"), "SN-STD", activation);
            File.WriteAllText(other, "not encrypted");
            // The form is never shown here: createLicenseFile is called directly.
            using (var form = new LicenseManagerForm())
            {
                // The activation file is refused with a "Registration Failed" dialog, and the
                // plain file gives exactly one dialog of any title. Neither produces the license
                // output.
                Assert.Equal(new[] { "Registration Failed" }, answering(form, () => call(form, "createLicenseFile", activation, Path.Combine(dir, "license"))));
                Assert.Single(answering(form, () => call(form, "createLicenseFile", other, Path.Combine(dir, "license"))));
                Assert.False(File.Exists(Path.Combine(dir, "license")));
            }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void DeactivationReceiptIsReadWithTheFormsKey()
        {
            string receipt = Path.Combine(Path.GetTempPath(), "deactivation" + Guid.NewGuid().ToString("N") + ".info");
            // True means the licence was deactivated and its receipt written, encrypted, to that
            // path.
            Assert.True(new LicenseNS.License("SN-STD", receipt + ".lic", "1.0").DeactivateLicenseAndSafeReceipt(receipt));
            // The form's static getKey and getVector turn License's two seeds into key and vector;
            // the receipt must decrypt with them.
            var reader = new CryptoReader((byte[])call(null, "getKey", LicenseNS.License.SEED1), (byte[])call(null, "getVector", LicenseNS.License.SEED2), receipt);
            var lines = reader.ReadToEnd().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            reader.Close();
            File.Delete(receipt);
            // Each line is cut after its first colon, or kept whole if it has none, so only labels
            // are compared: "Serial Key: X" becomes "Serial Key:".
            Assert.Equal(new[] { "License Deactivation", "Serial Key:", "Machine ID:", "Time Stamp:" }, lines.Select(l => l.Substring(0, l.IndexOf(':') < 0 ? l.Length : l.IndexOf(':') + 1)));
        }
    }
}
