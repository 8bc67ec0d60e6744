// Stand-in for the phone's launchers and store (Microsoft.Phone.Tasks, Microsoft.Phone.Marketplace): a request is
// printed on the host's screen and nothing goes to the network. The licence always answers trial (unpaid).
using System;

namespace Microsoft.Phone.Tasks
{
    public enum MarketplaceContentType { Applications, Music }

    public class MarketplaceDetailTask
    {
        public MarketplaceContentType ContentType { get; set; }
        public string ContentIdentifier { get; set; }

        public void Show() => WindowsPhone.Phone.Print("[store] details page of " + ContentType + " " + ContentIdentifier);
    }

    public class WebBrowserTask
    {
        public Uri Uri { get; set; }

        public void Show() => WindowsPhone.Phone.Print("[browser] " + Uri);
    }
}

namespace Microsoft.Phone.Marketplace
{
    public class LicenseInformation
    {
        /// <summary>Only a test's own call sets this; the host has no way to.</summary>
        internal static bool PaidForTest;

        public bool IsTrial() => !PaidForTest;
    }
}
