/*
 * Keeps the program's settings in a GSN.xml file next to the executable and moves them between
 * that file and a Windows Forms settings dialog. load parses the XML into private fields.
 * setSavedSettings copies those fields into named controls, and getFormSettings reads the edited
 * values back. save validates the fields and writes a complete new document. The fields are the
 * only shared state, so the expected order is load, then setSavedSettings, then getFormSettings,
 * then save, with passwords passed through XmlPasswordNode and XmlPasswordWriter under the same
 * passwordsEncrypted flag.
 */
using System;
using System.IO;
using System.Linq;
using GSN.Senders;
using System.Xml;
using System.Collections.Generic;
using System.Windows.Forms;
using GSN.Rules;
using GSN.Config;

namespace GSNConf
{
    /// <summary>
    /// Thrown by validate with a message naming the first missing or invalid setting; save lets it
    /// propagate before any XML is produced.
    /// </summary>
    class SettingsException : Exception
    {
        public SettingsException(string str) : base(str)
        {}
    }
    class GSNSettings
    {
        /// <summary>
        /// These initial values stay in effect when the configuration file is missing or cannot be
        /// parsed, because load returns early in those cases.
        /// </summary>
        private int interval = 15;
        private bool log = true;
        private bool autoVersionCheck = true;
        /// <summary>
        /// Used only when the file has no SmsTemplate element; the %...% tokens are stored and
        /// written back unchanged here.
        /// </summary>
        private string smsTemplate = "You've got mail from %From%. %Subject%: %Body%";
        /// <summary>
        /// Undefined means no provider has been chosen; load uses it to decide whether to read the
        /// SMS block, and validate rejects it.
        /// </summary>
        private SMSSenderFactory.SmsProviders smsProviderType = SMSSenderFactory.SmsProviders.Undefined;
        /// <summary>
        /// Holds the mail account read from Settings/Mail; port keeps 110 whenever the file has no
        /// Port element.
        /// </summary>
        internal class GSNMailSettings{
            public String type = null;
            public String username = null;
            public String password = null;
            public String server = null;
            public String labels = null;
            public int port = 110;
        }
        private GSNMailSettings mailSettings = new GSNMailSettings();
        
        private string phone;
        /// <summary>
        /// Must be known before any password node is read, since it is handed to every
        /// XmlPasswordNode and XmlPasswordWriter.
        /// </summary>
        private bool passwordsEncrypted = false;
        private ISMSSender smsSender = null;
        
        private IRule[] rules;
        
        /// <summary>
        /// Resolved from the executable's folder rather than the working directory, so load and
        /// save touch the same file however the program is started.
        /// </summary>
        private static String GSNConfigFile = Path.GetDirectoryName(Application.ExecutablePath)+"\\GSN.xml";
        
