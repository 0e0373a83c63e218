using System;
using System.Threading;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Drawing;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Globalization;

//using WMI class for OS environment change
using System.Management;

using System.Security.AccessControl;    //using for ACL of XLR_CAL_EVENT
using System.Security.Principal;
using System.Runtime.InteropServices;

// reference added
using HidAccelerometer;

namespace AutoRotateScreen
{
    public partial class AutoRotate : Form, IAccelDataEndPoint, IDisposable
    {
        #region Variables and members

        // XLR CAL Event name
        private const string XLRCAL_EVENT_NAME = @"Global\XLRCAL_ASR_EVENT";

        // event source shown in the event viewer
        private const string ARS_EVENT_SOURCE = "Auto Rotate Screen";
        /// <summary>
        /// An event source belongs to one log; InitEventLog registers the source under this one.
        /// </summary>
        private const string ARS_EVENT_LOG = "Application";

        // errors codes returned when wmi process fails
        private const int ERROR_FILE_NOT_FOUND = 2;
        private const int ERROR_ACCESS_DENIED = 5;

        public delegate void InvokeDelegate();
        /// <summary>
        /// Matches SetMenu so the call can be marshalled to the UI thread through Invoke.
        /// </summary>
        public delegate void SetMenuCallback(bool bEnable);

        /// <summary>
        /// Set only by the instance that holds the single-instance mutex. The static handlers reach
        /// the form through it, and LogEvent writes nothing until it is set.
        /// </summary>
        private static AutoRotate gAutoRotate = null;

        Display mDisplay;

        //default settings
        bool mAutoRotateEnabled = true;
        bool mAutoRotateAtLaunch = true;
        /// <summary>
        /// Replaced by GetPlatformSettings with values for the detected model.
        /// </summary>
        bool mOriginRotate90 = false;
        bool mInvertRoll = false;
        bool mInvertPitch = false;

        /// <summary>
        /// Resolved against the startup folder in the constructor and loaded from disk each time
        /// the state toggles.
        /// </summary>
        string mDisabledIcon;
        string mEnabledIcon;

        //single instance tracking
        Mutex mSingleInstanceMutex = null;
        /// <summary>
        /// True only when this process created the named mutex; only then is the mutex released on
        /// close.
        /// </summary>
        bool mSingleInstance;

        //autorun tracking
        bool mbAutoRun;

        //XLRCAL event
        private EventWaitHandle mXlrCalEvent = null;
        /// <summary>
        /// Second handle in the monitor thread's wait; the loop runs until it is set.
        /// </summary>
        private ManualResetEvent mAppExitEvent = null;
        public Thread mMonitorXLRStateThread;

        /// <summary>
        /// Null when the sensor could not be opened; EnableRotate then treats rotation as
        /// unavailable.
        /// </summary>
        AccelerometerUtil moAccelUtils = null;

        // event log for WMI debug logging
        EventLog moEventLog = null;

        #endregion

        #region Constructors

        /// <summary>
        /// bAutoRun is true for an automatic launch, and sensor errors then show no message box.
        /// Order matters: the event log and gAutoRotate must exist before anything logs, and
        /// GetPlatformSettings must run before readings are handled.
        /// </summary>
        public AutoRotate(bool bAutoRun)
        {
            mbAutoRun = bAutoRun;

            InitializeComponent();

            BindResources();

            //start hidden to avoid window on taskbar        
            this.Hide();

            //try to take the single instance mutex if we already have the mutex do nothing and exit
            mSingleInstanceMutex = new Mutex(true, Application.ProductName, out mSingleInstance);

            // Another process holds the mutex, so all setup is skipped; the Load handler then
            // closes this form.
            if (!mSingleInstance)
            {
                return;
            }
           
            //create the event log            
            InitEventLog();

            gAutoRotate = this;
            mDisplay = new Display();

            mDisabledIcon = Path.Combine(Application.StartupPath, Properties.Settings.Default.DisabledIcon);
            mEnabledIcon = Path.Combine(Application.StartupPath, Properties.Settings.Default.EnabledIcon);


            // get settings from stored settings           
            mAutoRotateEnabled = Properties.Settings.Default.Enabled;
            mAutoRotateAtLaunch = Properties.Settings.Default.LaunchOnStartup;


            GetPlatformSettings();

            //set screen to default rotation
            SetDefaultScreenPosition();


            //set the menu items accordingly
            launchToolStripMenuItem.Checked = mAutoRotateAtLaunch;

            // initial the accelerometer instance
            try
            {
                // Opening the sensor may throw. Rotation then stays off and the toggle is
                // disabled, so neither the menu nor a double-click can turn it on.
                moAccelUtils = new AccelerometerUtil(this);
            }
            catch
            {
                //accelerometer failed
                if (!mbAutoRun)
                    ShowMessage("InitError");

                mAutoRotateEnabled = false;
                disableToolStripMenuItem.Enabled = false;
            }

            // Rotation starts only if it was saved as on and the sensor opened. An automatic
            // launch passes false, so an unready sensor stays silent.
            if (mAutoRotateEnabled == true && moAccelUtils != null)
            {
                EnableRotate(!mbAutoRun);
            }
            else
            {
                // if launch at startup is disabled, not to set the screen here
                DisableRotate(false);
            }

            // create a thread to monitor the XLR calibration event
            StartEventMonitorThread();

            // log a Application start event to the system Application log
            LogEvent("Application started", EventLogEntryType.Information);

        }


