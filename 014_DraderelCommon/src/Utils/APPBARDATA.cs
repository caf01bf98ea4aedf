using System;
using System.Linq;

namespace Draderel.Common.Utils
{
    #region enums
    /// <summary>
    /// http://msdn.microsoft.com/en-us/library/windows/desktop/bb773381(v=vs.85).aspx Retrieves the screen edge that the Application Desktop Toolbar is attached to.
    /// </summary>
    public enum ABE : uint
    {
        /// <summary>
        /// Left side of the screen.
        /// </summary>
        Left = 0,
        /// <summary>
        /// Top of the screen.
        /// </summary>
        Top = 1,
        /// <summary>
        /// Right side of the screen.
        /// </summary>
        Right = 2,
        /// <summary>
        /// Bottom of the screen.
        /// </summary>
        Bottom = 3
    }
    /// <summary>
    /// http://msdn.microsoft.com/en-us/library/windows/desktop/bb776821(v=vs.85).aspx Sends an appbar message to the system.
    /// </summary>
    public enum ABM : uint
    {
        /// <summary>
        /// Registers a new appbar and specifies the message identifier that the appbar can use to send notification messages.
        /// </summary>
        New = 0x00000000,
        /// <summary>
        /// Unregisters an appbar, removing the bar from the system's internal list.
        /// </summary>
        Remove = 0x00000001,
        /// <summary>
        /// Requests a size and screen position for an appbar. Note that the appbar incorporates the given rectangle into its resulting final size and position, and the final values can differ from the rectangle.
        /// </summary>
        QueryPos = 0x00000002,
        /// <summary>
        /// Sets the size and screen position of an appbar.
        /// </summary>
        SetPos = 0x00000003,
        /// <summary>
        /// Retrieves the autohide and always-on-top states of the Windows taskbar.
        /// </summary>
        GetState = 0x00000004,
        /// <summary>
        /// Retrieves the bounding rectangle of the Windows taskbar.
        /// </summary>
        GetTaskbarPos = 0x00000005,
        /// <summary>
        /// Notifies the system that an appbar has been activated.
        /// </summary>
        Activate = 0x00000006,
        /// <summary>
        /// Retrieves the handle to the autohide appbar associated with a particular edge of the screen.
        /// </summary>
        GetAutoHideBar = 0x00000007,
        /// <summary>
        /// Registers or unregisters an autohide appbar for an edge of the screen.
        /// </summary>
        SetAutoHideBar = 0x00000008,
        /// <summary>
        /// Notifies the system when an appbar's position has changed.
        /// </summary>
        WindowPosChanged = 0x00000009,
        /// <summary>
        /// Notifies the system of a new appbar state. Windows 7 and later.
        /// </summary>
        SetState = 0x0000000a
    }
    #endregion

    #region constants
    /// <summary>
    /// AutoHide and AlwaysOnTop constants to be used with APPBARDATA.lParam property.
    /// </summary>
    public static class ABS
    {
        /// <summary>
        /// Autohide enabled.
        /// </summary>
        public const int Autohide = 0x0000001;
        /// <summary>
        /// Always on top enabled.
        /// </summary>
        public const int AlwaysOnTop = 0x0000002;
    }
    #endregion

    #region structures
    /// <summary>
    /// http://msdn.microsoft.com/en-us/library/bb773386(v=vs.85).aspx Contains the data an application desktop toolbar uses to communicate with the system.
    /// </summary>
    public struct APPBARDATA
    {
        /// <summary>
        /// Size of this structure, in bytes.
        /// </summary>
        public uint cbSize;
        /// <summary>
        /// Handle to the appbar window.
        /// </summary>
        public IntPtr hWnd;
        /// <summary>
        /// Application-defined message identifier. The application uses the identifier for notification messages that it sends to the appbar when the appbar receives system commands.
        /// </summary>
        public uint uCallbackMessage;
        /// <summary>
        /// Value that specifies an edge of the screen. It can be one of the following values: (ABE) Left, Top, Right, Bottom.
        /// </summary>
        public ABE uEdge;
        /// <summary>
        /// Bounding rectangle of the appbar.
        /// </summary>
        public RECT rc;
        /// <summary>
        /// Message-dependent value, e.g. the ABS states.
        /// </summary>
        public int lParam;
    }
    #endregion
}
