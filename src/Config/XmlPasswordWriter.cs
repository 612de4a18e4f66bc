using System;
using System.Xml;

namespace GSN.Config
{
    /// <summary>
    /// Writes settings elements, encrypting the password ones when the PasswordsEncrypted flag
    /// is set.
    /// </summary>
    public class XmlPasswordWriter
    {
        private XmlWriter writer;
        private bool encrypted;

        public XmlPasswordWriter(XmlWriter writer, bool encrypted)
        {
            this.writer = writer;
            this.encrypted = encrypted;
        }
        public void WritePasswordElementString(String name, String value)
        {
            writer.WriteElementString(name, encrypted ? PasswordEncryption.encrypt(value) : value);
        }
        public void WriteElementString(String name, String value)
        {
            writer.WriteElementString(name, value);
        }
    }
}