        #endregion

        #region Resource binding
        /// <summary>
        /// Menu texts come from the resources for the current UI culture; the toggle starts with
        /// the enable text and is switched by EnableRotate and DisableRotate.
        /// </summary>
        private void BindResources()
        {
            taskbarIcon.Text = Localization.AutoRotateScreen.ResourceManager.GetString("AutoRotateScreenTitle", CultureInfo.CurrentUICulture);
            disableToolStripMenuItem.Text = Localization.AutoRotateScreen.ResourceManager.GetString("EnableMenu", CultureInfo.CurrentUICulture);
            aboutToolStripMenuItem.Text = Localization.AutoRotateScreen.ResourceManager.GetString("AboutMenu", CultureInfo.CurrentUICulture);
            helpToolStripMenuItem.Text = Localization.AutoRotateScreen.ResourceManager.GetString("HelpMenu", CultureInfo.CurrentUICulture);
            exitToolStripMenuItem.Text = Localization.AutoRotateScreen.ResourceManager.GetString("ExitMenu", CultureInfo.CurrentUICulture);
        }
        #endregion

        #region Event Util subroutines

        /// <summary>
        /// Picks the axis swap and inversion settings by the model reported by WMI
        /// Win32_ComputerSystem. An unknown or empty model and any WMI failure all use the general
        /// settings.
        /// </summary>
        public void GetPlatformSettings()
        {

            try
            {

                string strModel = null;
                //Get the chassis model
                ManagementClass mc = new ManagementClass("Win32_ComputerSystem");
                // With several instances the last model wins. With none, strModel stays null, the
                // Length check throws and the catch applies the general settings.
                foreach (ManagementObject moComputerSystem in mc.GetInstances())
                {
                    strModel = moComputerSystem["Model"].ToString();
                }



                if (strModel.Length > 0)
                {
                    // Trailing spaces and NUL characters are cut so a padded value such as "W660
                    // " still matches its case.
                    strModel = strModel.TrimEnd(new char[] { ' ', '\0' });
                    switch (strModel)
                    {
                        case "PC13":
                            mOriginRotate90 = Properties.Settings.Default.PC13OriginRotate90;
                            mInvertPitch = Properties.Settings.Default.PC13InvertPitch;
                            mInvertRoll = Properties.Settings.Default.PC13InvertRoll;
                            break;

                        case "W660":
                            mOriginRotate90 = Properties.Settings.Default.W660OriginRotate90;
                            mInvertPitch = Properties.Settings.Default.W660InvertPitch;
                            mInvertRoll = Properties.Settings.Default.W660InvertRoll;
                            break;

                        case "Altro":
                            mOriginRotate90 = Properties.Settings.Default.AltroOriginRotate90;
                            mInvertPitch = Properties.Settings.Default.AltroInvertPitch;
                            mInvertRoll = Properties.Settings.Default.AltroInvertRoll;
                            break;

                        default:
                            mOriginRotate90 = Properties.Settings.Default.OriginRotate90;
                            mInvertPitch = Properties.Settings.Default.InvertPitch;
                            mInvertRoll = Properties.Settings.Default.InvertRoll;
                            break;

                    }
                }
                else
                {
                    mOriginRotate90 = Properties.Settings.Default.OriginRotate90;
                    mInvertPitch = Properties.Settings.Default.InvertPitch;
                    mInvertRoll = Properties.Settings.Default.InvertRoll;
                }


            }
            catch
            {
                mOriginRotate90 = Properties.Settings.Default.OriginRotate90;
                mInvertPitch = Properties.Settings.Default.InvertPitch;
                mInvertRoll = Properties.Settings.Default.InvertRoll;
            }


        }
        #endregion

