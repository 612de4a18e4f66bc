/*
 * Account for one SMS provider, a username and password kept in the Username and Password children
 * of the SMS element and edited through the property grid.
 */
using System;
using GSN.Config;

namespace GSN.Senders
{
    /// <summary>
    /// Sends SMS through a Magtifun account: elements Username and Password.
    /// </summary>
    public class MagtifunSender : ISMSSender
    {
        public String Username { get; set; }
        public String Password { get; set; }

        public void load(XmlPasswordNode smsNode)
        {
            Username = smsNode.SelectSingleNode("Username").InnerText;
            Password = smsNode.SelectSingleNode("Password").EncryptedInnerText;
        }
        public void save(XmlPasswordWriter writer)
        {
            writer.WriteElementString("Username", Username);
            // The password alone is encrypted on write, when the writer's flag is set.
            writer.WritePasswordElementString("Password", Password);
        }
        public override String ToString()
        {
            return "Magtifun";
        }
    }
}
