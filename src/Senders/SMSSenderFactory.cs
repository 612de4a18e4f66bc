using System;

namespace GSN.Senders
{
    public class SMSSenderFactory
    {
        // The settings file holds these as numbers, so the order must stay.
        public enum SmsProviders { Undefined, ICQ, Skype, Magtifun }

        public static SmsProviders getSenderType(ISMSSender sender)
        {
            if (sender is ICQSMSSender)
                return SmsProviders.ICQ;
            if (sender is SkypeSMSSender)
                return SmsProviders.Skype;
            if (sender is MagtifunSender)
                return SmsProviders.Magtifun;
            return SmsProviders.Undefined;
        }
    }
}