        #region Accelerometer
        /*
           The Interface method. To handle those asynchronous received data
           To pass to function OnAccelReading, if the class implemented an empty one,
           then it's unable to call OnAccelReading
        */
        public void AccelReading(HidAccelerometer.MeterReading Accelmeter)
        {
        }

        /// <summary>
        /// Joins the readings of the current sensor connection to OnAccelReading.
        /// </summary>
        private void SetupEvents()
        {
            moAccelUtils.Reading += new ReadingEventHandler(OnAccelReading);
        }


        /*
            Dispose the AccelerometerUtil handle; the form's Dispose(bool) calls it
        */
        public void DisposeAccelerometer()
        {
            // Clearing the field makes a second call do nothing.
            if (moAccelUtils != null)
            {
                moAccelUtils.Dispose();
                moAccelUtils = null;
            }
        }

        /// <summary>
        /// Drops any sensor connection and opens a new one. On failure rotation is marked off and
        /// the toggle disabled; bCallFromEvent picks a balloon tip, which does not block, over a
        /// modal message box.
        /// </summary>
        public void CreateNewAccelConnection(bool bCallFromEvent)
        {

            if (moAccelUtils != null)
            {
                moAccelUtils.Dispose();
                moAccelUtils = null;
            }

            try
            {
                moAccelUtils = new AccelerometerUtil(this);
                SetMenu(true);
            }
            catch
            {
                mAutoRotateEnabled = false;
                SetMenu(false);
                if (bCallFromEvent == true)
                {
                    ShowBalloonTipMsg("InitError");
                }
                else
                {
                    ShowMessage("InitError");
                }

            }

        }


        /// <summary>
        /// May be called from the monitor thread; Invoke then runs the update on the UI thread and
        /// waits for it to finish.
        /// </summary>
        private void SetMenu(bool bEnable)
        {
            if (contextMenu.InvokeRequired)
            {
                SetMenuCallback d = new SetMenuCallback(SetMenu);

                this.Invoke(d, new object[] { bEnable });
            }
            else
            {
                //display on the Taskbar Icon contextMenu
                disableToolStripMenuItem.Enabled = bEnable;
            }
        }

        /*
            Set the display to a default portrait orientation
        */
        public void SetDefaultScreenPosition()
        {
            mDisplay.ChangeDisplay(User_32.DMDO_DEFAULT);

            LogEventDbg("ChangeDisplaySettings passed with orientation: SetDefaultScreenPosition", EventLogEntryType.Information);

        }

        /// <summary>
        /// ChangeDisplay does nothing when the orientation is already set, so repeated readings in
        /// one position cause no mode change.
        /// </summary>
        public void OrientScreen(int displayOrientation)
        {
            if (mDisplay.ChangeDisplay(displayOrientation))
                LogEventDbg("ChangeDisplaySettings passed with orientation: " + displayOrientation.ToString(), EventLogEntryType.Information);
        }

