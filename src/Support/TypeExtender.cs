namespace SOLNOTEC.Support
{
    public static class TypeExtender
    {
        /// <summary>
        /// The text behind one of the code's hidden string ids. Nothing here decodes: the id's own
        /// digits stand for its text.
        /// </summary>
        public static string ll(uint id) => id.ToString();
    }
}
