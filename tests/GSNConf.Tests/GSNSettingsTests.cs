/*
 * Drives the real settings window end to end against a temporary settings file: each test points
 * the static file path at a fresh file, opens MainForm with or without prepared XML, sets controls
 * found by name, clicks Save and checks both the written XML and what a second window shows on
 * reopening. Covered are defaults, loading every setting, refusing incomplete input, provider
 * numbers, password encryption, conversion of the older ICQ element and the rules round trip.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Windows.Forms;
using GSN.Senders;
using Xunit;

namespace GSNConf.Tests
{
    /// <summary>
    /// The jobs of GSNConf through the real MainForm and GSNSettings. All tests stay in this one
    /// class, because the settings file path is one static field.
    /// </summary>
    public class GSNSettingsTests : IDisposable
    {
        /// <summary>
        /// Fully filled settings with plain passwords, provider 3 and two rules; it is both the
        /// input of several tests and the exact text a refused save must leave in the file.
        /// </summary>
        private const String Saved = "<GSN><Settings><Interval>20</Interval>"
            + "<SMS><Provider>3</Provider><Username>mag</Username><Password>magpw</Password></SMS>"
            + "<Log>on</Log><Phone>995555123456</Phone><PasswordsEncrypted>False</PasswordsEncrypted>"
            + "<AutoVersionCheck>False</AutoVersionCheck><Mail><Type>POP3</Type><Username>me</Username>"
            + "<Password>mailpw</Password><Labels>inbox</Labels><Server>pop.example.org</Server><Port>995</Port></Mail>"
            + "<SmsTemplate>%From%</SmsTemplate><Rules><Rule><Name>r1</Name><Description>first</Description></Rule>"
            + "<Rule><Name>r2</Name><Description>second</Description></Rule></Rules></Settings></GSN>";

        /// <summary>
        /// A fresh file name for each test instance, so a test starts with no file unless it writes
        /// one.
        /// </summary>
        private String file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");

        public GSNSettingsTests()
        {
            // Points the private static path of GSNSettings at that file through reflection,
            // before any form is built.
            typeof(GSNSettings).GetField("GSNConfigFile", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, file);
        }
        public void Dispose()
        {
            // File.Delete does not throw when a test never created the file.
            File.Delete(file);
        }

        private static T find<T>(Form f, String name) where T : Control
        {
            // Searches nested controls too; an unknown name throws on the [0] index.
            return (T)f.Controls.Find(name, true)[0];
        }
        private MainForm open(String xml)
        {
            // The file must exist before the form is built, since the constructor loads it.
            File.WriteAllText(file, xml);
            return new MainForm();
        }
        // fills the mail part of a form that starts without a file, picks a provider and clicks Save
        private XmlDocument save(MainForm f, int provider)
        {
            find<TextBox>(f, "txtPhoneNumber").Text = "99512";
            // Index 0 is GMail in the mail type list.
            find<ComboBox>(f, "boxMailType").SelectedIndex = 0;
            find<TextBox>(f, "txtUsername").Text = "me";
            find<TextBox>(f, "txtPassword").Text = "mailpw";
            find<ComboBox>(f, "cbSmsProviders").SelectedIndex = provider;
            // PerformClick raises Click only when the button can be selected, which needs the form
            // to be visible.
            f.Show();
            find<Button>(f, "btnSave").PerformClick();
            XmlDocument xdoc = new XmlDocument();
            xdoc.Load(file);
            return xdoc;
        }
        private static String text(XmlDocument xdoc, String xpath)
        {
            // Paths are relative to GSN/Settings; a missing element throws rather than returning
            // null.
            return xdoc.SelectSingleNode("GSN/Settings/" + xpath).InnerText;
        }

        [Fact]
        public void StartWithoutFileShowsDefaults()
        {
            using (MainForm f = new MainForm())
            {
                Assert.Equal(15, find<NumericUpDown>(f, "numInterval").Value);
                Assert.True(find<CheckBox>(f, "cbLogging").Checked);
                Assert.True(find<CheckBox>(f, "cbAutoVersionCheck").Checked);
                Assert.Equal("You've got mail from %From%. %Subject%: %Body%", find<TextBox>(f, "txtSmsTemplate").Text);
                Assert.Equal("110", find<TextBox>(f, "txtPort").Text);
                // -1 means nothing is selected, which the defaults leave for both lists.
                Assert.Equal(-1, find<ComboBox>(f, "cbSmsProviders").SelectedIndex);
                Assert.Equal(-1, find<ComboBox>(f, "boxMailType").SelectedIndex);
            }
        }

        [Fact]
        public void StartShowsEverySavedSetting()
        {
            using (MainForm f = open(Saved))
            {
                Assert.Equal(20, find<NumericUpDown>(f, "numInterval").Value);
                Assert.True(find<CheckBox>(f, "cbLogging").Checked);
                Assert.Equal("995555123456", find<TextBox>(f, "txtPhoneNumber").Text);
                Assert.Equal("POP3", find<ComboBox>(f, "boxMailType").Text);
                Assert.Equal("me", find<TextBox>(f, "txtUsername").Text);
                Assert.Equal("mailpw", find<TextBox>(f, "txtPassword").Text);
                Assert.Equal("inbox", find<TextBox>(f, "txtLabels").Text);
                Assert.Equal("pop.example.org", find<TextBox>(f, "txtServer").Text);
                Assert.Equal("995", find<TextBox>(f, "txtPort").Text);
                Assert.False(find<CheckBox>(f, "cbPasswordsEncrypted").Checked);
                Assert.False(find<CheckBox>(f, "cbAutoVersionCheck").Checked);
                Assert.Equal("%From%", find<TextBox>(f, "txtSmsTemplate").Text);
                // The grid's object is the combo item chosen on load; provider 3 maps to index 2,
                // a MagtifunSender.
                MagtifunSender sender = (MagtifunSender)find<PropertyGrid>(f, "gridSmsProvider").SelectedObject;
                Assert.Equal("mag", sender.Username);
                Assert.Equal("magpw", sender.Password);
                Assert.Equal(2, find<ListView>(f, "listRules").Items.Count);
            }
        }

        [Fact]
        public void SaveWritesTheFormAndTheNextStartShowsIt()
        {
            using (MainForm f = new MainForm())
            {
                find<NumericUpDown>(f, "numInterval").Value = 30;
                XmlDocument xdoc = save(f, 1);
                Assert.Equal("30", text(xdoc, "Interval"));
                Assert.Equal("99512", text(xdoc, "Phone"));
                Assert.Equal("GMail", text(xdoc, "Mail/Type"));
                // Combo index 1 is saved as provider number 2.
                Assert.Equal("2", text(xdoc, "SMS/Provider"));
            }
            // A second window reads back the file the first one wrote.
            using (MainForm f = new MainForm())
            {
                Assert.Equal(30, find<NumericUpDown>(f, "numInterval").Value);
                Assert.Equal("99512", find<TextBox>(f, "txtPhoneNumber").Text);
                Assert.IsType<SkypeSMSSender>(find<ComboBox>(f, "cbSmsProviders").SelectedItem);
            }
        }

        /// <summary>
        /// Each row empties one required control on a fully loaded form, or sets port 0, and gives
        /// the exact message save must throw.
        /// </summary>
        [Theory]
        [InlineData("cbSmsProviders", "", "Please Choose SMS Provider")]
        [InlineData("txtPhoneNumber", "", "Phone Number is Empty!")]
        [InlineData("boxMailType", "", "Mail Settings are Empty!")]
        [InlineData("txtUsername", "", "Mail Username is Empty!")]
        [InlineData("txtPassword", "", "Mail Password is Empty!")]
        [InlineData("txtServer", "", "Mail Server is Empty!")]
        [InlineData("txtPort", "0", "Illegal Mail Server Port!")]
        public void SaveRefusesAnIncompleteFormAndLeavesTheFile(String control, String value, String message)
        {
            using (MainForm f = open(Saved))
            {
                Control c = find<Control>(f, control);
                // Drop-down lists are cleared through SelectedIndex -1 instead of Text.
                if (c is ComboBox)
                    ((ComboBox)c).SelectedIndex = -1;
                else
                    c.Text = value;
                // Calls getFormSettings and save directly, so the exception reaches the test
                // instead of the form's message box.
                GSNSettings settings = new GSNSettings();
                settings.getFormSettings(f);
                Assert.Equal(message, Assert.Throws<SettingsException>(() => settings.save()).Message);
                Assert.Equal(Saved, File.ReadAllText(file));
            }
        }

        [Fact]
        public void ProviderAccountEditedInTheGridIsSavedWithItsNumber()
        {
            using (MainForm f = new MainForm())
            {
                // Selecting first makes the grid show the MagtifunSender; save then picks index 2
                // again, the same object, so these edits are kept.
                find<ComboBox>(f, "cbSmsProviders").SelectedIndex = 2;
                MagtifunSender sender = (MagtifunSender)find<PropertyGrid>(f, "gridSmsProvider").SelectedObject;
                sender.Username = "mag";
                sender.Password = "magpw";
                XmlDocument xdoc = save(f, 2);
                // Index 2 is saved as number 3, with the account's own child elements beside it.
                Assert.Equal("3", text(xdoc, "SMS/Provider"));
                Assert.Equal("mag", text(xdoc, "SMS/Username"));
                Assert.Equal("magpw", text(xdoc, "SMS/Password"));
            }
            using (MainForm f = new MainForm())
            {
                Assert.Equal("mag", ((MagtifunSender)find<ComboBox>(f, "cbSmsProviders").SelectedItem).Username);
            }
        }

        [Fact]
        public void EncryptedPasswordsAreNotReadableAndComeBackPlain()
        {
            using (MainForm f = new MainForm())
            {
                // With the flag set both the mail and the provider passwords are written
                // encrypted, for the current Windows user.
                find<CheckBox>(f, "cbPasswordsEncrypted").Checked = true;
                // The item is edited before it is selected; save(f, 0) selects this same object.
                ICQSMSSender sender = (ICQSMSSender)find<ComboBox>(f, "cbSmsProviders").Items[0];
                sender.UIN = "123";
                sender.Password = "icqpw";
                save(f, 0);
                String saved = File.ReadAllText(file);
                // The UIN is written as plain text.
                Assert.Contains("<UIN>123</UIN>", saved);
                Assert.DoesNotContain("mailpw", saved);
                Assert.DoesNotContain("icqpw", saved);
            }
            using (MainForm f = new MainForm())
            {
                // Both passwords come back decrypted on load, which works only for the same user
                // that saved them.
                Assert.Equal("mailpw", find<TextBox>(f, "txtPassword").Text);
                Assert.Equal("icqpw", ((ICQSMSSender)find<ComboBox>(f, "cbSmsProviders").SelectedItem).Password);
            }
        }

        [Fact]
        public void OldIcqSettingsOpenAsIcqAndAreSavedAsSms()
        {
            // Swaps the SMS element for the older ICQ element, which has no provider number.
            String old = Saved.Replace("<SMS><Provider>3</Provider><Username>mag</Username><Password>magpw</Password></SMS>",
                "<ICQ><UIN>123</UIN><Password>icqpw</Password></ICQ>");
            using (MainForm f = open(old))
            {
                ICQSMSSender sender = (ICQSMSSender)find<ComboBox>(f, "cbSmsProviders").SelectedItem;
                Assert.Equal("123", sender.UIN);
                Assert.Equal("icqpw", sender.Password);
                f.Show();
                find<Button>(f, "btnSave").PerformClick();
            }
            XmlDocument xdoc = new XmlDocument();
            xdoc.Load(file);
            // Saving rewrites the older element as SMS with provider 1 and drops ICQ.
            Assert.Equal("1", text(xdoc, "SMS/Provider"));
            Assert.Equal("123", text(xdoc, "SMS/UIN"));
            Assert.Equal("icqpw", text(xdoc, "SMS/Password"));
            Assert.Null(xdoc.SelectSingleNode("GSN/Settings/ICQ"));
        }

        [Fact]
        public void RulesAreListedAndWrittenBack()
        {
            using (MainForm f = open(Saved))
            {
                ListViewItem item = find<ListView>(f, "listRules").Items[1];
                // Items follow file order; the description sits in the second column as
                // SubItems[1].
                Assert.Equal("r2", item.Text);
                Assert.Equal("second", item.SubItems[1].Text);
                f.Show();
                find<Button>(f, "btnSave").PerformClick();
            }
            XmlDocument xdoc = new XmlDocument();
            xdoc.Load(file);
            XmlNodeList rules = xdoc.SelectNodes("GSN/Settings/Rules/Rule");
            // Both rules are written back in their loaded order.
            Assert.Equal(2, rules.Count);
            Assert.Equal("r1", rules[0].SelectSingleNode("Name").InnerText);
            Assert.Equal("second", rules[1].SelectSingleNode("Description").InnerText);
        }
    }
}
