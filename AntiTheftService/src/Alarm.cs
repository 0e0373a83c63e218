/*
 * Wraps the static AudioAdapter behind an object with a three-state status. Init must succeed
 * before On or Off, which otherwise throw. An exception in On or Off is logged, shuts the adapter
 * down, resets the status to NotInitialized and is rethrown, so Init is needed again. Dispose
 * silences a sounding alarm and then shuts the adapter down.
 */
using System;
using System.Diagnostics;

namespace AntiTheftService
{
    class Alarm : IDisposable
    {
        /// <summary>
        /// NotInitialized is 0, the default value of the field; On and Off become 1 and 2.
        /// </summary>
        public enum Status : int
        {
            NotInitialized = 0,
            On,
            Off
        }

        // member variables
        // VAudio Adapter
        bool bInitVAudio;

        // Alarm status
        Status meAlarmStatus;

        // Anti-Theft Service Event Log
        EventLog melATLog;

        // construction
        public Alarm(EventLog log)
        {
            // Must have valid event log handle
            if (log == null)
                throw new Exception("Missing Event Log parameter; Cannot be null.");

            bInitVAudio = false;
            meAlarmStatus = Status.NotInitialized;

            // Seed event logger
            melATLog = log;
        }

        /// <summary>
        /// Returns true at once only when the adapter is already open and the alarm is Off. If the
        /// alarm is On, the adapter Init is called again.
        /// </summary>
        public bool Init(string strWaveFileName)
        {
            // Default return status
            bool ret_status = false;

            melATLog.WriteEntry("Anti-Theft Service - Init Alarm Object");

            // Init already!
            if (bInitVAudio && meAlarmStatus == Status.Off)
                return true;

            try
            {
                // The status becomes Off before the adapter opens. The inner catch returns false
                // after logging, so the outer catch, with its shutdown and rethrow, handles only
                // exceptions raised outside that inner block.
                meAlarmStatus = Status.Off;
                // Open VAudio Adapter
                try
                {
                    AlwaysAwareAT.AudioAdapterIntf.AudioAdapter.Init(strWaveFileName);
                    bInitVAudio = true;
                }
                catch (Exception ex)
                {
                    melATLog.WriteEntry("Anti-Theft Service - Alarm Init VistaAudoAdapter Exception: " + ex.ToString() + " Wave File: " + strWaveFileName, EventLogEntryType.Error);
                    // we did not init properly, hmmm...
                    return false;
                }

                ret_status = true;
            }
            catch (Exception ex)
            {
                // Log the error
                melATLog.WriteEntry("Anti-Theft Service - Alarm Init VistaAudoAdapter Exception: " + ex.ToString(), EventLogEntryType.Error);

                AlwaysAwareAT.AudioAdapterIntf.AudioAdapter.Shutdown();
                bInitVAudio = false;
                meAlarmStatus = Status.NotInitialized;
                ret_status = false;

                throw;
            }

            return ret_status;
        }

        /// <summary>
        /// The status is set to On before the adapter call, and the catch resets it if that call
        /// throws.
        /// </summary>
        public void On()
        {
            if (meAlarmStatus == Status.NotInitialized)
                throw new Exception("Alarm has not been initialized (Alarm::Init)");

            try
            {
                meAlarmStatus = Status.On;

                // Turn the alarm on
                AlwaysAwareAT.AudioAdapterIntf.AudioAdapter.TurnAlarmOn();
            }
            catch (Exception ex)
            {
                // Log the error
                melATLog.WriteEntry("Anti-Theft Service - Alarm ON Exception: " + ex.ToString(), EventLogEntryType.Error);

                // After this reset, both On and Off throw until Init succeeds again.
                AlwaysAwareAT.AudioAdapterIntf.AudioAdapter.Shutdown();
                bInitVAudio = false;
                meAlarmStatus = Status.NotInitialized;
                throw;
            }
        }

        /// <summary>
        /// Mirrors On. The same failure path leaves the alarm NotInitialized and rethrows to the
        /// caller.
        /// </summary>
        public void Off()
        {
            if (meAlarmStatus == Status.NotInitialized)
                throw new Exception("Alarm has not been initialized (Alarm::Init)");

            try
            {
                meAlarmStatus = Status.Off;

                // Turn the alarm off
                AlwaysAwareAT.AudioAdapterIntf.AudioAdapter.TurnAlarmOff();
            }
            catch (Exception ex)
            {
                // Log the error
                melATLog.WriteEntry("Anti-Theft Service - Alarm OFF Exception: " + ex.ToString(), EventLogEntryType.Error);

                AlwaysAwareAT.AudioAdapterIntf.AudioAdapter.Shutdown();
                bInitVAudio = false;
                meAlarmStatus = Status.NotInitialized;
                throw;
            }
        }

        public Status status
        {
            get { return meAlarmStatus; }
        }

        // IDisposable implementation
        public void Dispose()
        {
            // Off is called only for a sounding alarm. If Off throws, the exception leaves Dispose
            // and the shutdown below is skipped, although Off's own catch has already shut the
            // adapter down.
            if (meAlarmStatus == Status.On)
                Off();

            AlwaysAwareAT.AudioAdapterIntf.AudioAdapter.Shutdown();
            // With the log cleared, a later Init would fail at its first WriteEntry, so the object
            // is not reusable after Dispose.
            melATLog = null;

            bInitVAudio = false;
            meAlarmStatus = Status.NotInitialized;
        }
    }
}
