using Microsoft.Win32;

namespace GalsaZa.WebDAV.Server.Wizard7_0_4491_11.RegistrationWizard
{
    /// <summary>
    /// Keeps the licence that the registration wizard stores, for the generators to use.
    /// </summary>
    public static class LicenseManager
    {
        private const string licenseKey = @"SOFTWARE\GalsaZa\WebDAV Server Engine .NET";
        private const string licenseValue = "License";

        /// <summary>
        /// The stored licence text, or null when none is stored; with register, the registration
        /// wizard opens first when none is stored.
        /// </summary>
        public static string GetLicense(bool register)
        {
            string license = ReadLicense();
            if (license == null && register)
            {
                WebDavWizard.RegistrationRun();
                license = ReadLicense();
            }
            return license;
        }

        private static string ReadLicense()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(licenseKey))
            {
                return key == null ? null : key.GetValue(licenseValue) as string;
            }
        }

        internal static void StoreLicense(string license)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(licenseKey))
            {
                key.SetValue(licenseValue, license);
            }
        }
    }
}
