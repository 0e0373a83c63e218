/*
 * Connects to a HID accelerometer found by hex vendor and product ID and turns its magnitude
 * readings into MotionDetected events. A reading counts as motion when its rounded magnitude lies
 * below the low threshold or above the high one. In POLL_AWAKE mode, a 200 ms timer running
 * between ArmWake and DisarmWake fetches readings and needs a second out-of-range reading before
 * it raises the event. In the other mode, each out-of-range Reading event from the device raises
 * it at once. Thresholds and the span time are fixed when the adapter is built.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Timers;
using HidAccelerometer;
using AntiTheft.Utilities;

namespace AntiTheftService
{
    /// <summary>
    /// Handlers run synchronously on the thread that delivered the reading.
    /// </summary>
    public delegate void MotionDetectedHandler(object sender, MotionDetectedArgs e);

    public sealed partial class AccelerometerAdapter : IDisposable
    {
        #region Private Fields

        /// <summary>
        /// Raised with the unrounded magnitude of the reading that counted as motion.
        /// </summary>
        public event MotionDetectedHandler MotionDetected;
        public string VendorId = "8086";  //Intel
        public string ProductId = "101b";

        /// <summary>
        /// Index 0 is the low bound and index 1 the high bound; a rounded reading equal to either
        /// bound, or between them, counts as no motion.
        /// </summary>
        private float[] marrfThresholds = new float[2];
        private float mfSensitivityLow = 0;
        private float mfSensitivityHigh = 0;
        private DateTime mPreviousMotionTime = DateTime.Now;
        /// <summary>
        /// Measured in 100 ns ticks, so 10*1000*1000 ticks is one second; the constructor replaces
        /// it with the configured value.
        /// </summary>
        private int mMotionsSpanTime = 10 * 1000 * 1000;
        private Constants.AccelerometerMode meMode = Constants.AccelerometerMode.POLL_AWAKE;

        private ATConfiguration moConfiguration;
        private Accelerometer moAccelerometer;
        private bool mbPrepared = false;
        private bool bReportAccelNotCalibrated = false;

        //Antitheft V2 Support Fields
        private bool mbPreviousMotionDetected = false;
        /// <summary>
        /// Created only in POLL_AWAKE mode and only when the device is found; null otherwise.
        /// </summary>
        private System.Timers.Timer mtPoll;
        
        //Inject Logging
        private EventLog moATLog = null;


        #endregion

        #region Constructors
        /// <summary>
        /// Throws for a null configuration or an empty vendor or product ID. The log is used
        /// without a null check from here on, starting in CalculateThresholds. Thresholds are
        /// computed before Init, so they are set even when no device is found.
        /// </summary>
        public AccelerometerAdapter(ATConfiguration at_config, EventLog log, Constants.AccelerometerMode mode, string vendor_id, string product_id)
        {           
            if (at_config == null || vendor_id == "" || product_id == "")
                throw new Exception ("Missing or invalid argument(s).");
            ProductId = product_id;
            VendorId = vendor_id;
            meMode = mode;
            moConfiguration = at_config;
            moATLog = log;
            mMotionsSpanTime = (int)moConfiguration.AntiTheftConfiguration.SystemOptionSettings.MotionsSpanTime.valueObject;
            mfSensitivityHigh = (float)moConfiguration.AntiTheftConfiguration.ShockDetectionSettings.HiSensitivity.valueObject;
            mfSensitivityLow = (float)moConfiguration.AntiTheftConfiguration.ShockDetectionSettings.LowSensitivity.valueObject;
            CalculateThresholds();
            Init();
        }
        /// <summary>
        /// Uses poll mode and the IDs supplied by Utils.
        /// </summary>
        public AccelerometerAdapter(ATConfiguration at_config, EventLog log)
            : this(at_config, log, Constants.AccelerometerMode.POLL_AWAKE, Utils.AccelVendorId, Utils.AccelProductId)
        {
        }

        #endregion

        #region Public Methods/Properties
        /// <summary>
        /// Opens the accelerometer by the hex VendorId and ProductId. Without a device the error is
        /// logged and moAccelerometer stays null, so ArmWake and DisarmWake do nothing.
        /// </summary>
        public void Init()
        {
            moAccelerometer = new Accelerometer();
            // Both IDs are parsed as hex: "8086" becomes 0x8086 = 32902 and "101b" becomes 4123. A
            // string that is not hex throws a FormatException.
            if (!moAccelerometer.FindHidDevice(int.Parse(VendorId, NumberStyles.HexNumber), int.Parse(ProductId, NumberStyles.HexNumber)))
            {
                moATLog.WriteEntry("The Accelerometer device not found [VID=" + VendorId + ", PID=" + ProductId + "]", EventLogEntryType.Error);
                moAccelerometer = null;
                return;
            }

            if (meMode == Constants.AccelerometerMode.POLL_AWAKE)
            {
                // Started by ArmWake, stopped by DisarmWake
                mtPoll = new System.Timers.Timer(200);
                mtPoll.Elapsed += new ElapsedEventHandler(mtPoll_Elapsed);
            }
            else
            {
                // In this mode, each device reading arrives through moAccelerometer_Reading
                // instead of the timer.
                moAccelerometer.Reading += new ReadingEventHandler(moAccelerometer_Reading);
            }
        }

        /// <summary>
        /// Stops and drops the timer, then unsubscribes the Reading handler; removing a handler
        /// that was never added, as in poll mode, has no effect.
        /// </summary>
        public void Dispose()
        {
            if (mtPoll != null)
            {
                mtPoll.Stop();
                mtPoll.Dispose();
                mtPoll = null;
            }
            if (moAccelerometer != null)
            {
                moAccelerometer.Reading -= new ReadingEventHandler(moAccelerometer_Reading);
                moAccelerometer = null;
            }
        }

        /// <summary>
        /// Only swaps the reference; thresholds and span time keep the values read in the
        /// constructor.
        /// </summary>
        public ATConfiguration configuration
        {
            get { return moConfiguration; }
            set { moConfiguration = value; }
        }
        
        // Method used by ATService
        public bool IsHandlerAttached()
        {
            return !(MotionDetected == null);
        }
        /// <summary>
        /// Starts polling in poll mode and sets the wake insensitivity from Utils; with no device
        /// found it does nothing. Calling it while the timer runs leaves the timer running.
        /// </summary>
        public void ArmWake()
        {
            if (moAccelerometer != null)
            {
                if (this.meMode == Constants.AccelerometerMode.POLL_AWAKE)
                {
                    mtPoll.Start();
                }

                moAccelerometer.WakeInsensitivity = Utils.WakeInsensitivity;                
                moATLog.WriteEntry("AT set Accelerometer's ArmWake: WakeInsensitivity %=" + moAccelerometer.WakeInsensitivity.ToString());
            }
        } 
        
        /// <summary>
        /// Stops polling in poll mode and sets the wake insensitivity to 0; with no device it does
        /// nothing.
        /// </summary>
        public void DisarmWake()
        {
            if (moAccelerometer != null)
            {
                if (this.meMode == Constants.AccelerometerMode.POLL_AWAKE)
                {
                    this.mtPoll.Stop();
                }

                moAccelerometer.WakeInsensitivity = 0;
                moATLog.WriteEntry("AT clear Accelerometer's DisarmWake: WakeInsensitivity %=" + moAccelerometer.WakeInsensitivity.ToString());
            }
        }
        #endregion

  
        #region Private Methods

        /// <summary>
        /// A configured sensitivity above zero is used as it is; zero or below falls back to 0.82
        /// for the low bound and 1.05 for the high bound, rounded by Utils.Round. Example: low 0
        /// and high 1.2 give the band 0.82..1.2, so a reading of 1.3 is motion and 1.0 is not.
        /// </summary>
        private void CalculateThresholds()
        {
            if (mfSensitivityLow > 0)
            {
                marrfThresholds[0] = mfSensitivityLow;
            }
            else
            {
                marrfThresholds[0] = Utils.Round(0.82f);
            }

            if (mfSensitivityHigh > 0)
            {
                marrfThresholds[1] = mfSensitivityHigh;
            }
            else
            {
                marrfThresholds[1] = Utils.Round(1.05f);
            }

            moATLog.WriteEntry("AT motions Threshold [" + marrfThresholds[0] + "]..[" + marrfThresholds[1] + "]" + " - MotionTimeSpan (in 100 nanoSec): " + mMotionsSpanTime);
        }
        #endregion
        
        #region Events

        private void RaiseMotionDetectedEvent(float magnitude)
        {
            MotionDetectedArgs e = new MotionDetectedArgs(magnitude);
            if (MotionDetected != null && e != null)
                MotionDetected(this, e);
        }

        /// <summary>
        /// In the event path, a single out-of-range reading raises MotionDetected at once, with no
        /// pairing. Each reading object received is released as a COM object before returning.
        /// </summary>
        private void moAccelerometer_Reading(MeterReading oRead)
        {
            if (oRead == null)
            {
                moATLog.WriteEntry("Accelerometer FATAL ERROR Invalid MeterReading Object", EventLogEntryType.Error);
                return;
            }
            // Logs every magnitude when the process runs interactively rather than as a service.
            if (Environment.UserInteractive)
            {
                            moATLog.WriteEntry("AntiTheft Service moAccelerometer_Reading - Magnitude:" + oRead.Magnitude.ToString());
            }

            if (!oRead.IsCalibrated)
            {
                // Warns once per adapter; later uncalibrated readings are dropped without a log
                // entry.
                if (bReportAccelNotCalibrated == false)
                {
                    moATLog.WriteEntry("WARNINGS: The Accelerometer is not calibrated.\nPlease re-calibrate and restart your system", EventLogEntryType.Error);
                    bReportAccelNotCalibrated = true;
                }
                System.Runtime.InteropServices.Marshal.ReleaseComObject(oRead);
                return;
            }
            else
            {
                if (Utils.Round(oRead.Magnitude) < marrfThresholds[0] ||
                    Utils.Round(oRead.Magnitude) > marrfThresholds[1])
                {
                    RaiseMotionDetectedEvent(oRead.Magnitude);
                }
            }

            System.Runtime.InteropServices.Marshal.ReleaseComObject(oRead);
        }
        
        //V2
        private void mtPoll_Elapsed(object sender, ElapsedEventArgs e) 
        {

          // Serialises ticks, since a timer tick can start while the previous handler is still
          // running; the motion state is changed only under this lock.
          lock (this)
          {
            bool bMotion = false;
            MeterReading oRead = moAccelerometer.GetReading(); 
            if (oRead == null)
            {
                moATLog.WriteEntry(" FATAL ERROR Invalid Accelerometer's MeterReading Object", EventLogEntryType.Error);
                return;
            }
            if (Environment.UserInteractive)
            {
                moATLog.WriteEntry("AntiTheft Service moAccelerometer_Reading - Magnitude:" + oRead.Magnitude.ToString());
            }
            // A reading flagged uncalibrated is dropped only when the device also reports itself
            // uncalibrated. If the device says it is calibrated, the mismatch is logged on each
            // such tick and the reading is still used.
            if (!oRead.IsCalibrated)
            {
                if (moAccelerometer.IsCalibrated == false) 
                {
                    if (bReportAccelNotCalibrated == false)
                    {
                        moATLog.WriteEntry("WARNINGS: Accelerometer is not calibrated.\n Re-calibrate and restart system", EventLogEntryType.Error);
                        bReportAccelNotCalibrated = true;
                    }
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(oRead);
                    return;//do not use this event
                }
                else //RACE CONDITION - report it at least once
                {
                    moATLog.WriteEntry("WARNINGS: Accelerometer calibration status inconsistent", EventLogEntryType.Error);           
                }
                
            }

            DateTime oCurrentTime = DateTime.Now;
            
            if (Utils.Round(oRead.Magnitude) < marrfThresholds[0] || Utils.Round(oRead.Magnitude) > marrfThresholds[1])
            {
                bMotion = true;
            }

            // Example with 200 ms ticks and a one-second span: an out-of-range reading at time T
            // records the first motion. A second out-of-range reading at any later tick raises the
            // event and clears the flag. In-range readings keep the flag until one arrives more
            // than the span after T, which clears it.
            if (mbPreviousMotionDetected && bMotion) // inside the same span time cycles two times;
            {
                mbPreviousMotionDetected = false;
                RaiseMotionDetectedEvent(oRead.Magnitude);
            }
            else if (bMotion) // first time into range
            {
                mbPreviousMotionDetected = true;
                mPreviousMotionTime = oCurrentTime;
                moATLog.WriteEntry("Recorded the 1st motion - level: " + Utils.Round(oRead.Magnitude));
            }
            else if (mbPreviousMotionDetected) // 1st time out of range; check on current time to clear if needed
            {
                // The difference is in 100 ns ticks; for example, 0.8 s is 8,000,000 ticks, which
                // keeps the flag against a span of 10,000,000.
                long TickSpan = oCurrentTime.Ticks - mPreviousMotionTime.Ticks;
                if (TickSpan > mMotionsSpanTime) // motion has been cleared we see more than out of range continuously
                {
                    mbPreviousMotionDetected = false;
                    moATLog.WriteEntry("Reset 1st motion since: " + mPreviousMotionTime.ToLongTimeString() + " - current level: " + Utils.Round(oRead.Magnitude));
                }
             }
            System.Runtime.InteropServices.Marshal.ReleaseComObject(oRead); 
            }
        }
        #endregion       
    }

    /// <summary>
    /// Created only inside this assembly; disturbanceLevel holds the unrounded magnitude of the
    /// triggering reading.
    /// </summary>
    public class MotionDetectedArgs : EventArgs
    {
        public float disturbanceLevel = 0;
        
        internal MotionDetectedArgs(float dist_level)
        { 
          disturbanceLevel = dist_level; 
        }
    }
}
