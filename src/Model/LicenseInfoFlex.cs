/*
 * Holds one license grid row as plain strings, counts and expiry date included, so values are
 * shown as given, with no number or date parsing here.
 */
namespace TorroVik.Model
{
    /// <summary>
    /// One row of the license grid
    /// </summary>
    public class LicenseInfoFlex
    {
        public string LicenseName { get; set; }
        public string ProductFamily { get; set; }
        public string Bucket { get; set; }
        public string TotalLicenses { get; set; }
        public string CheckedoutLicenses { get; set; }
        public string TokensinUse { get; set; }
        public string LicenseCommuted { get; set; }
        public string ExpiryDate { get; set; }
    }
}
