/*
 * Declares the user32 display-settings functions and the Win32 constant values Display passes to
 * them.
 */
using System.Runtime.InteropServices;

namespace AutoRotateScreen
{
    class User_32
    {
        
        public const int ENUM_CURRENT_SETTINGS = -1;

        public const int CDS_UPDATEREGISTRY = 1;
        public const int CDS_TEST = 2;

        public const int DISP_CHANGE_SUCCESSFUL = 0;
        public const int DISP_CHANGE_RESTART = 1;
        public const int DISP_CHANGE_FAILED = -1;
        public const int DISP_CHANGE_BADMODE = -2;
        public const int DISP_CHANGE_NOTUPDATED = -3;
        public const int DISP_CHANGE_BADFLAGS = -4;
        public const int DISP_CHANGE_BADPARAM = -5;

        /// <summary>
        /// Orientation codes for dmOrientation: 0, 1, 2 and 3 are rotations of 0, 90, 180 and 270
        /// degrees.
        /// </summary>
        public const int DMDO_DEFAULT = 0;
        public const int DMDO_90 = 1;
        public const int DMDO_180 = 2;
        public const int DMDO_270 = 3;

        /// <summary>
        /// Bits for dmFields naming which DEVMODE members ChangeDisplaySettings should read.
        /// </summary>
        public const int DM_DISPLAYORIENTATION = 0x00000080;
        public const int DM_PELSWIDTH      = 0x00080000;
        public const int DM_PELSHEIGHT     = 0x00100000;

        /// <summary>
        /// Returns nonzero on success; ENUM_CURRENT_SETTINGS as modeNum fills devMode with the mode
        /// in use.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int EnumDisplaySettings(string deviceName, int modeNum, ref DEVMODE1 devMode);
        [DllImport("user32.dll")]
        public static extern int ChangeDisplaySettings(ref DEVMODE1 devMode, int flags);
    }
}
