/*
 * Rotates the display by reading its current mode with EnumDisplaySettings, swapping width and
 * height where the new orientation needs it, and applying the result with ChangeDisplaySettings;
 * AutoRotate calls ChangeDisplay for each orientation it decides on.
 */
using System.Runtime.InteropServices;

namespace AutoRotateScreen
{
    class Display
    {

        public Display()
        {
        }

        public bool ChangeDisplay(int displayOrientation)
        {
            int prevOrientation;
            bool bOrgLandscape, bNewLandscape;

            bool bRet = false;

            // dmSize must hold the structure's marshalled size before EnumDisplaySettings fills
            // it.
            DEVMODE1 DevMode = new DEVMODE1();
            DevMode.dmDeviceName = new string(new char[32]);
            DevMode.dmFormName = new string(new char[32]);
            DevMode.dmSize = (short)Marshal.SizeOf(DevMode);

            // A null device name with ENUM_CURRENT_SETTINGS reads the mode now in use; a zero
            // return skips everything and yields false.
            if (0 != User_32.EnumDisplaySettings(null, User_32.ENUM_CURRENT_SETTINGS, ref DevMode))
            {
                prevOrientation = DevMode.dmOrientation;

                // Asking for the orientation already in effect returns false without touching the
                // mode, so OrientScreen logs nothing.
                if (displayOrientation == prevOrientation)
                {
                    AutoRotate.LogEventDbg("ChangeDisplay:  - same orientation", System.Diagnostics.EventLogEntryType.Information);
                    return bRet; 
                }
                    
                // DMDO_DEFAULT and DMDO_180 share one width/height layout, DMDO_90 and DMDO_270
                // the other.
                bOrgLandscape = (User_32.DMDO_DEFAULT == prevOrientation || User_32.DMDO_180 == prevOrientation);
                bNewLandscape = (User_32.DMDO_DEFAULT == displayOrientation || User_32.DMDO_180 == displayOrientation);

                // Example: 1280x800 at DMDO_DEFAULT asked for DMDO_90 crosses layouts, so the mode
                // becomes 800x1280 and the DM_PELS flags make ChangeDisplaySettings apply the new
                // size.
                if (bOrgLandscape != bNewLandscape)
                {
                    int wTmp = DevMode.dmPelsHeight;

                    DevMode.dmPelsHeight = DevMode.dmPelsWidth;
                    DevMode.dmPelsWidth = wTmp;
                    DevMode.dmFields |= ((User_32.DM_PELSWIDTH | User_32.DM_PELSHEIGHT));


                    
                }
                else if (bOrgLandscape == bNewLandscape)
                {
                    // Same layout but another angle, such as DMDO_90 to DMDO_270: the mode is
                    // first applied at DMDO_DEFAULT with width and height swapped, then swapped
                    // back so the final call keeps the original size.
                    int wTmp = DevMode.dmPelsHeight;

                    //switch height- width to get the right resolution for the display change
                    DevMode.dmPelsHeight = DevMode.dmPelsWidth;
                    DevMode.dmPelsWidth = wTmp;
                    DevMode.dmFields |= ((User_32.DM_PELSWIDTH | User_32.DM_PELSHEIGHT|User_32.DM_DISPLAYORIENTATION));


                    DevMode.dmOrientation = User_32.DMDO_DEFAULT;
                    User_32.ChangeDisplaySettings(ref DevMode, 0);

                    wTmp = DevMode.dmPelsHeight;
                    DevMode.dmPelsHeight = DevMode.dmPelsWidth;
                    DevMode.dmPelsWidth = wTmp;
                    DevMode.dmFields |= ((User_32.DM_PELSWIDTH | User_32.DM_PELSHEIGHT));
                }

                //set the new orientation
                DevMode.dmOrientation = displayOrientation;


                // Flags of 0 apply the mode dynamically without writing it to the registry; only
                // DISP_CHANGE_SUCCESSFUL yields true.
                int iRet = User_32.ChangeDisplaySettings(ref DevMode, 0);
                if (User_32.DISP_CHANGE_SUCCESSFUL == iRet)
                {
                    AutoRotate.LogEventDbg("ChangeDisplay:  - SUCCESS", System.Diagnostics.EventLogEntryType.Information);
                    bRet = true;
                }
                else
                {
                    AutoRotate.LogEventDbg("ChangeDisplay:  - ERROR", System.Diagnostics.EventLogEntryType.Information);
                    bRet = false;
                }

            }

            return bRet;

        }



    }
}
