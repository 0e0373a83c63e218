/*
 * xUnit tests that run the Anti-Theft service as a service host would, by calling its protected
 * lifecycle methods through a small subclass, and then watch the stored alarm status, the log and
 * private manager state read by reflection. SENS logon events and WMI power events arrive as text
 * lines sent into named pipes. Configuration changes are made by rewriting the XML file with a
 * regular expression. Every test starts from the shipped configuration with the status DISARMED,
 * an empty log and a still device reading. Start clears the manager singleton first, so each start
 * acts like a new process. Further tests build the accelerometer adapter, the alarm and the
 * configuration objects directly, without a running service.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using AntiTheft.Utilities;
using AntiTheftService;
using Xunit;
using static Tests.TestEnvironment;

namespace Tests
{
    public class AntiTheftServiceTests : IDisposable
    {
        /// <summary>
        /// The configuration text as shipped, read once before any test rewrites the file.
        /// WriteConfig builds from it, so a test does not inherit values that an earlier test
        /// saved.
        /// </summary>
        private static readonly string Shipped;
        /// <summary>
        /// Event log with the source "Tests", handed to the adapters and alarms that the tests
        /// build themselves.
        /// </summary>
        private static readonly EventLog Log;
        /// <summary>
        /// The service currently running, or null. Start and Dispose finish it, so at most one is
        /// running at a time.
        /// </summary>
        private Service service;

        /// <summary>The service as mono-service drives it: OnStart, OnStop, OnPause, ...</summary>
        private class Service : ATService
        {
            public void Start() { OnStart(new string[0]); }
            public void Finish() { OnStop(); }
            public void Pause() { OnPause(); }
            public void Continue() { OnContinue(); }
            /// <summary>
            /// The tests send 1, which the service logs as invalid, and 20046, which turns a
            /// sounding alarm off.
            /// </summary>
            public void Command(int command) { OnCustomCommand(command); }
        }

        /// <summary>
        /// Ensure runs before anything reads the configuration file, and Shipped is captured before
        /// any instance constructor calls WriteConfig.
        /// </summary>
        static AntiTheftServiceTests()
        {
            Ensure();
            Log = new EventLog("Application", ".", "Tests");
            Shipped = File.ReadAllText(Utils.ATConfigurationFile);
        }

        /// <summary>
        /// Each test's starting point: an empty log, a reading of 1 on z (inside the motion band),
        /// and a stored status of DISARMED.
        /// </summary>
        public AntiTheftServiceTests()
        {
            ClearLog();
            Device(0, 0, 1);
            WriteConfig("BootAlarmStatus", "DISARMED");
        }

        /// <summary>
        /// Tests that finish the service themselves set the field to null, so it is not finished
        /// twice.
        /// </summary>
        public void Dispose()
        {
            if (service != null)
                service.Finish();
        }

        /// <summary>The shipped configuration with one setting's value replaced.</summary>
        private static void WriteConfig(string setting, string value)
        {
            // Starts from Shipped, so any change made earlier with SetConfig is dropped.
            Rewrite(Shipped, setting, value);
        }

        /// <summary>Rewrites the configuration file in place with one setting's value replaced.</summary>
        private static void SetConfig(string setting, string value)
        {
            // Keeps every earlier change and replaces only this one value. The stream shares read
            // and write access, so the read also works on a file that another handle has open with
            // sharing.
            using (StreamReader reader = new StreamReader(new FileStream(Utils.ATConfigurationFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                Rewrite(reader.ReadToEnd(), setting, value);
        }

        private static void Rewrite(string text, string setting, string value)
        {
            // Group 1 runs from "<setting " up to value=" inside the same tag, and the old value
            // up to the next quote is replaced. For example, value="DISARMED" becomes
            // value="ARMED". The ${1} form keeps a value that starts with a digit from being read
            // as a higher group number.
            WriteShared(Utils.ATConfigurationFile, Regex.Replace(text, "(<" + setting + " [^>]*value=\")[^\"]*", "${1}" + value));
        }

        private static string Status()
        {
            // Reads the status through Utils, which is not the manager's own copy (see
            // LoadedSettings).
            return Utils.GetATConfigurationObject().AntiTheftConfiguration.SystemOptionSettings.BootAlarmStatus.value;
        }

        private static bool StatusBecomes(string status)
        {
            // Returns WaitFor's result rather than throwing, so callers assert on it.
            return WaitFor(() => Status() == status);
        }

        private static T ManagerField<T>(string name)
        {
            // Reads a private instance field of the current singleton by name. A wrong name makes
            // GetField return null, and the call then fails with NullReferenceException.
            return (T)typeof(ATServiceManager).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ATServiceManager.GetATServiceManager());
        }

        private static Alarm.Status AlarmStatus()
        {
            return ManagerField<Alarm>("moAlarm").status;
        }

        /// <summary>The settings as the manager last loaded them.</summary>
        private static SystemOptionSettings LoadedSettings()
        {
            return ManagerField<ATConfiguration>("moATConfiguration").AntiTheftConfiguration.SystemOptionSettings;
        }

        /// <summary>A new service process: a fresh manager singleton, then OnStart.</summary>
        private void Start()
        {
            // The old service is finished while its manager is still the singleton. The static
            // field is only cleared afterwards, so GetATServiceManager builds a new manager.
            if (service != null)
                service.Finish();
            typeof(ATServiceManager).GetField("_ATServiceManager", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            service = new Service();
            service.Start();
        }

        private static void Sens(string line)
        {
            // A line is an event name and a user name, for example "DisplayLock alice".
            Send("SENS_PIPE", line);
        }

        /// <summary>
        /// The lock arms the alarm. A z reading of 1.5 then lies above the upper threshold of 1.05,
        /// as logged at start, and triggers it.
        /// </summary>
        private void StartArmAndShake()
        {
            Start();
            Sens("DisplayLock alice");
            Assert.True(StatusBecomes("ARMED"));
            Device(0, 0, 1.5f);
            Assert.True(StatusBecomes("TRIGGERED"));
        }

        [Fact]
        public void StartInitialisesTheManagerAndStopIsLogged()
        {
            Start();
            string log = Logged();
            Assert.Contains("The Anti-Theft Service CREATED", log);
            Assert.Contains("Alarm Wave File: Alarm.wav", log);
            Assert.Contains("AT motions Threshold [0.82]..[1.05]", log);
            Assert.Contains("Anti-Theft Service Manager initialized.", log);
            Assert.Contains("The Anti-Theft Service STARTED.", log);
            // Upper-cased, so "Error" in any case also fails the test.
            Assert.DoesNotContain("ERROR", log.ToUpperInvariant());

            service.Finish();
            // Cleared so that Dispose does not finish the service a second time.
            service = null;
            Assert.Contains("The Anti-Theft Service STOPPED.", Logged());
        }

        [Fact]
        public void EachLogonEventArmsAndItsCounterpartDisarms()
        {
            Start();
            // Each pair is an arming event followed by the event that disarms it, all sent for the
            // same user.
            foreach (var pair in new[] { ("DisplayLock", "DisplayUnlock"), ("ScreenSaverStart", "ScreenSaverStop"), ("WindowsLogout", "WindowsLogin") })
            {
                Sens(pair.Item1 + " alice");
                Assert.True(StatusBecomes("ARMED"), pair.Item1);
                Sens(pair.Item2 + " alice");
                Assert.True(StatusBecomes("DISARMED"), pair.Item2);
            }
            Assert.Contains("ArmWake: WakeInsensitivity %=10", Logged());
        }

        [Fact]
        public void MotionWhileArmedSoundsTheAlarmAndUnlockSilencesIt()
        {
            // Leaves the service triggered, with the reading still at 1.5.
            StartArmAndShake();
            Assert.Equal(Alarm.Status.On, AlarmStatus());
            Assert.Contains("MOTION DETECTED", Logged());

            Sens("DisplayUnlock alice");
            Assert.True(StatusBecomes("DISARMED"));
            Assert.Equal(Alarm.Status.Off, AlarmStatus());
        }

        /// <summary>A motion and an unlock at the same moment: whichever comes first, the alarm ends
        /// off and DISARMED stays saved.</summary>
        [Fact]
        public void AMotionMeetingAnUnlockLeavesTheAlarmDisarmed()
        {
            Start();
            ATServiceManager manager = ATServiceManager.GetATServiceManager();
            // The handlers are called directly, not through the pipe or the device, so a Barrier
            // can release both of them at the same moment.
            MethodInfo motion = typeof(ATServiceManager).GetMethod("AccelerometerMotionDetected", BindingFlags.NonPublic | BindingFlags.Instance);
            MethodInfo unlock = typeof(ATServiceManager).GetMethod("SensLogon_DisplayUnlock", BindingFlags.NonPublic | BindingFlags.Instance);
            // MotionDetectedArgs has a non-public constructor, so it is built through reflection
            // with a reading of 1.5.
            object shaken = Activator.CreateInstance(typeof(MotionDetectedArgs), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { 1.5f }, null);
            for (int i = 0; i < 50; i++)
            {
                // Each of the 50 rounds re-arms the alarm through the file and waits until the
                // manager has loaded ARMED, so the motion handler sees an armed system.
                SetConfig("BootAlarmStatus", "ARMED");
                Assert.True(WaitFor(() => LoadedSettings().BootAlarmStatus.value == "ARMED"));
                Barrier together = new Barrier(2);
                // Neither thread passes SignalAndWait until both have reached it, so the motion
                // and the unlock start together.
                Thread shake = new Thread(() => { together.SignalAndWait(); motion.Invoke(manager, new object[] { null, shaken }); });
                shake.Start();
                together.SignalAndWait();
                unlock.Invoke(manager, new object[] { "alice" });
                // Joined before the asserts, so the motion handler has finished whichever order
                // the two ran in.
                shake.Join();
                Assert.Equal("DISARMED", Status());
                Assert.Equal(Alarm.Status.Off, AlarmStatus());
            }
        }

        [Fact]
        public void ConfigurationChangesAreFollowed()
        {
            Start();
            // With locking switched off, a lock must not arm the alarm. A missing change cannot be
            // waited for, hence the fixed half-second sleep.
            SetConfig("OnScreenLockSetting", "false");
            Assert.True(WaitFor(() => !(bool)LoadedSettings().OnScreenLockSetting.valueObject));
            Sens("DisplayLock alice");
            Thread.Sleep(500);
            Assert.Equal("DISARMED", Status());

            // The lock setting is restored first, so the second DISARMED result comes from the
            // disabled system alone.
            SetConfig("OnScreenLockSetting", "true");
            SetConfig("SystemEnabled", "false");
            Assert.True(WaitFor(() => Logged().Contains("System Disabled - Detach AT SENS Events")));
            Sens("DisplayLock alice");
            Thread.Sleep(500);
            Assert.Equal("DISARMED", Status());

            SetConfig("SystemEnabled", "true");
            Assert.True(WaitFor(() => Logged().Contains("System Enabled - Re-attach AT SENS Events")));
            // The test expects USERARMED written to the file to end as ARMED.
            SetConfig("BootAlarmStatus", "USERARMED");
            Assert.True(StatusBecomes("ARMED"));
            Sens("DisplayUnlock alice");
            Assert.True(StatusBecomes("DISARMED"));
        }

        [Fact]
        public void BootCheckRestoresTheStoredStatus()
        {
            // Each Start finishes the previous service and reads the status stored at that moment.
            // ClearLog before each start leaves only that start's lines for the Contains checks.
            WriteConfig("BootAlarmStatus", "TRIGGERED");
            Start();
            Assert.Equal(Alarm.Status.On, AlarmStatus());
            Assert.Contains("The Alarm was triggered before boot", Logged());

            WriteConfig("BootAlarmStatus", "ARMED");
            ClearLog();
            Start();
            Assert.Equal(Alarm.Status.Off, AlarmStatus());
            Assert.Contains("ArmWake: WakeInsensitivity %=10", Logged());
            // 0.5 lies below the lower threshold of 0.82, so a reading that is too low also
            // triggers the alarm.
            Device(0, 0, 0.5f);
            Assert.True(StatusBecomes("TRIGGERED"));

            WriteConfig("BootAlarmStatus", "DISARMED");
            ClearLog();
            Start();
            Assert.Contains("DisarmWake: WakeInsensitivity %=0", Logged());
        }

        [Fact]
        public void PowerEventsAreLogged()
        {
            Start();
            // One thread reads the pipe line by line, in order. Once 18, the last line sent, is
            // logged, 4, 7 and 10 have been handled as well, and type 7 is expected to be logged
            // not at all.
            foreach (string type in new[] { "4", "7", "10", "18" })
                Send("WMI_PIPE", "Win32_PowerManagementEvent " + type);
            Assert.True(WaitFor(() => Logged().Contains("Resume Automatic, Event #: 18")));
            string log = Logged();
            Assert.Contains("Entering Suspend, Event #: 4", log);
            Assert.Contains("Power Status Change, Event #: 10", log);
            Assert.DoesNotContain("Event #: 7", log);
        }

        [Fact]
        public void PauseDetachesTheLogonEventsAndContinueAttachesThem()
        {
            Start();
            service.Pause();
            Sens("DisplayLock alice");
            // Nothing is expected to happen, so the test sleeps instead of waiting for a change.
            Thread.Sleep(500);
            Assert.Equal("DISARMED", Status());
            Assert.Contains("PAUSED", Logged());

            service.Continue();
            Sens("DisplayLock alice");
            Assert.True(StatusBecomes("ARMED"));
            Assert.Contains("CONTINUED", Logged());
        }

        [Fact]
        public void CustomCommandDisarmsAnAlarmThatSoundsWhileDisarmed()
        {
            StartArmAndShake();
            // The status is set to DISARMED through the file, not by an unlock, so the alarm keeps
            // sounding while the stored status is DISARMED.
            Device(0, 0, 1);
            SetConfig("BootAlarmStatus", "DISARMED");
            Assert.True(WaitFor(() => LoadedSettings().BootAlarmStatus.value == "DISARMED"));
            Assert.Equal(Alarm.Status.On, AlarmStatus());

            service.Command(1);
            Assert.Contains("Custom command invalid!", Logged());
            Assert.Equal(Alarm.Status.On, AlarmStatus());
            service.Command(20046);
            Assert.Equal(Alarm.Status.Off, AlarmStatus());
        }

        private static AccelerometerAdapter Adapter(int span, out Func<int> motions)
        {
            ATConfiguration config = Utils.GetATConfigurationObject();
            // The span is stored as text and set before the adapter is built from this
            // configuration.
            config.AntiTheftConfiguration.SystemOptionSettings.MotionsSpanTime.value = span.ToString();
            AccelerometerAdapter adapter = new AccelerometerAdapter(config, Log);
            int count = 0;
            // Counts MotionDetected events; motions reads the current count each time it is
            // called.
            adapter.MotionDetected += (sender, e) => count++;
            motions = () => count;
            return adapter;
        }

        /// <summary>One tick of the poll timer. The stand-in's reading is no COM object, so the
        /// Marshal.ReleaseComObject that ends each tick throws; the timer swallows that.</summary>
        private static void Poll(AccelerometerAdapter adapter, float z, bool calibrated = true)
        {
            // One tick: set the reading, then call the private timer handler once with a null
            // sender and null arguments. Reflection wraps exceptions in TargetInvocationException.
            // Only a wrapped ArgumentException is swallowed, so any other failure still fails the
            // test.
            Device(0, 0, z, calibrated);
            try
            {
                typeof(AccelerometerAdapter).GetMethod("mtPoll_Elapsed", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(adapter, new object[] { null, null });
            }
            catch (TargetInvocationException ex) when (ex.InnerException is ArgumentException)
            {
            }
        }

        [Fact]
        public void TwoReadingsOutsideTheBandMakeAMotion()
        {
            Func<int> motions;
            // A very long span keeps a first motion from expiring. Trace: 0.9 and 1.0 are inside
            // the band, the first 1.2 is a first motion, and the second 1.2 makes motion 1. Then
            // 0.7, 0.9 and 0.7 make motion 2, because a reading inside the band within the span
            // does not clear the first motion. Uncalibrated readings of 1.5 count for nothing.
            AccelerometerAdapter adapter = Adapter(1000000000, out motions);
            Poll(adapter, 0.9f);
            Poll(adapter, 1.0f);
            Assert.Equal(0, motions());
            Poll(adapter, 1.2f);
            Assert.Equal(0, motions());
            Poll(adapter, 1.2f);
            Assert.Equal(1, motions());
            Poll(adapter, 0.7f);
            Poll(adapter, 0.9f);
            Poll(adapter, 0.7f);
            Assert.Equal(2, motions());
            Poll(adapter, 1.5f, false);
            Poll(adapter, 1.5f, false);
            Assert.Equal(2, motions());
            Assert.Contains("Accelerometer is not calibrated", Logged());
        }

        [Fact]
        public void AReadingInTheBandAfterTheSpanClearsTheFirstMotion()
        {
            Func<int> motions;
            // With a span of 1 and a sleep of 5, the 1.0 reading comes after the span and clears
            // the first 1.2. The next 1.2 is then only a new first motion, so the count stays 0.
            AccelerometerAdapter adapter = Adapter(1, out motions);
            Poll(adapter, 1.2f);
            Thread.Sleep(5);
            Poll(adapter, 1.0f);
            Poll(adapter, 1.2f);
            Assert.Equal(0, motions());
            Assert.Contains("Reset 1st motion", Logged());
        }

        [Fact]
        public void WithoutADeviceArmingDoesNothing()
        {
            // With no device file there is no device, and arming and disarming only log that.
            File.Delete(DeviceFile);
            Func<int> motions;
            AccelerometerAdapter adapter = Adapter(1, out motions);
            adapter.ArmWake();
            adapter.DisarmWake();
            Assert.Contains("The Accelerometer device not found [VID=8086, PID=101b]", Logged());
        }

        [Fact]
        public void AlarmMovesBetweenItsStates()
        {
            Alarm alarm = new Alarm(Log);
            Assert.Equal(Alarm.Status.NotInitialized, alarm.status);
            // Assert.Throws matches the exact type, so On before Init must throw Exception itself,
            // not a subclass.
            Assert.Throws<Exception>(() => alarm.On());
            Assert.True(alarm.Init("Alarm.wav"));
            Assert.Equal(Alarm.Status.Off, alarm.status);
            alarm.On();
            Assert.Equal(Alarm.Status.On, alarm.status);
            alarm.Off();
            Assert.Equal(Alarm.Status.Off, alarm.status);
            alarm.On();
            // Disposing an alarm that is still sounding returns it to NotInitialized.
            alarm.Dispose();
            Assert.Equal(Alarm.Status.NotInitialized, alarm.status);

            Alarm tone = new Alarm(Log);
            // Init reports false for a missing file, yet On still reaches the On state.
            Assert.False(tone.Init("Missing.wav"));
            tone.On();
            Assert.Equal(Alarm.Status.On, tone.status);
            tone.Dispose();
        }

        [Fact]
        public void SettingsUnboxAsTheirStoredType()
        {
            ATConfiguration config = Utils.GetATConfigurationObject();
            Assert.IsType<bool>(config.AntiTheftConfiguration.SystemOptionSettings.SystemEnabled.valueObject);
            Assert.IsType<int>(config.AntiTheftConfiguration.SystemOptionSettings.MotionsSpanTime.valueObject);
            Assert.IsType<float>(config.AntiTheftConfiguration.ShockDetectionSettings.LowSensitivity.valueObject);
            // Unboxing needs the exact stored type. Once the value is boxed as a double, the test
            // expects building the adapter to fail with InvalidCastException.
            config.AntiTheftConfiguration.ShockDetectionSettings.HiSensitivity.type = "System.Double";
            Assert.Throws<InvalidCastException>(() => new AccelerometerAdapter(config, Log));
        }

        [Fact]
        public void ALoadDuringASaveReadsTheWholeFile()
        {
            // A copy is saved, so the object that Utils hands to the reader thread is not the one
            // being changed.
            ATConfiguration config = (ATConfiguration)Utils.GetATConfigurationObject().copy();
            Thread reader = new Thread(() =>
            {
                for (int i = 0; i < 200; i++)
                    Assert.NotNull(Utils.GetATConfigurationObject().AntiTheftConfiguration.SystemOptionSettings.BootAlarmStatus.value);
            });
            reader.Start();
            for (int i = 0; i < 200; i++)
            {
                // Saves alternate ARMED and DISARMED. The last index, 199, is odd, so the final
                // stored status is DISARMED.
                config.AntiTheftConfiguration.SystemOptionSettings.BootAlarmStatus.value = i % 2 == 0 ? "ARMED" : "DISARMED";
                Assert.True(config.save());
            }
            reader.Join();
            Assert.Equal("DISARMED", Status());
        }
    }
}
