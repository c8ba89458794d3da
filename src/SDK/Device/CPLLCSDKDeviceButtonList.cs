using System;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// A device shown to the controller as a list of buttons; the list itself is made by newList.
    /// </summary>
    public class CPLLCSDKDeviceButtonList
    {
        /// <summary>How the list is shown.</summary>
        public class Properties
        {
            /// <summary>The kind of cover the list is shown under.</summary>
            public string coverType { get; set; } = "list";
        }

        public Action<string> onConsole;

        protected CPLLCSDKExtensionUIButtonList _list;

        private readonly ICPLLCOwner _owner;
        private readonly SOLNOTECListButtonsDevice _device;
        private readonly Properties _properties = new Properties();

        public CPLLCSDKDeviceButtonList(ICPLLCOwner owner, SOLNOTECListButtonsDevice device, string item, int number)
        {
            _owner = owner;
            _device = device;
            _list = newList(item, number);
        }

        public SOLNOTECListButtonsDevice device() => _device;

        public ICPLLCOwner owner() => _owner;

        public Properties properties() => _properties;

        /// <summary>Makes the list of up to number buttons, each an item.</summary>
        protected virtual CPLLCSDKExtensionUIButtonList newList(string item, int number)
        {
            onConsole?.Invoke($"{device().Name}/{item} newList ({item},{number})");
            return new CPLLCSDKExtensionUIButtonList(owner(), properties().coverType, 100, item, number);
        }
    }
}
