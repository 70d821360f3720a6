namespace PowerAutomateFlowGenerator.Helpers
{
    /// <summary>
    /// A licence key, as issued from the LicenseKey collection, is the project's AES cipher text of
    /// the licence; its plain text ends with the number of licence days in two digits.
    /// </summary>
    public static class License_Helper
    {
        public static string LicenseKeyDecrypt(string licenseKey)
        {
            return App.CommonService.DecryptString(licenseKey);
        }
    }
}