        /// <summary>
        /// Maps one reading to an orientation. Readings are ignored while rotation is off, while
        /// the calibration wizard process runs, or when GetInsensitivity returns 0; an uncalibrated
        /// reading turns rotation off and reconnects. Pitch is tested first: from
        /// -OuterAngleThreshold to below -YInnerAngleThreshold gives 0, above YInnerAngleThreshold
        /// up to OuterAngleThreshold gives 180. Within plus or minus YInnerAngleThreshold, roll
        /// from -OuterAngleThreshold to below -XInnerAngleThreshold gives 90, and above
        /// XInnerAngleThreshold up to OuterAngleThreshold gives 270. Every other case gives 0. E.g.
        /// with YInnerAngleThreshold 20, XInnerAngleThreshold 40 and OuterAngleThreshold 80, pitch
        /// 5 and roll -60 give 90.
        /// </summary>
        private static void OnAccelReading(MeterReading Accelmeter)
        {
            //Customers who did not enable Auto Rotate, do not need to do anything
            if (gAutoRotate.mAutoRotateEnabled == false)
                return;

            // check if we were calibrated, if not disable the rotation and bail
            if (Accelmeter.IsCalibrated == false)
            {
                gAutoRotate.DisableRotate(true);
                return;
            }

            // Check if the calibration wizard is inflight
            Process[] processes = Process.GetProcessesByName("AccelCalibrationWizard");
            if (processes.Length > 0)
            {
                LogEvent("Detect the Calibration Wizard is running, obmit the operation for now", EventLogEntryType.Warning);
                return;
            }

            int insensitivity;
            float gCalX, gCalY, gCalZ, gMag;
            float gxHat = 0, gyHat = 0, gzHat = 0, gRoll = 0;
            float gComponentAlongY;
            float gFlatness = 0;
            float fRoll, fPitch;
            float phi;
            float fRollDegrees, fPitchDegrees;

            insensitivity = gAutoRotate.moAccelUtils.GetInsensitivity();

            if (insensitivity == 0)
                return;

            gCalX = Accelmeter.CalibratedX;
            gCalY = Accelmeter.CalibratedY;
            gCalZ = Accelmeter.CalibratedZ;
            gMag = Accelmeter.Magnitude;


            // With magnitude 0 the unit components stay 0, so pitch is 0 and roll comes out as 180
            // degrees.
            if (gMag != 0.0)
            {
                gxHat = gCalX / gMag;
                gyHat = gCalY / gMag;
                gzHat = gCalZ / gMag;
            }

            // Swaps X and Y before any angle is taken, so pitch then comes from the X component.
            if (gAutoRotate.mOriginRotate90)
            {
                float temp = gyHat;
                gyHat = gxHat;
                gxHat = temp;
            }

            // For gyHat in [-1, 1] asin gives pitch in [-pi/2, pi/2]; e.g. 0.5 gives 30 degrees.
            // Roll is computed only while cos(pitch) exceeds 0.001, that is, while pitch is more
            // than about 0.06 degrees away from 90 degrees either way; otherwise roll stays 0.
            gComponentAlongY = (float)Math.Asin(gyHat);

            /* If + 90 or -90 degrees in the Y Axis (facing down or up . . . impossible)
             */
            if (Math.Cos(gComponentAlongY) > 0.001)
            {
                /* (atan2) full range of possible values: [+pi,-pi] 
                 * two-argument arctangent exists in some computer programming languages, compute the four quadrant arctangent
                 * the Quotient of two numbers gyHat and gxHat (Well, actually gxHat is the xComponent of G Gravity, divided by the 
                 * magnitude of G, and Sign function is 1 if the first argument is positive or zero, or -1 if the first argument is negative
                 */
                gRoll = (float)Math.Atan2(gxHat, gzHat) + (float)(Math.PI);
            }

            //Convert from Radians to Degrees
            phi = (float)(gFlatness * 180.0 / (float)Math.PI);
            // Adding pi earlier moves the atan2 range of [-pi, pi] to [0, 2pi], so roll here is 0
            // to 360 degrees; e.g. an atan2 result of -pi/2 gives 90 degrees.
            fRollDegrees = (float)(gRoll * 180.0 / (float)Math.PI);
            fPitchDegrees = (float)(gComponentAlongY * 180.0 / (float)Math.PI);


            /* Convert Degrees that are over + or - 180 so that they wrap around properly, also keep positive for customer satisfaction
             * This prevents confusion due to readings changing suddenly after a tilt
             */
            if (phi > 180.0)
                phi = phi - 360;
            if (fPitchDegrees > 180)
                fPitchDegrees = fPitchDegrees - 360;
            // Wraps roll to (-180, 180]; e.g. 270 becomes -90. Pitch from asin never exceeds 90.
            if (fRollDegrees > 180)
                fRollDegrees = fRollDegrees - 360;


            //Pitch = the tilting of the device FORWARD towards your face (direction is capped at 180 Degrees)
            fPitch = fPitchDegrees;
            // Inversion flips the sign; e.g. 25 becomes -25, -25 becomes 25 and 0 stays 0. Roll
            // below follows the same rule.
            if (gAutoRotate.mInvertPitch == true)
            {
                //negative Pitch angles
                if (fPitch > 0)
                {
                    fPitch = (-fPitch);
                }
                else //positive Pitch angles
                {
                    fPitch = Math.Abs(fPitch);
                }
            }


            //Roll = the tilting of the device from left to right (direction is capped at 180 Degrees)
            fRoll = fRollDegrees;
            if (gAutoRotate.mInvertRoll == true)
            {
                //negative Roll angles
                if (fRoll > 0)
                {
                    fRoll = (-fRoll);
                }
                else //positive Roll angles
                {
                    fRoll = Math.Abs(fRoll);

                }
            }



            // Decide the screen orientation according to threshold values and Pitch, Roll
            // tri-state comparision, Trigger threshold is bigger the the Remove threshold condition
            // WITHIN MORE RESTRICTIVE Y Threshold
            if ((-Properties.Settings.Default.OuterAngleThreshold <= fPitch) && (fPitch < -Properties.Settings.Default.YInnerAngleThreshold))
            {
                /* Tablet is on UPSIDE - DOWN, but the buttons are on left of screen -> COUNTER CLOCK WISE ROTATION, REQUIRED ROTATION:  landscape */
                // rotate the display to 0 degrees
                gAutoRotate.OrientScreen(User_32.DMDO_DEFAULT);
            }

            // WITHIN TILE THRESHOLDS, PLUS A TOLERANCE OF 20 DEGREES UP AND DOWN. *(Tilt Thresholds +/- 20) / MOST PERMISSIVE IN Y DIRECTION
            else if ((-Properties.Settings.Default.YInnerAngleThreshold <= fPitch) && (fPitch <= Properties.Settings.Default.YInnerAngleThreshold))
            {
                // WITHIN MORE RESTRICTIVE X Threshold, (No change to orientation within this 150 degree radius)
                if ((-Properties.Settings.Default.OuterAngleThreshold <= fRoll) && (fRoll < -Properties.Settings.Default.XInnerAngleThreshold))
                {
                    /* Tablet ins on RIGHT SIDE - UP, but the buttons are on top of the screen -> CLOCK WISE ROTATION, REQUIRED ROTATION:  Portrait */
                    // rotate the display to 90 degrees
                    gAutoRotate.OrientScreen(User_32.DMDO_90);
                }

                // WITHIN ALLOWABLE TOLERANCE (SEE ABOVE), BUT RECHECKED FOR THE MORE RESTRICTIVE X-AXIS THRESHOLD
                else if ((Properties.Settings.Default.XInnerAngleThreshold < fRoll) && (fRoll <= Properties.Settings.Default.OuterAngleThreshold))
                {
                    /*Tablet is on LEFT SIDE - UP, but the buttons are on top of the screen -> Anticlockwise ROTATION, REQUIRED ROTATION:  Portrait */
                    // rotate the display to 270 degrees
                    gAutoRotate.OrientScreen(User_32.DMDO_270);
                }

                // WITHIN MORE RESTRICTIVE Y THRESHOLD (THESE ROTATIONS REQUIRE TILE THRESHOLD)    
                else
                {
                    /* Device is within 20 Degrees of FLAT, or straight up and down */
                    gAutoRotate.OrientScreen(User_32.DMDO_DEFAULT);
                }
            }

            // WITHIN MORE RESTRICTIVE Y THRESHOLD
            else if ((Properties.Settings.Default.YInnerAngleThreshold < fPitch) && (fPitch <= Properties.Settings.Default.OuterAngleThreshold))
            {
                /* Tablet Is on Upside-Up, buttons on top: PortraitUpright 180 degree Rotation */
                // rotate the display to 180 degrees
                gAutoRotate.OrientScreen(User_32.DMDO_180);
            }

            // OUTSIDE OF ANY SENSITIVITY THRESHOLD, SO NO ROTATION OCCURS
            else
            {
                // The device is on the verge of falling apart since it is almost beyond 90 degrees in the Y Axis
                gAutoRotate.OrientScreen(User_32.DMDO_DEFAULT);
            }

            // Log a message to the output window    
            LogEventDbg("Pitch: " + fPitch.ToString() + "  Roll Degrees: " + fRoll.ToString(), EventLogEntryType.Information);

        }


