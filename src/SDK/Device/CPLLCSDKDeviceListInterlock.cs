/*
 * Specializes a button-list device so that its list is an interlock list, and exposes that list's
 * current value and lets callers set its mode.
 */
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Device
{
    public class CPLLCSDKDeviceListInterlock : CPLLCSDKDeviceButtonList
    {
        public CPLLCSDKDeviceListInterlock(ICPLLCOwner owner, SOLNOTECListButtonsDevice device, string item, int number = 10) : base(owner, device, item, number) { }
        /// <summary>
        /// Override of the list factory that returns an interlock list built with the owner and the
        /// cover type from properties().
        /// </summary>
        protected override CPLLCSDKExtensionUIButtonList newList(string item, int number)
        {
            onConsole?.Invoke(string.Format("{0}/{1} newList ({1},{2})", device().Name, item, number));
            return new CPLLCSDKExtensionUIListInterlock(owner(), properties().coverType, 100, item, number);
        }

        /// <summary>
        /// Yields an empty string when _list is null, is not an interlock list, or has a null
        /// Current.
        /// </summary>
        public string Current => (_list as CPLLCSDKExtensionUIListInterlock)?.Current ?? string.Empty;

        /// <summary>
        /// Logs the call, then forwards the mode. It does nothing else when _list is not an
        /// interlock list.
        /// </summary>
        public void setMode(string mode)
        {
            onConsole?.Invoke("CPLLCSDKDeviceListInterlock/" + device().Name + " setMode: " + mode);
            (_list as CPLLCSDKExtensionUIListInterlock)?.setMode(mode);
        }
    }
}
