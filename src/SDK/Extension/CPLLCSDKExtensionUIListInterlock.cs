namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// A button list of which one button at a time is selected.
    /// </summary>
    public class CPLLCSDKExtensionUIListInterlock : CPLLCSDKExtensionUIButtonList
    {
        private int selected = -1;

        public CPLLCSDKExtensionUIListInterlock(ICPLLCOwner owner, string coverType, int maxLength, string item, int number)
            : base(owner, coverType, maxLength, item, number) { }

        /// <summary>The selected button's text, or null when none is.</summary>
        public string Current
        {
            get { lock (buttons) { return selected < 0 ? null : buttons[selected]; } }
        }

        /// <summary>Selects the mode's button; a mode with no button and no room left changes nothing.</summary>
        public void setMode(string mode)
        {
            lock (buttons)
            {
                int index = button(mode ?? string.Empty);
                if (index >= 0) { selected = index; }
            }
        }
    }
}
