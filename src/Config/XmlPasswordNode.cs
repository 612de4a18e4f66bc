using System;
using System.Xml;

namespace GSN.Config
{
    /// <summary>
    /// Wraps a settings node whose password text is encrypted when the PasswordsEncrypted flag
    /// is set.
    /// </summary>
    public class XmlPasswordNode
    {
        private XmlNode node;
        private bool encrypted;

        public XmlPasswordNode(XmlNode node, bool encrypted)
        {
            this.node = node;
            this.encrypted = encrypted;
        }
        // the text as it stands in the file
        public String InnerText
        {
            get { return node.InnerText; }
        }
        // the text decrypted when passwords are encrypted, else as it stands
        public String EncryptedInnerText
        {
            get { return encrypted ? PasswordEncryption.decrypt(node.InnerText) : node.InnerText; }
        }
        public XmlPasswordNode SelectSingleNode(String xpath)
        {
            XmlNode child = node.SelectSingleNode(xpath);
            if (child == null)
                return null;
            return new XmlPasswordNode(child, encrypted);
        }
    }
}
