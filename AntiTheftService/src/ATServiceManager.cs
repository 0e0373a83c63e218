/*
 * Runs the anti-theft alarm logic of a Windows service as one shared instance. Init loads the
 * configuration, watches its file, prepares the alarm sound and the accelerometer, listens for WMI
 * power events, and then acts on the alarm status saved before boot. Logon-session events (lock,
 * logout, screen saver start) arm the alarm when their setting allows it, and unlock, login or
 * screen saver stop disarm it. Motion reported by the accelerometer sounds the alarm. Arming,
 * disarming and triggering persist BootAlarmStatus by saving a changed copy of the configuration,
 * and the disarm and sound paths serialise on a lock on this instance. InitializeEventLogging has
 * to run before Init, and Init before SENSEventsAttach or SENSEventsDetach.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using ManagedSENS;
using System.Management;
using System.Threading;
using AntiTheft.Utilities;

namespace AntiTheftService
{
    /// <summary>
    /// Has only a private constructor, so callers get the single instance from GetATServiceManager;
    /// Dispose releases the alarm, the watchers and the accelerometer that Init creates.
    /// </summary>
    class ATServiceManager : IDisposable
    {
        #region Private Fields 

        /// <summary>
        /// Set at the end of a successful Init. It makes later Init calls return at once and guards
        /// SENSEventsAttach and SENSEventsDetach.
        /// </summary>
        private bool mbPrepared = false;
        /// <summary>
        /// Tracks whether the six SENS handlers are subscribed, so attach and detach each change
        /// the subscriptions only once.
        /// </summary>
        private bool mbEventsAttached = false;
        /// <summary>
        /// Reset to false on each real attach; read and written under the instance lock through
        /// HasFirstSensEvent.
        /// </summary>
        private bool mbHasFirstSensEvent = false;
        /// <summary>
        /// Set first thing in Dispose; after that a configuration reload or the boot check no
        /// longer arms the alarm.
        /// </summary>
        private bool mbDisposing = false;
        /// <summary>
        /// True only while DisarmAlarm runs its steps; SoundAlarm returns at once when it sees it
        /// set.
        /// </summary>
        private bool mbDisarming = false;

        private EventLog melATLog = null;
        private Alarm moAlarm;
        private ConfigurationWatcher moATConfigWatcher;
        private ATConfiguration moATConfiguration;
        private AccelerometerAdapter moAccelerometer;
        /// <summary>
        /// The one instance handed out by GetATServiceManager, created on its first call.
        /// </summary>
        private static ATServiceManager _ATServiceManager = null;

        /// <summary>
        /// Receives Win32_PowerManagementEvent notifications; created and started in Init.
        /// </summary>
        private ManagementEventWatcher moPowerEventWatcher = null;
        
        /// <summary>
        /// Set on a suspend event and cleared on resume; exposed only through InSuspending.
        /// </summary>
        private bool mbInSuspend = false;

        #endregion
        
        #region Constructor and Initializer

        /// <summary>
        /// Private, so instances come only from GetATServiceManager.
        /// </summary>
        private ATServiceManager()
        {
        }

        /// <summary>
        /// Creates the instance on the first call and returns that same instance on every later
        /// call.
        /// </summary>
        public static ATServiceManager GetATServiceManager()
        {
            if (_ATServiceManager == null)
            {
                _ATServiceManager = new ATServiceManager();
            }
            return _ATServiceManager;
        }

        /// <summary>
        /// Must be called before Init, because every later method writes to this log, including
        /// Init's own error path. A null log is rejected with an exception.
        /// </summary>
        public void InitializeEventLogging(EventLog log)
        {
            if (log == null)
                throw new Exception("Missing Event Log parameter; Cannot be null.");

            melATLog = log;
        }

        #endregion

        #region System related properties

        /// <summary>
        /// Starts true, but Init overwrites it from the configuration; a configuration change flips
        /// it and attaches or detaches the SENS events to match.
        /// </summary>
        bool mbSystemEnabled = true;

        /// <summary>
        /// The setter takes the instance lock; the getter reads without it.
        /// </summary>
        public bool SystemEnabled
        {
            get
            {
                return mbSystemEnabled;
            }
            set 
            {
                lock (this)
                {
                    mbSystemEnabled = value;
                }
            }
        }

        /// <summary>
        /// Path of the alarm sound, read from the configuration in Init and passed to the alarm.
        /// </summary>
        string mstrWaveFileName = "";

        public bool HasFirstSensEvent
        {
            get
            {
                lock (this)
                {
                    return mbHasFirstSensEvent;

                }
            }
            set
            {
                lock (this)
                {
                    mbHasFirstSensEvent = value;
                }
            }
        }
        #endregion

        
        #region Methods

         /// <summary>
         /// Returns true at once when already prepared. Otherwise it loads the configuration,
         /// starts the file watcher, creates the alarm and the accelerometer, marks the manager
         /// prepared, starts the power watcher and finally runs the boot status check. Any
         /// exception disposes whatever was created so far, leaves mbPrepared false and is rethrown
         /// to the caller.
         /// </summary>
         public bool Init()
         {
             try
             {
                
                 if (mbPrepared)
                     return mbPrepared;

                 moATConfiguration = Utils.GetATConfigurationObject();
                 
                 //BootAlarmStatus - the prev boot status - "DISARMED", "ARMED", "USERARMED", "TRIGGERED"
                 string tBootAlarmStatus = moATConfiguration.AntiTheftConfiguration.SystemOptionSettings.BootAlarmStatus.valueObject.ToString(); //TRIGGERED;DISARMED
                 melATLog.WriteEntry("Anti-Theft Service Manager Init() - Starting BootAlarmStatus:" + tBootAlarmStatus, EventLogEntryType.Information);

                 //SystemEnabled  - the build time config:
                 mbSystemEnabled = (bool)moATConfiguration.AntiTheftConfiguration.SystemOptionSettings.SystemEnabled.valueObject;

                  mstrWaveFileName = (string)moATConfiguration.AntiTheftConfiguration.SystemOptionSettings.ConfigurationWaveFile.valueObject;
                  melATLog.WriteEntry("Anti-Theft Service Manager - Alarm Wave File: " + mstrWaveFileName, EventLogEntryType.Information);

                 moATConfigWatcher = new ConfigurationWatcher();
                 moATConfigWatcher.Changed += new FileSystemEventHandler(ATConfiguration_Changed);
                 moATConfigWatcher.Deleted += new FileSystemEventHandler(ATConfiguration_Changed);
                 moATConfigWatcher.Created += new FileSystemEventHandler(ATConfiguration_Changed);
                 moATConfigWatcher.Error += new ErrorEventHandler(ATConfiguration_WatcherError);
                 // Change, delete and create notifications all reload the configuration through
                 // ATConfiguration_Changed, on the watcher's thread.
                 moATConfigWatcher.EnableRaisingEvents  = true;

                 moAlarm = new Alarm(melATLog);
                 // A false result means the wave file could not be used; the alarm still works
                 // with a tone, as the warning says.
                 if (moAlarm.Init(mstrWaveFileName) == false)
                 {
                     melATLog.WriteEntry("Anti-Theft Service can't find configured wave file, default to tone.", EventLogEntryType.Warning);
                 }
   
                 moAccelerometer = new AccelerometerAdapter(moATConfiguration, melATLog);
                 // Motion from the accelerometer reaches SoundAlarm through
                 // AccelerometerMotionDetected.
                 moAccelerometer.MotionDetected += new MotionDetectedHandler(this.AccelerometerMotionDetected);

                 // Set before the power watcher starts; if starting it throws, the catch below
                 // clears the flag again.
                 mbPrepared = true;

                 // setup the power management events
                 WqlEventQuery query = new WqlEventQuery("Win32_PowerManagementEvent");
                 moPowerEventWatcher = new ManagementEventWatcher(query);
                 moPowerEventWatcher.EventArrived += new EventArrivedEventHandler(PowerWatcher_EventArrived);
                 moPowerEventWatcher.Start();

                 // write a service started event detail
                 melATLog.WriteEntry("Anti-Theft Service Manager initialized.", EventLogEntryType.Information);

                 // handle any boot condition that requires attention.
                 BootEnabledArmingCheck();
             }
             catch (Exception ex)
             {
                 // Cleanup runs for whichever of the four objects were created before the failure.
                 melATLog.WriteEntry("CRITICAL ERRORS occurred during the AT Service Manager initialization. Detail:" + ex.ToString(), EventLogEntryType.Error);

                 if (moAlarm != null)
                     moAlarm.Dispose();
                 if (moATConfigWatcher != null)
                     moATConfigWatcher.Dispose();
                 if (moAccelerometer != null)
                     moAccelerometer.Dispose();
                 if (moPowerEventWatcher != null)
                     moPowerEventWatcher.Dispose();

                 mbPrepared = false;

                 // Rethrown so the caller learns that initialization failed.
                 throw ex;

             }
             return mbPrepared;
         }
         /// <summary>
         /// Removes the six SENS handlers. A fresh delegate removes the one added earlier, because
         /// delegates to the same method on the same instance compare equal. Throws if Init has not
         /// succeeded, and does nothing when the handlers are not attached.
         /// </summary>
         public void SENSEventsDetach()
         {
             if (mbPrepared == false)
                 throw new Exception("Invalid Request. Service Manager has not been initialized.");

             if (mbEventsAttached)
             {
                 ManagedSENS.SensLogon.DisplayLock -= new SensLogonEventHandler(SensLogon_DisplayLock);
                 ManagedSENS.SensLogon.DisplayUnlock -= new SensLogonEventHandler(SensLogon_DisplayUnlock);
                 ManagedSENS.SensLogon.WindowsLogin -= new SensLogonEventHandler(SensLogon_WindowsLogin);
                 ManagedSENS.SensLogon.WindowsLogout -= new SensLogonEventHandler(SensLogon_WindowsLogout);
                 ManagedSENS.SensLogon.ScreenSaverStart -= new SensLogonEventHandler(SensLogon_ScreenSaverStart);
                 ManagedSENS.SensLogon.ScreenSaverStop -= new SensLogonEventHandler(SensLogon_ScreenSaverStop);

                 mbEventsAttached = false;
             }
         }


         /// <summary>
         /// Subscribes the six SENS handlers; a second call while they are attached does nothing.
         /// HasFirstSensEvent is reset to false on every real attach. Throws if Init has not
         /// succeeded.
         /// </summary>
         public void SENSEventsAttach()
         {
             if (mbPrepared == false)
                 throw new Exception("Invalid Request. Service Manager has not been initialized.");

             if (mbEventsAttached == false)
             {
                 HasFirstSensEvent = false;

                 ManagedSENS.SensLogon.DisplayLock += new SensLogonEventHandler(SensLogon_DisplayLock);
                 ManagedSENS.SensLogon.DisplayUnlock += new SensLogonEventHandler(SensLogon_DisplayUnlock);
                 ManagedSENS.SensLogon.WindowsLogin += new SensLogonEventHandler(SensLogon_WindowsLogin);
                 ManagedSENS.SensLogon.WindowsLogout += new SensLogonEventHandler(SensLogon_WindowsLogout);
                 ManagedSENS.SensLogon.ScreenSaverStart += new SensLogonEventHandler(SensLogon_ScreenSaverStart);
                 ManagedSENS.SensLogon.ScreenSaverStop += new SensLogonEventHandler(SensLogon_ScreenSaverStop);

                 mbEventsAttached = true;
             }
         }


         /// <summary>
         /// Runs for each change, delete or create of the configuration file. It reloads the
         /// configuration, hands it to the accelerometer, then compares the new SystemEnabled with
         /// the current one: true to false detaches the SENS events, and false to true re-attaches
         /// them. Example: the manager runs enabled and the file now says false, so the events are
         /// detached, SystemEnabled becomes false and no arming follows.
         /// </summary>
         void ATConfiguration_Changed(object sender, FileSystemEventArgs e)
        {
            // The lock on this is reentrant, so the SystemEnabled setter called below does not
            // block this thread. DisarmAlarm and SoundAlarm on other threads wait until the reload
            // is done.
            lock (this)
            {
                Boolean tSystemEnabled;
                moATConfiguration = Utils.GetATConfigurationObject();
                // The watcher starts before the accelerometer is created, so an early change can
                // arrive while this is still null.
                if (moAccelerometer != null)
                {
                    moAccelerometer.configuration = moATConfiguration;
                }

                tSystemEnabled = (bool)moATConfiguration.AntiTheftConfiguration.SystemOptionSettings.SystemEnabled.valueObject;
                if (tSystemEnabled != SystemEnabled)
                {
                    if (SystemEnabled == true)
                    {
                        SENSEventsDetach();
                        melATLog.WriteEntry("System Disabled - Detach AT SENS Events", EventLogEntryType.Warning);
                    }
                    else
                    {
                        SENSEventsAttach();
                        melATLog.WriteEntry("System Enabled - Re-attach AT SENS Events", EventLogEntryType.Warning);
                    }
                    SystemEnabled = tSystemEnabled;
                }
                
                // After any toggle, an enabled manager that is not being disposed arms again when
                // the saved status is USERARMED.
                if (SystemEnabled == true && mbDisposing == false)
                {
                    ArmOnUserChange();
                }
            }
        }


        /// <summary>
        /// Only logs watcher errors; the watcher itself is left as it is.
        /// </summary>
        void ATConfiguration_WatcherError(object sender, ErrorEventArgs e)
        {
            melATLog.WriteEntry("ATConfigWatcher_Error: " + e.GetException().ToString(), EventLogEntryType.Error);
        }

        /// <summary>
        /// Arms only when the saved status is exactly USERARMED, and ArmAlarm then saves ARMED. Any
        /// other status returns false and changes nothing.
        /// </summary>
        private bool ArmOnUserChange()
        {
            bool retVal = false;

            string tATStatus = moATConfiguration.AntiTheftConfiguration.SystemOptionSettings.BootAlarmStatus.valueObject.ToString();
            if (tATStatus == "USERARMED")
            {
                melATLog.WriteEntry("ArmOnUserChange: " + tATStatus, EventLogEntryType.Warning);
                retVal = ArmAlarm();
            }
                    
            return retVal;
        }

        /// <summary>
        /// Saves ARMED through a changed copy when the loaded status differs, waits half a second,
        /// then wakes the accelerometer so that motion is reported. When the status already reads
        /// ARMED, nothing is saved but the accelerometer is still woken. Returns true whenever
        /// these steps finish without an exception, whatever save returned; errors are logged and
        /// give false. It takes no lock and leaves moATConfiguration unchanged.
        /// </summary>
        private bool ArmAlarm()
        {
            bool retVal = false;
            try
            {
                if (moATConfiguration.AntiTheftConfiguration.SystemOptionSettings.BootAlarmStatus.value != "ARMED")
                {
                    melATLog.WriteEntry("ARMED ANTI-THEFT ALARM", EventLogEntryType.Information);
                    ATConfiguration aux_cfg = (ATConfiguration)moATConfiguration.copy();
                    aux_cfg.AntiTheftConfiguration.SystemOptionSettings.BootAlarmStatus.value = "ARMED";
                    retVal = aux_cfg.save();
                }
                Thread.Sleep(500);

                //Antitheft Vx, register with accel only in arm mode, this wake the accel
                moAccelerometer.ArmWake();
                retVal = true;
            }
            catch (Exception ex)
            {
                melATLog.WriteEntry(ex.ToString(), EventLogEntryType.Error);
                retVal = false;
            }
            return retVal;

        }

        /// <summary>
        /// Holds the lock for the whole disarm. The accelerometer stops first so no new reading
        /// arrives while the alarm is switched off and DISARMED is saved. The saved copy becomes
        /// the loaded configuration at once, so a SoundAlarm that waited for the lock sees DISARMED.
        /// </summary>
        private bool DisarmAlarm()
        {
            bool retVal = false;
            lock (this)
            {
                mbDisarming = true;

                try
                {
                    moAccelerometer.DisarmWake();

                    moAlarm.Off();
                    if (moATConfiguration.AntiTheftConfiguration.SystemOptionSettings.BootAlarmStatus.value != "DISARMED")
                    {
                        melATLog.WriteEntry("DISARMED ANTI-THEFT", EventLogEntryType.Information);
                        ATConfiguration aux_cfg = (ATConfiguration)moATConfiguration.copy();
                        aux_cfg.AntiTheftConfiguration.SystemOptionSettings.BootAlarmStatus.value = "DISARMED";
                        retVal = aux_cfg.save();
                        moATConfiguration = aux_cfg;
                    }
                    // Success here means that no exception occurred. When the status already read
                    // DISARMED, nothing is saved but the accelerometer and the alarm are still
                    // turned off.
                    retVal = true;
                }
                catch (Exception ex)
                {
                    melATLog.WriteEntry(ex.ToString(), EventLogEntryType.Error);
                    retVal = false;
                }

                // Cleared after the try/catch, so a failed DisarmWake, Off or save does not leave
                // SoundAlarm blocked.
                mbDisarming = false;
            }

            return retVal;

        }

        /// <summary>
        /// Takes the lock that DisarmAlarm holds, so a disarm runs wholly before or after it.
        /// ARMED turns the alarm on and saves TRIGGERED. TRIGGERED (restored after a reboot) turns
        /// it on without saving. Any other status forces it off.
        /// </summary>
        private bool SoundAlarm()
        {
            bool retVal = false;
          lock (this)
          {
            // Another thread cannot get here while DisarmAlarm holds the lock, so this check
            // matters for calls made on the disarming thread itself.
            if (InDisarming == true)
            {
                melATLog.WriteEntry("SoundAlarm() ignore while in Disarming");
                return false;
            }

            try
            {
                // Does nothing when the alarm is already on, so repeated motion readings return
                // false and cause no further save or motion log entry.
                if (moAlarm.status != Alarm.Status.On)
                {
                    //Alarm is not on, get the ATC, and turn it on. == First Time thru
                    if (moATConfiguration.AntiTheftConfiguration.SystemOptionSettings.BootAlarmStatus.value == "ARMED")
                    {
                        //Turn Alarm on.
                        moAlarm.On(); 
                  
                        //Save Status.
                        ATConfiguration aux_cfg = (ATConfiguration)moATConfiguration.copy();
                        aux_cfg.AntiTheftConfiguration.SystemOptionSettings.BootAlarmStatus.value = "TRIGGERED";
                        // moATConfiguration keeps ARMED; only the saved copy holds TRIGGERED,
                        // which the log line below shows as ARMED -> TRIGGERED.
                        retVal = aux_cfg.save();
                        melATLog.WriteEntry("SoundAlarm - Changed BootAlarmStatus: " + moATConfiguration.AntiTheftConfiguration.SystemOptionSettings.BootAlarmStatus.value
                                          + " -> " + aux_cfg.AntiTheftConfiguration.SystemOptionSettings.BootAlarmStatus.value, EventLogEntryType.Warning);
                    }
                    else if (moATConfiguration.AntiTheftConfiguration.SystemOptionSettings.BootAlarmStatus.value == "TRIGGERED")
                    {
                        moAlarm.On();
                        retVal = true;
                        melATLog.WriteEntry("SoundAlarm - BootAlarmStatus: " + moATConfiguration.AntiTheftConfiguration.SystemOptionSettings.BootAlarmStatus.value, EventLogEntryType.Warning);
                    }
                    else
                    {
                        melATLog.WriteEntry("SoundAlarm - While BootAlarmStatus: " + moATConfiguration.AntiTheftConfiguration.SystemOptionSettings.BootAlarmStatus.value, EventLogEntryType.Warning);
                        // Reached for DISARMED, USERARMED or any other status, so motion in those
                        // states keeps the alarm off.
                        moAlarm.Off();
                    }
                }
            }
            catch (Exception ex)
            {
                melATLog.WriteEntry("SoundAlarm Exception - " + ex.ToString(), EventLogEntryType.Error);
                retVal = false;
            }
          }

            return retVal;
        }


        // Accelerometer Events
        private void AccelerometerMotionDetected(object sender, MotionDetectedArgs e)
        {

            // SoundAlarm runs on the thread that reported the motion. The warning is logged only
            // when it returns true: on the first trigger from ARMED with a successful save, or
            // when TRIGGERED turns the alarm on.
            if (SoundAlarm())
            {
                melATLog.WriteEntry("MOTION DETECTED - ANTI-THEFT ALARM TRIGGERED!!!\r"
                                       + "[magnitude=" + e.disturbanceLevel + "]\r"
                                       + "The Anti-Theft Service has detected significant motion disturbance that triggered the alarm."
                      , EventLogEntryType.Warning);
            }
        }

        /// <summary>
        /// Called at the end of Init. It acts on the saved status only while the system is enabled
        /// and not being disposed, and it logs errors instead of rethrowing them, so a failing
        /// check does not undo Init.
        /// </summary>
        private void BootEnabledArmingCheck()
        {
            try
            {
                //BootAlarmStatus - the prev boot status - "DISARMED", "ARMED", "USERARMED", "TRIGGERED"
                if (mbSystemEnabled && !mbDisposing)
                {
                    BootFireAlarmOrArmOnChange();
                }
            }
            catch (Exception ex)
            {
                melATLog.WriteEntry(ex.ToString(), EventLogEntryType.Error);
            }

        }


        /// <summary>
        /// TRIGGERED sounds the alarm again right after boot and makes the result true even when
        /// SoundAlarm did nothing. ARMED arms again when the configuration enables the system, and
        /// DISARMED runs a full disarm. USERARMED and any other value change nothing here and
        /// return false.
        /// </summary>
        private bool BootFireAlarmOrArmOnChange()
        {
            bool retVal = false;

            string tATStatus = moATConfiguration.AntiTheftConfiguration.SystemOptionSettings.BootAlarmStatus.valueObject.ToString();
            melATLog.WriteEntry("BootFireAlarmOrArmOnChange - BootAlarmStatus:" + tATStatus + " - Alarm State: " + this.moAlarm.status.ToString(), EventLogEntryType.Warning);
            if (tATStatus == "TRIGGERED")
            {
                retVal = true;
                if (SoundAlarm()) //this was turn on during boot sequence sound it now if arming.
                {
                    melATLog.WriteEntry("BootFireAlarmOrArmOnChange - BootAlarmStatus: ALARM TRIGGERED!!!\r"
                           + "The Alarm was triggered before boot, alarm will continue until a login or unlock event.", EventLogEntryType.Warning);
                }
            }
            else if (tATStatus == "ARMED")
            {
                if ((bool)moATConfiguration.AntiTheftConfiguration.SystemOptionSettings.SystemEnabled.valueObject)
                {
                    ArmAlarm();
                }
            }
            else if (tATStatus == "DISARMED")
            {
                DisarmAlarm();
            }

            return retVal;
        }

        /// <summary>
        /// Asks the service control manager to stop the service named in the settings. Dispose runs
        /// only when the service can stop, and it nulls the power watcher field, so the Stop below
        /// runs only when the service could not be stopped.
        /// </summary>
        public void StopService()
        {
             using (ServiceController ctl = new ServiceController(Properties.Settings.Default.ATServiceName))
             {
                 if (ctl.CanStop == true)
                 {
                     ctl.Stop();
                     Dispose();
                 }
             }
             if (moPowerEventWatcher != null)
                     moPowerEventWatcher.Stop();
        }



        #endregion

        #region SENS Events
        /// <summary>
        /// Arms only when the screen-saver-start setting is true. Errors, including a setting value
        /// that is not a bool, are logged and not rethrown.
        /// </summary>
        void SensLogon_ScreenSaverStart(string userName)
        {
            try
            {
                if ((bool)moATConfiguration.AntiTheftConfiguration.SystemOptionSettings.OnScreenSaverStartSetting.valueObject == true)
                {
                    melATLog.WriteEntry("SENSLOGON EVENT: Screen Saver Started [" + userName + "]; Anti-Theft ARMED.", EventLogEntryType.Warning);
                    ArmAlarm();

                }
            }
            catch (Exception ex)
            {
                melATLog.WriteEntry(ex.ToString(), EventLogEntryType.Error);
            }

        }

        /// <summary>
        /// Same pattern as the screen saver handler, driven by the screen lock setting.
        /// </summary>
        void SensLogon_DisplayLock(string userName)
        {
            try
            {
                if ((bool)moATConfiguration.AntiTheftConfiguration.SystemOptionSettings.OnScreenLockSetting.valueObject == true)
                {
                    melATLog.WriteEntry("SENSLOGON EVENT: Display Lock [" + userName + "]; Anti-Theft ARMED.", EventLogEntryType.Warning);
                    ArmAlarm();

                }
            }
            catch (Exception ex)
            {
                melATLog.WriteEntry(ex.ToString(), EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Same pattern, driven by the logout setting.
        /// </summary>
        void SensLogon_WindowsLogout(string userName)
        {
            try
            {
                if ((bool)moATConfiguration.AntiTheftConfiguration.SystemOptionSettings.OnLogoutSetting.valueObject == true)
                {
                    melATLog.WriteEntry("SENSLOGON EVENT: Windows Logout [" + userName + "]; Anti-Theft ARMED", EventLogEntryType.Warning);
                    ArmAlarm();

                }
            }
            catch (Exception ex)
            {
                melATLog.WriteEntry(ex.ToString(), EventLogEntryType.Error);
            }
        }


        /// <summary>
        /// Disarm events check no setting, so every screen saver stop, unlock or login disarms.
        /// DisarmAlarm catches and logs its own errors.
        /// </summary>
        void SensLogon_ScreenSaverStop(string userName)
        {

                melATLog.WriteEntry("SENSLOGON EVENT: Screen Saver Stopped [" + userName + "]; Anti-Theft DISARMED.", EventLogEntryType.Information);
                DisarmAlarm();
        }

        void SensLogon_DisplayUnlock(string userName)
        {

                melATLog.WriteEntry("SENSLOGON EVENT: Display Unlocked [" + userName + "]; Anti-Theft DISARMED.", EventLogEntryType.Information);
                DisarmAlarm();
        }

        void SensLogon_WindowsLogin(string userName)
        {
                melATLog.WriteEntry("SENSLOGON EVENT: Windows login [" + userName + "]; Anti-Theft DISARMED: ", EventLogEntryType.Information);
                DisarmAlarm();
        }
        #endregion

        #region Cleanup

        /// <summary>
        /// Sets mbDisposing before releasing anything, so a configuration reload on the watcher
        /// thread stops arming. Turning off EnableRaisingEvents before disposing the watcher stops
        /// further change callbacks. Each field is nulled after release, so a second call only sets
        /// the flag again.
        /// </summary>
        public void Dispose()
        {
            mbDisposing = true;

            if (moAlarm != null)
            {
                moAlarm.Dispose();
                moAlarm = null;
            }
            if (moATConfigWatcher != null)
            {
                moATConfigWatcher.EnableRaisingEvents = false;
                moATConfigWatcher.Dispose();
                moATConfigWatcher = null;
            }
            if (moAccelerometer != null)
            {
                moAccelerometer.MotionDetected -= new MotionDetectedHandler(this.AccelerometerMotionDetected);
                moAccelerometer.Dispose();
                moAccelerometer = null;
            }

            if (moPowerEventWatcher != null)
            {
                moPowerEventWatcher.Dispose();
                moPowerEventWatcher = null;
            }

        }

        /// <summary>
        /// Read without the lock; SoundAlarm reads it while holding the lock.
        /// </summary>
        public bool InDisarming
        {
            get
            {
                return mbDisarming;
            }
        }
  
        /// <summary>
        /// Reflects only the last suspend or resume event seen by the power watcher.
        /// </summary>
        public bool InSuspending
        {
            get
            {
                return mbInSuspend;
            }
        }

        #endregion



        #region OS Power Events
        

        /// <summary>
        /// Runs on the WMI watcher's thread. EventType 4, 10 and 18 are handled as the labels below
        /// name them and are logged with the current status. Every other type returns at once
        /// without a log entry.
        /// </summary>
        private void PowerWatcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            string sEvent = "Unknown";
            try
            {
                int event_type = Convert.ToInt32(e.NewEvent.Properties["EventType"].Value);

                switch (event_type)
                {
                    case 4:
                        mbInSuspend = true;
                        sEvent = "Entering Suspend";
                        // Don't Stop the resume event seems to be intermittent and expects the Accelerometer to be Awake
                        break;
                    case 10:      // Power Status Change
                        sEvent = "Power Status Change";
                        break;
                    case 18:
                        mbInSuspend = false;
                        sEvent = "Resume Automatic";
                        // Don't Start the resume event seems to be intermittent and expects the Accelerometer to be Awake
                        break;
                    default:
                        return;
                }

                melATLog.WriteEntry("Power Mode Changed = " + sEvent + ", Event #: " + event_type.ToString() + ", BootAlarmStatus: " + moATConfiguration.AntiTheftConfiguration.SystemOptionSettings.BootAlarmStatus.value,EventLogEntryType.Warning );

            }
            catch (Exception err)
            {
                melATLog.WriteEntry("PowerWatcher_EventArrived EXCEPTION: " + err.Message, EventLogEntryType.Error);
            }

        }

        /// <summary>
        /// Has the signature of a System.Timers Elapsed handler. When the loaded status reads
        /// DISARMED but the alarm is not off, it disarms again; DisarmAlarm then skips the save
        /// because the status already reads DISARMED, but it still clears the accelerometer wake
        /// and turns the alarm off.
        /// </summary>
        public void OnResumeCheckAlarm(object sender, System.Timers.ElapsedEventArgs e)
        {
            string tATStatus = moATConfiguration.AntiTheftConfiguration.SystemOptionSettings.BootAlarmStatus.valueObject.ToString();
            if (tATStatus == "DISARMED" & !(moAlarm.status == Alarm.Status.Off))
            {   
                melATLog.WriteEntry("OnResumeCheckAlarm handled an inconsitent alarm state", EventLogEntryType.Warning);
                DisarmAlarm();
            }
        }

        #endregion
    }
}