        #endregion

        #region Eventhandlers

        private void taskbarIcon_MouseDoubleClick(object sender, EventArgs e)
        {
            if (mAutoRotateEnabled == true)
            {
                DisableRotate(true);
            }
            else
            {
                EnableRotate(true);
            }
        }

        /// <summary>
        /// Shows the balloon and logs even when rotation was already off. The icon is read from
        /// disk here, so a missing icon file makes the Icon constructor throw.
        /// </summary>
        private void DisableRotate(bool removeEvents)
        {
            if (removeEvents == true)
            {
                // Remove the accelerometer event, make the following CreateNewAccelConnection() call to know we actually receive the event
                CreateNewAccelConnection(false);
            }

            disableToolStripMenuItem.Text = Localization.AutoRotateScreen.ResourceManager.GetString("EnableMenu", CultureInfo.CurrentUICulture);
            taskbarIcon.Icon = new Icon(mDisabledIcon);
            mAutoRotateEnabled = false;
            ShowBalloonTipMsg("DisableNotification");

            LogEvent("DisableRotate", EventLogEntryType.Information);

        }

        /// <summary>
        /// Turns rotation on only when a connection exists and reports ready; otherwise the state
        /// is kept, and bCallFromUser decides whether the error box appears.
        /// </summary>
        private void EnableRotate(bool bCallFromUser)
        {
            if (moAccelUtils != null)
            {
                if (moAccelUtils.IsReady() == true)
                {
                    SetupEvents();
                    disableToolStripMenuItem.Text = Localization.AutoRotateScreen.ResourceManager.GetString("DisableMenu", CultureInfo.CurrentUICulture);
                    taskbarIcon.Icon = new Icon(mEnabledIcon);
                    mAutoRotateEnabled = true;
                    ShowBalloonTipMsg("EnableNotification");
                    LogEvent("EnableRotate", EventLogEntryType.Information);
                }
                else
                {
                    if (bCallFromUser == true)
                        ShowMessage("InitError");
                }

            }
            else
            {
                if (bCallFromUser == true)
                    ShowMessage("InitError");
            }
        }

