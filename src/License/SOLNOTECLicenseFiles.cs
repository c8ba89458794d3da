using System.Reflection;

namespace SOLNOTEC.License
{
    public static class SOLNOTECLicenseFiles
    {
        /// <summary>The assembly's version, or an empty string when it has none.</summary>
        public static string driverVersion(Assembly assembly) => assembly?.GetName().Version?.ToString() ?? string.Empty;
    }
}
