using System;
using GSN.Config;

namespace GSN.Senders
{
    /// <summary>
    /// An SMS provider's account: it reads and writes its own child elements of the SMS element.
    /// </summary>
    public interface ISMSSender
    {
        void load(XmlPasswordNode smsNode);
        void save(XmlPasswordWriter writer);
    }
}
