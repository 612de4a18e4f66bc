using System;
using GSN.Config;

namespace GSN.Senders
{
    /// <summary>
    /// The Skype provider: it has no account elements of its own.
    /// </summary>
    public class SkypeSMSSender : ISMSSender
    {
        public void load(XmlPasswordNode smsNode)
        {}
        public void save(XmlPasswordWriter writer)
        {}
        public override String ToString()
        {
            return "Skype";
        }
    }
}
