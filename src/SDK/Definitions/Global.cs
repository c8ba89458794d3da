namespace SOLNOTEC.SDK.Definitions
{
    public static class Global
    {
        /// <summary>The switches' own login name: the username's default and the relay list's item.</summary>
        public const string DLLC = "araknis";
    }
}
