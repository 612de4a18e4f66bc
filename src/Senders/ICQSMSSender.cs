/*
 * Account for one SMS provider, kept as a number and a password in the UIN and Password children
 * of the SMS element; its public properties are what the property grid edits.
 */
using System;
using GSN.Config;

namespace GSN.Senders
{
    /// <summary>
    /// Sends SMS through an ICQ account: elements UIN and Password.
    /// </summary>
    public class ICQSMSSender : ISMSSender
    {
        public String UIN { get; set; }
        public String Password { get; set; }

        public ICQSMSSender()
        {}
        public ICQSMSSender(String uin, String password)
        {
            UIN = uin;
            Password = password;
        }
        public void load(XmlPasswordNode smsNode)
        {
            UIN = smsNode.SelectSingleNode("UIN").InnerText;
            // Only the password goes through decryption, and only when the node was wrapped with
            // the encrypted flag.
            Password = smsNode.SelectSingleNode("Password").EncryptedInnerText;
        }
        public void save(XmlPasswordWriter writer)
        {
            writer.WriteElementString("UIN", UIN);
            writer.WritePasswordElementString("Password", Password);
        }
        public override String ToString()
        {
            return "ICQ";
        }
    }
}
