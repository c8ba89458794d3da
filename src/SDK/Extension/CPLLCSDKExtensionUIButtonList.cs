using System.Collections.Generic;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// A list of up to a number of buttons on the controller's user interface, each a text.
    /// </summary>
    public class CPLLCSDKExtensionUIButtonList
    {
        protected readonly List<string> buttons = new List<string>();
        private readonly int maxLength;
        private readonly int number;

        /// <param name="coverType">The kind of cover the list is shown under.</param>
        /// <param name="maxLength">The longest text a button shows.</param>
        /// <param name="item">What the list is of.</param>
        /// <param name="number">How many buttons it holds at most.</param>
        public CPLLCSDKExtensionUIButtonList(ICPLLCOwner owner, string coverType, int maxLength, string item, int number)
        {
            Owner = owner;
            CoverType = coverType;
            Item = item;
            this.maxLength = maxLength;
            this.number = number;
        }

        public ICPLLCOwner Owner { get; }
        public string CoverType { get; }
        public string Item { get; }
        public IReadOnlyList<string> Buttons => buttons;

        /// <summary>The button with this text, added while there is room.</summary>
        /// <returns>Its index, or -1 when the list is full.</returns>
        protected int button(string text)
        {
            text = text.Length > maxLength ? text.Substring(0, maxLength) : text;
            int index = buttons.IndexOf(text);
            if (index < 0 && buttons.Count < number)
            {
                buttons.Add(text);
                index = buttons.Count - 1;
            }
            return index;
        }
    }
}
