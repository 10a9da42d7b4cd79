namespace BrimeRo.License
{
    /// <summary>
    /// The activation form under the option "oem".
    /// </summary>
    public class ActivateOEMLicenseForm : ActivateLicenseForm
    {
        public ActivateOEMLicenseForm(string licenseToken) : base("oem", licenseToken)
        {
        }
    }
}
