// Stand-in for the licensing library on a machine without the vendor's library: its licence server is
// never reached, so Active always refuses. No licence key is made, stored or accepted here.
namespace EliteLicenser
{
    using EliteSoft.Licensing;

    public class LicenserBase
    {
        /// <summary>The product and server settings are not used: nothing is ever sent anywhere.</summary>
        public LicenserBase(string productId, string productVersion, string productName, string serverUrl) { }

        /// <summary>The licence found by the last successful activation; none ever succeeds, so it stays empty.</summary>
        public LicenseInfo EO { get; } = new LicenseInfo();

        public string ErrorMessage { get; private set; }

        /// <summary>Always refuses (returns false) and says why in ErrorMessage.</summary>
        public bool Active(string licenseKey, string domain, string appVersion, string email)
        {
            ErrorMessage = "The licence cannot be checked: this build has no licensing service, so no licence is activated.";
            return false;
        }
    }
}

namespace EliteSoft.Licensing
{
    /// <summary>What an activation tells about the licence; always empty here.</summary>
    public class LicenseInfo
    {
        public string license_title { get; }
    }
}