        /// <summary>
        /// Interval, Phone, Mail/Type, Mail/Username and Mail/Password are read without null
        /// checks, so a readable file lacking any of them makes load throw instead of returning.
        /// </summary>
        public void load()
        {
            // exit if configuration file does not exist
            if (!File.Exists(GSNConfigFile)) return;
            // else - create xml document object
            XmlDocument xdoc = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the file are not fetched
            // while loading.
            xdoc.XmlResolver = null;
            // open configuration file
            try
            {
                // An unreadable or malformed file is treated like a missing one, and the defaults
                // are kept.
                xdoc.Load(GSNConfigFile);
            }
            catch (Exception) { return; }

            XmlNode node = null;

            // Read first so that the ICQ and mail password nodes below are decoded with the right
            // setting.
            node = xdoc.SelectSingleNode("GSN/Settings/PasswordsEncrypted");
            if (node != null)
                passwordsEncrypted = Boolean.Parse(node.InnerText);

            // get interval
            interval = Int32.Parse(xdoc.SelectSingleNode("GSN/Settings/Interval").InnerText);
            
            // get account settings (ICQ) - for backwards compatibility
            XmlPasswordNode pNode = null;
            // Older files keep ICQ credentials directly under Settings/ICQ; finding them fixes the
            // provider to ICQ and makes the SMS block below be skipped.
            node = xdoc.SelectSingleNode("GSN/Settings/ICQ/UIN");
            if (node != null)
            {
                smsProviderType = SMSSenderFactory.SmsProviders.ICQ;
                pNode = new XmlPasswordNode(node, passwordsEncrypted);
                String uin = pNode.InnerText;
                node = xdoc.SelectSingleNode("GSN/Settings/ICQ/Password");
                String password = "";
                if(node != null)
                {
                    pNode = new XmlPasswordNode(node, passwordsEncrypted);
                    password = pNode.EncryptedInnerText;
                }
                smsSender = new ICQSMSSender(uin, password);
            }

            // get sms provider settings
            if (smsProviderType == SMSSenderFactory.SmsProviders.Undefined)
            {
                // The provider is stored as the integer value of the enum; a number matching none
                // of the three cases below leaves smsSender null and nothing more is read.
                node = xdoc.SelectSingleNode("GSN/Settings/SMS/Provider");
                if(node != null)
                    smsProviderType = (SMSSenderFactory.SmsProviders)Int32.Parse(node.InnerText);

                smsSender = null;

                switch (smsProviderType)
                {
                    case SMSSenderFactory.SmsProviders.ICQ:
                        smsSender = new ICQSMSSender();
                        break;
                    case SMSSenderFactory.SmsProviders.Skype:
                        smsSender = new SkypeSMSSender();
                        break;
                    case SMSSenderFactory.SmsProviders.Magtifun:
                        smsSender = new MagtifunSender();
                        break;
                }
                if (smsSender != null)
                {
                    // The whole SMS element is handed to the sender so it can read its own child
                    // settings.
                    node = xdoc.SelectSingleNode("GSN/Settings/SMS");
                    smsSender.load(new XmlPasswordNode(node, passwordsEncrypted));
                }
            }

            // get logging mode
            node = xdoc.SelectSingleNode("GSN/Settings/Log");
            // A missing Log element, or any text other than "on", turns logging off.
            if (node == null)
                log = false;
            else
                log = (node.InnerText == "on" ? true : false);

            // get phone number setting
            phone = xdoc.SelectSingleNode("GSN/Settings/Phone").InnerText;
            // get mail settings
            mailSettings.type =
                xdoc.SelectSingleNode("GSN/Settings/Mail/Type").InnerText;
            mailSettings.username =
                xdoc.SelectSingleNode("GSN/Settings/Mail/Username").InnerText;
            pNode = new XmlPasswordNode(xdoc.SelectSingleNode("GSN/Settings/Mail/Password"), passwordsEncrypted);
            mailSettings.password = pNode.EncryptedInnerText;
            node = xdoc.SelectSingleNode("GSN/Settings/Mail/Labels");
            if (node != null)
                mailSettings.labels = node.InnerText;
            node = xdoc.SelectSingleNode("GSN/Settings/Mail/Server");
            if (node != null)
                mailSettings.server = node.InnerText;
            node = xdoc.SelectSingleNode("GSN/Settings/Mail/Port");
            if (node != null)
                mailSettings.port = Int32.Parse(node.InnerText);
            
            node = xdoc.SelectSingleNode("GSN/Settings/AutoVersionCheck");
            if (node != null)
                autoVersionCheck = Boolean.Parse(node.InnerText);

            // get mail notification template
            node = xdoc.SelectSingleNode("GSN/Settings/SmsTemplate");
            if(node != null)
                smsTemplate = node.InnerText;

            // get rules configuration.
            rules = RulesConfigManager.loadRules(
                xdoc.SelectNodes("GSN/Settings/Rules/Rule"));
        }

