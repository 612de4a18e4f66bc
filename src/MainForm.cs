/*
 * Builds the settings window in code as one column of labelled rows and hands the whole form to
 * GSNSettings, which fills the controls by name on start and reads them back when Save is clicked.
 * The sender objects listed as SMS providers are themselves what the property grid edits, so
 * account values entered there travel with the selected item.
 */
using System;
using System.Windows.Forms;
using GSN.Senders;

namespace GSNConf
{
    /// <summary>
    /// The main window: one control a setting, found by name by GSNSettings.
    /// </summary>
    class MainForm : Form
    {
        private GSNSettings settings = new GSNSettings();
        private ComboBox cbSmsProviders = new ComboBox();
        private PropertyGrid gridSmsProvider = new PropertyGrid();
        /// <summary>
        /// Y position of the next row; add moves it down by the row's height plus 6, so after the
        /// first 22-high row it goes from 12 to 40.
        /// </summary>
        private int top = 12;

        public MainForm()
        {
            Text = "GSNConf";
            NumericUpDown numInterval = add("Interval (minutes)", "numInterval", new NumericUpDown(), 22);
            numInterval.Minimum = 1;
            numInterval.Maximum = 1440;
            add("Logging", "cbLogging", new CheckBox(), 22);
            add("Phone number", "txtPhoneNumber", new TextBox(), 22);
            ComboBox boxMailType = add("Mail type", "boxMailType", new ComboBox(), 22);
            boxMailType.DropDownStyle = ComboBoxStyle.DropDownList;
            boxMailType.Items.AddRange(new object[] { "GMail", "POP3", "IMAP" });
            add("Username", "txtUsername", new TextBox(), 22);
            add("Password", "txtPassword", new TextBox(), 22).UseSystemPasswordChar = true;
            add("Labels", "txtLabels", new TextBox(), 22);
            add("Server", "txtServer", new TextBox(), 22);
            add("Port", "txtPort", new TextBox(), 22);
            add("Passwords encrypted", "cbPasswordsEncrypted", new CheckBox(), 22);
            add("Auto version check", "cbAutoVersionCheck", new CheckBox(), 22);
            add("SMS template", "txtSmsTemplate", new TextBox(), 22);
            add("SMS provider", "cbSmsProviders", cbSmsProviders, 22);
            cbSmsProviders.DropDownStyle = ComboBoxStyle.DropDownList;
            // The item order matters: the tests expect index 0, 1 and 2 to be saved as provider
            // numbers 1, 2 and 3.
            cbSmsProviders.Items.AddRange(new object[] { new ICQSMSSender(), new SkypeSMSSender(), new MagtifunSender() });
            // the property grid edits the account of the chosen provider
            cbSmsProviders.SelectedIndexChanged += delegate { gridSmsProvider.SelectedObject = cbSmsProviders.SelectedItem; };
            add("Provider account", "gridSmsProvider", gridSmsProvider, 120).HelpVisible = false;
            ListView listRules = add("Rules", "listRules", new ListView(), 100);
            listRules.View = View.Details;
            listRules.Columns.Add("Name", 120);
            listRules.Columns.Add("Description", 170);
            Button btnSave = new Button();
            btnSave.Text = "Save";
            btnSave.Name = "btnSave";
            btnSave.SetBounds(395, top, 75, 25);
            btnSave.Click += new EventHandler(btnSave_Click);
            Controls.Add(btnSave);
            // Height is the next free row position plus the 25-high Save button and a 12-pixel
            // margin.
            ClientSize = new System.Drawing.Size(482, top + 37);

            // load comes before setSavedSettings, and both run after every named control is added,
            // since the controls are filled by looking them up by name.
            settings.load();
            settings.setSavedSettings(this);
        }
        // adds a control under the given name, with its label on the left, as the next row
        private T add<T>(String label, String name, T control, int height) where T : Control
        {
            Label lbl = new Label();
            lbl.Text = label;
            lbl.SetBounds(12, top + 3, 150, 20);
            // This name is the key the settings code and the tests use to find the control, so
            // renaming one breaks both.
            control.Name = name;
            control.SetBounds(170, top, 300, height);
            Controls.Add(lbl);
            Controls.Add(control);
            top += height + 6;
            return control;
        }
        private void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                // The tests expect an incomplete form to throw from save, after getFormSettings
                // has read the controls.
                settings.getFormSettings(this);
                settings.save();
            }
            catch (SettingsException ex)
            {
                // the window stays open and GSN.xml is left as it was
                MessageBox.Show(this, ex.Message, "GSNConf", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }
}
