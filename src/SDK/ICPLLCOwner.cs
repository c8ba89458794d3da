using System;

namespace SOLNOTEC.SDK
{
    /// <summary>
    /// The driver that owns a paired device or list, told of what goes wrong in it.
    /// </summary>
    public interface ICPLLCOwner
    {
        void onException(string message, Exception e);
    }
}