        /// <summary>
        /// Searches child controls recursively; an id that is not found gives an empty array, so
        /// the indexing throws.
        /// </summary>
        private Control findControl(string id, Form f)
        {
            return f.Controls.Find(id, true)[0];
        }
        public void setSavedSettings(Form f)
        {
            ((NumericUpDown)findControl("numInterval", f)).Value =
                interval;
            ((CheckBox)findControl("cbLogging", f)).Checked = log;
            ((TextBox)findControl("txtPhoneNumber", f)).Text = phone;
            ((ComboBox)findControl("boxMailType", f)).SelectedIndex = ((ComboBox)findControl("boxMailType", f)).FindString(mailSettings.type);
            ((TextBox)findControl("txtUsername", f)).Text = mailSettings.username;
            ((TextBox)findControl("txtPassword", f)).Text = mailSettings.password;
            ((TextBox)findControl("txtLabels", f)).Text = mailSettings.labels;
            ((TextBox)findControl("txtServer", f)).Text = mailSettings.server;
            ((TextBox)findControl("txtPort", f)).Text = mailSettings.port.ToString();
            ((CheckBox)findControl("cbPasswordsEncrypted", f)).Checked = passwordsEncrypted;
            ((CheckBox)findControl("cbAutoVersionCheck", f)).Checked = this.autoVersionCheck;
            ((TextBox)findControl("txtSmsTemplate", f)).Text = smsTemplate;

            ComboBox cbSmsProviders = (ComboBox)findControl("cbSmsProviders", f);

            if (this.smsSender != null)
            {
                for (int i = 0; i < cbSmsProviders.Items.Count; i++)
                {
                    // Matches the combo entry by runtime type name, then replaces that entry with
                    // the loaded sender so the dialog, and later getFormSettings, works on the
                    // configured instance.
                    if (cbSmsProviders.Items[i].GetType().ToString().CompareTo(smsSender.GetType().ToString()) == 0)
                    {
                        cbSmsProviders.Items[i] = smsSender;
                        cbSmsProviders.SelectedIndex = i;
                        break;
                    }
                }
            }

            // load the list view with stored rules.
            if (this.rules != null)
            {
                ListView listRules = (ListView)findControl("listRules", f);

                ListViewItem item;
                foreach (IRule rule in this.rules)
                {
                    item = new ListViewItem();
                    item.Text = rule.getName();
                    item.SubItems.Add(rule.getDescription());
                    // The rule object rides in Tag so getFormSettings can rebuild the rules array
                    // from the list.
                    item.Tag = rule;
                    listRules.Items.Add(item);
                }
            }
        }
        public void getFormSettings(Form f)
        {
            this.interval = Int32.Parse(
                ((NumericUpDown)findControl("numInterval", f)).Value.ToString());
            this.log = ((CheckBox)findControl("cbLogging", f)).Checked;
            this.phone = ((TextBox)findControl("txtPhoneNumber", f)).Text;
            // Mail fields are copied only when a mail type is selected; otherwise the earlier
            // values remain, and a type that was never loaded stays null, which validate reports.
            if (((ComboBox)findControl("boxMailType", f)).SelectedIndex >= 0)
            {
                this.mailSettings.type =
                    ((ComboBox)findControl("boxMailType", f)).SelectedItem.ToString();
                this.mailSettings.username =
                    ((TextBox)findControl("txtUsername", f)).Text;
                this.mailSettings.password =
                    ((TextBox)findControl("txtPassword", f)).Text;
                this.mailSettings.labels =
                    ((TextBox)findControl("txtLabels", f)).Text;
                this.mailSettings.server =
                    ((TextBox)findControl("txtServer", f)).Text;
                // A non-numeric port text makes Int32.Parse throw here, before validate runs.
                this.mailSettings.port =
                    Int32.Parse(((TextBox)findControl("txtPort", f)).Text);
            }
            this.passwordsEncrypted = ((CheckBox)findControl("cbPasswordsEncrypted", f)).Checked;
            this.autoVersionCheck = ((CheckBox)findControl("cbAutoVersionCheck", f)).Checked;
            this.smsTemplate = ((TextBox)findControl("txtSmsTemplate", f)).Text;

            int selectedProviderIndex = ((ComboBox)findControl("cbSmsProviders", f)).SelectedIndex;

            if (selectedProviderIndex >= 0)
            {
                // The combo entries are the sender objects themselves, so the selected item is
                // stored directly and its provider type is derived from it.
                this.smsSender = (ISMSSender)((ComboBox)findControl("cbSmsProviders", f)).SelectedItem;
                this.smsProviderType = SMSSenderFactory.getSenderType(smsSender);
            }
            else
            {
                this.smsSender = null;
                this.smsProviderType = SMSSenderFactory.SmsProviders.Undefined;
            }

            ListView listRules = (ListView)findControl("listRules", f);
            List<IRule> ruleList = new List<IRule>();
            foreach (ListViewItem item in listRules.Items)
            {
                ruleList.Add((IRule) item.Tag);
            }

            // Rules are saved in the order the list view shows them.
            this.rules = ruleList.ToArray();
        }
        /// <summary>
        /// Checks run in a fixed order and the first failure is thrown; server and port are
        /// required only when the type is "pop3" or "imap", compared case-insensitively.
        /// </summary>
        private void validate()
        {
            if (this.smsProviderType == SMSSenderFactory.SmsProviders.Undefined)
                throw new SettingsException("Please Choose SMS Provider");
            if (this.phone.Length == 0)
                throw new SettingsException("Phone Number is Empty!");

            if (this.mailSettings.type == null)
                throw new SettingsException("Mail Settings are Empty!");
            if (this.mailSettings.username.Length == 0)
                throw new SettingsException("Mail Username is Empty!");
            if (this.mailSettings.password.Length == 0)
                throw new SettingsException("Mail Password is Empty!");
            if (this.mailSettings.type.ToLower() == "pop3"
                || this.mailSettings.type.ToLower() == "imap")
            {
                if (this.mailSettings.server.Length == 0)
                    throw new SettingsException("Mail Server is Empty!");
                if (this.mailSettings.port <= 0)
                    throw new SettingsException("Illegal Mail Server Port!");
            }
        }