        private void disableToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (mAutoRotateEnabled == true)
            {
                DisableRotate(true);
            }
            else
            {
                EnableRotate(true);
            }
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {

            About aboutFrm = new About();
            aboutFrm.ShowDialog();
        }

        private void helpToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                string strHelpfilename = GetLocalizedHelpfile();
                // A missing file, or no program registered for its type, makes Process.Start
                // throw; the catch then shows OperationError.
                Process.Start(Application.StartupPath + @"\" + strHelpfilename);
            }
            catch
            {
                ShowMessage("OperationError");
            }
        }

        /// <summary>
        /// For the listed languages the three-letter code goes before the first dot, e.g.
        /// "Help.chm" with DEU becomes "HelpDEU.chm"; other languages use the stored name. Text
        /// after a second dot is dropped, and a name with no dot throws on stringTokens[1], which
        /// the help click handler turns into the OperationError message.
        /// </summary>
        private string GetLocalizedHelpfile()
        {
            string strHelpname = Properties.Settings.Default.HelpFileName;
            char[] delimiter;
            string[] stringTokens;

            CultureInfo culture;

            delimiter = new char[1] { '.' };

            //the localization strings are stored in the app config file
            culture = Thread.CurrentThread.CurrentUICulture;

            // localization strings derived from the locale id:
            // http://msdn.microsoft.com/en-us/library/0h88fahh(VS.80).aspx
            switch (culture.ThreeLetterWindowsLanguageName)
            {
                case "CHT":
                case "CHS":
                case "DEU":
                case "FRA":
                case "PTB":
                case "ITA":
                case "ESN":
                case "RUS":
                    stringTokens = strHelpname.Split(delimiter);
                    strHelpname = stringTokens[0] + culture.ThreeLetterWindowsLanguageName + delimiter[0] + stringTokens[1];
                    break;
            }

            //We use LogEvent to monitor help file for debug purpose
            LogEvent("Open Help file: " + strHelpname, EventLogEntryType.Information);

            return strHelpname;
        }

        /// <summary>
        /// CheckOnClick has already flipped Checked when Click runs, so this reads the new state.
        /// The value is stored only when the form closes.
        /// </summary>
        private void launchToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (launchToolStripMenuItem.Checked == true)
            {
                mAutoRotateAtLaunch = true;
            }
            else
            {
                mAutoRotateAtLaunch = false;
            }
        }

        //exit 
        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Closing the main form ends Application.Run and raises FormClosed, which saves the
            // settings; Mono's Application.Exit closes forms without raising FormClosed.
            this.Close();
        }

        #endregion

        #region Fromevents

        /// <summary>
        /// Wired to the icon by the designer. Toggles only while the menu toggle is enabled, so a
        /// failed sensor cannot be switched on from the icon either.
        /// </summary>
        private void taskbarIcon_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (disableToolStripMenuItem.Enabled == true)
            {
                disableToolStripMenuItem_Click(sender, e);
            }
        }

        /// <summary>
        /// Saves the state as it is at close, so a run whose sensor failed saves Enabled as false.
        /// A second instance skipped setup and saves nothing. ReleaseMutex must run on the thread
        /// that took the mutex; this handler and the constructor both run on the UI thread.
        /// </summary>
        private void AutoRotate_FormClosed(object sender, FormClosedEventArgs e)
        {
            //save settings
            if (mSingleInstance == true)
            {
                Properties.Settings.Default.LaunchOnStartup = mAutoRotateAtLaunch;
                Properties.Settings.Default.Enabled = mAutoRotateEnabled;
                Properties.Settings.Default.Save();

                mSingleInstanceMutex.ReleaseMutex();
            }

            LogEvent("Application closed", EventLogEntryType.Information);
        }
        #endregion

        #region Additional method

        /// <summary>
        /// A second instance closes as soon as its form loads; its constructor already skipped all
        /// setup.
        /// </summary>
        private void AutoRotate_Load(object sender, EventArgs e)
        {
            if (mSingleInstance == false)
                this.Close();
        }

        /// <summary>
        /// Opens the named event in the Global namespace with wait rights only, or creates it as
        /// auto-reset when absent. Without access no monitor thread starts, and calibration then
        /// triggers no reconnect.
        /// </summary>
        private void StartEventMonitorThread()
        {

            try
            {
                mAppExitEvent = new ManualResetEvent(false);
                mXlrCalEvent = EventWaitHandle.OpenExisting(AutoRotate.XLRCAL_EVENT_NAME, EventWaitHandleRights.Synchronize);
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                // XLRCAL_EVENT doesn't exist, so try and create it
                // The constructor will throw an exception if the event is restricted to Local System only.
                try
                {
                    mXlrCalEvent = new EventWaitHandle(false, EventResetMode.AutoReset, XLRCAL_EVENT_NAME);
                }
                catch (UnauthorizedAccessException)
                {
                    // no right to create the event either, so run without the monitor
                    return;
                }
                if (mXlrCalEvent == null) // must have failed, so just return
                {
                    return;
                }
            }
            catch (UnauthorizedAccessException)
            {
                // if we don't have access to create the event, have to run as non-admin
                return;
            }

            // now create the thread anyway, it'll throw an exception if the event object is not valid
            mMonitorXLRStateThread = new Thread(new ParameterizedThreadStart(MonitorEventThreadProc));
            mMonitorXLRStateThread.IsBackground = true; // thread will go away after app has exited
            mMonitorXLRStateThread.Start(this);
            Thread.Sleep(100);
        }

        /// <summary>
        /// Runs on the background thread. Each signal checks calibration with a separate COM object
        /// on this thread and, if calibrated, reconnects, then re-enables rotation only if it was
        /// on. Those two run on the UI thread, like the menu and the double-click, so they do not
        /// interleave with a toggle.
        /// </summary>
        public static void MonitorEventThreadProc(object data)
        {
            if (data == null) // check for invalid parameter
            {
                return;
            }

            AutoRotate ARS = (AutoRotate)data;
            WaitHandle[] waitHandles = { ARS.mXlrCalEvent, ARS.mAppExitEvent };

            LogEvent("MonitorEventThreadProc is starting", EventLogEntryType.Information);

            // WaitOne(0) polls without blocking; when WaitAny returns 1 for the exit event, this
            // check ends the loop.
            while (!ARS.mAppExitEvent.WaitOne(0, true)) // loop forever, until an exit event is set
            {
                // Block access until signal is received
                if (WaitHandle.WaitAny(waitHandles) == 0) // check for an event
                {
                    /* 
                     * Hard to do under acceleration resource since it requires to disable auto rotate function and do calibration operation,
                     * but not part of it:
                     * 1. After calibration wizard has been run, reconnect to an Accelerometer HID Device, if the recently-flashed firmware is newer that the DLL firmware
                     * 2. I do not have an accelerometer that has older firmware than what's released with the calibration icon, so I don't know how this behaves
                     * 3. Reattach won't work if the firmware is older because the accelerometer report no longer is the same as what's written in the DLL
                     * 4. alternative Solution -> Kill the process, and launch the new one
                     * */

                    Boolean calibrationStatus = ARS.GetCalibrationStatus();
                    LogEvent("MonitorEventThreadProc processed event - calibrated: " + calibrationStatus.ToString(), EventLogEntryType.Information);
                    if (calibrationStatus)
                    {
                        ARS.Invoke(new InvokeDelegate(delegate
                        {
                            ARS.CreateNewAccelConnection(true);
                            // Also false when the reconnect just failed, since that path clears
                            // the flag.
                            if (ARS.mAutoRotateEnabled == true)
                            {
                                ARS.EnableRotate(false);
                            }
                        }));
                    }
                }
            }
        }

        /// <summary>
        /// Reads the calibration flag through its own COM Accelerometer, separate from
        /// moAccelUtils. Vid and Pid must be plain hex digits with no 0x prefix; e.g. "1A2B" parses
        /// to 6699. Any failure, including a missing device or bad hex, is logged and returns
        /// false.
        /// </summary>
        private Boolean GetCalibrationStatus()
        {
            Boolean  isCalibrated = false;
            Accelerometer oAccelerometer = null;

            try
            {
                oAccelerometer = new Accelerometer();        // instantiate the underlying Accelerometer COM object
                
                if (oAccelerometer != null)
                {
                    int vid = int.Parse(Properties.Settings.Default.Vid, NumberStyles.HexNumber);
                    int pid = int.Parse(Properties.Settings.Default.Pid, NumberStyles.HexNumber);
                        
                    bool found = oAccelerometer.FindHidDevice(vid, pid);
                    if (!found)              
                    {
                        string strErrMsg = string.Format("The Accelerometer device not found [VID={0}, PID={1}]",
                            Convert.ToString(vid, 16), Convert.ToString(pid, 16));

                        throw (new Exception(strErrMsg));
                    }
                        
                    isCalibrated = oAccelerometer.IsCalibrated;
                    LogEvent("GetCalibrationStatus - IsCalibrated: " + isCalibrated.ToString(), EventLogEntryType.Information);

                    // explicitly clean up the C# Accelerometer object that was instantiated
                    Marshal.ReleaseComObject(oAccelerometer);
                    oAccelerometer = null;
               }
                else
                {
                    LogEvent("CRITICAL ERROR: Failed to instantiate the Accelerometer object", EventLogEntryType.Error);
                    throw (new Exception("CRITICAL ERROR: Failed to instantiate the Accelerometer object"));
                }
            }
            catch (Exception ex)
            {
                // explicitly clean up the C# Accelerometer object that was instantiated
                if (oAccelerometer != null)
                {
                    // The COM object is released on the failure path as well as after a successful
                    // read.
                    Marshal.ReleaseComObject(oAccelerometer);
                    oAccelerometer = null;
                }
                LogEvent("EXCEPTION: GetCalibrationStatus() - " + ex.Message, EventLogEntryType.Error);
            }
            return isCalibrated;
        }

        /// <summary>
        /// Modal box; text and title come from the resources keyed by strMsgId.
        /// </summary>
        public void ShowMessage(string strMsgId)
        {
            System.Windows.Forms.MessageBox.Show(Localization.AutoRotateScreen.ResourceManager.GetString(strMsgId, 
                CultureInfo.CurrentUICulture)
                , Localization.AutoRotateScreen.ResourceManager.GetString("AutoRotateScreenTitle", CultureInfo.CurrentUICulture));
        }

        /// <summary>
        /// 10000 ms is the requested display time; Windows may apply its own limits.
        /// </summary>
        private void ShowBalloonTipMsg(string strMsgId)
        {
            taskbarIcon.ShowBalloonTip(10000, Localization.AutoRotateScreen.ResourceManager.GetString("AutoRotateScreenTitle", 
                CultureInfo.CurrentUICulture), Localization.AutoRotateScreen.ResourceManager.GetString(strMsgId, 
                CultureInfo.CurrentUICulture), ToolTipIcon.Warning);
        }


        /*
         * Creating an Event Source requires administrator privileges. If you create an 
         * event source through Server Explorer or the WriteEntry method, you must restart 
         * the application to make it recognize the new event log source. The best approach 
         * is to create the event sources in an installation package for your application.
         * You can then use the Installer class to integrate your custom event log 
         * components in the standard installation process for the application itself.
         * The Installer class is found in the System.Configuration.Install namespace. 
         * The assembly needs to be included in an installer for this because that
         * gives us a setup program to run as admin
         */
        private bool InitEventLog()
        {
            // initialize event log: try to create source first
            bool bExists = false;

            // SourceExists can throw SecurityException without admin rights, as can creating the
            // source. Then moEventLog stays null and LogEvent writes nothing for the whole run.
            // Returns whether the source existed before this call.
            try
            {
                bExists = EventLog.SourceExists(AutoRotate.ARS_EVENT_SOURCE);
                if (!bExists) // source doesn't exist, so must be admin to create the source
                {
                    EventLog.CreateEventSource(AutoRotate.ARS_EVENT_SOURCE, AutoRotate.ARS_EVENT_LOG);
                }
            }
            catch (System.Security.SecurityException)
            {
                // not a problem if can't create event log source, just return
                return bExists;
            }

            moEventLog = new EventLog();

            if (moEventLog != null)
            {
                ((System.ComponentModel.ISupportInitialize)(moEventLog)).BeginInit();
                moEventLog.Log = AutoRotate.ARS_EVENT_LOG;
                moEventLog.Source = AutoRotate.ARS_EVENT_SOURCE;
                ((System.ComponentModel.ISupportInitialize)(moEventLog)).EndInit();
            }

            return bExists;
        }

        /// <summary>
        /// Static so the monitor thread and the static handlers can log. Writes nothing before the
        /// constructor sets gAutoRotate, or when no event log was set up.
        /// </summary>
        public static void LogEvent(string eventMsg, EventLogEntryType eType)
        {
            if (gAutoRotate != null)
            {
                if (gAutoRotate.moEventLog != null)
                    gAutoRotate.moEventLog.WriteEntry(eventMsg, eType);
            }
        }

        /// <summary>
        /// Has an empty body, so debug messages go nowhere.
        /// </summary>
        public static void LogEventDbg(string eventMsg, EventLogEntryType eType)
        {
        }
        #endregion
    }
}