        /// <summary>
        /// validate runs before anything is written, so invalid settings leave the existing file
        /// untouched.
        /// </summary>
        public void save()
        {
            validate();
            XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
            xmlWriterSettings.Indent = true;
            // The document is built in memory and the file replaced only once it is whole, so a
            // bad form or a failing write leaves the existing file as it was.
            MemoryStream buffer = new MemoryStream();
            XmlWriter xw = XmlWriter.Create(buffer,xmlWriterSettings);

            xw.WriteStartElement("GSN");
            xw.WriteStartElement("Settings");

            xw.WriteComment("e-mail checking interval (minutes)");
            xw.WriteElementString("Interval", this.interval.ToString());


            
            xw.WriteStartElement("SMS");
            xw.WriteElementString("Provider", ((int)this.smsProviderType).ToString());
            // The sender writes its own child elements inside SMS, matching what its load reads
            // from the same element.
            smsSender.save(new XmlPasswordWriter(xw, passwordsEncrypted));
            xw.WriteEndElement();

            // Written as "on" or "off" because load treats only "on" as enabled.
            xw.WriteElementString("Log", (this.log ? "on" : "off"));
            xw.WriteComment("mobile phone number to be notified (including country code)");
            xw.WriteElementString("Phone", this.phone);

            // bool.ToString gives "True" or "False", which Boolean.Parse in load accepts.
            xw.WriteElementString("PasswordsEncrypted", this.passwordsEncrypted.ToString());
            xw.WriteElementString("AutoVersionCheck", this.autoVersionCheck.ToString());

            xw.WriteStartElement("Mail");
            xw.WriteElementString("Type", this.mailSettings.type);
            xw.WriteElementString("Username", this.mailSettings.username);
            
            // Uses the same flag that is saved above, so the next load decodes this password the
            // way it was written.
            XmlPasswordWriter pw = new XmlPasswordWriter(xw, passwordsEncrypted);
            pw.WritePasswordElementString("Password", this.mailSettings.password);

            xw.WriteElementString("Labels", this.mailSettings.labels);
            xw.WriteElementString("Server", this.mailSettings.server);
            xw.WriteElementString("Port", this.mailSettings.port.ToString());
            xw.WriteEndElement();

            // Save sms notification template
            xw.WriteElementString("SmsTemplate", this.smsTemplate);

            // Save rules.
            RulesConfigManager.saveRules(this.rules, xw);

            xw.WriteEndElement();
            xw.WriteEndElement();
            // Closing flushes the writer's pending output into the buffer; reading the buffer
            // before this could give an incomplete document.
            xw.Close();
            // Replaces the whole file in one call with the finished document.
            File.WriteAllBytes(GSNConfigFile, buffer.ToArray());
        }
    }
}
