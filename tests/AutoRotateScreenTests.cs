/*
 * Tests that run the AutoRotateScreen program's Main on an STA thread of its own and reach the
 * tray form through its static gAutoRotate field. They click menu items and read controls on the
 * UI thread through Control.Invoke, and read private fields by reflection. Readings set with
 * Device turn into display changes, which the tests watch in DisplayFile as width, height and
 * orientation. Each test resets the log, the reading, the display and the saved settings. Exit,
 * whether called by a test or by Dispose, also closes the single-instance mutex, so the next
 * test's Main can start.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using AutoRotateScreen;
using Xunit;
using static Tests.TestEnvironment;

namespace Tests
{
    public class AutoRotateScreenTests : IDisposable
    {
        /// <summary>
        /// One set of flags that finds public and private members, both static and instance.
        /// </summary>
        private const BindingFlags Members = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;
        /// <summary>
        /// The static field holding the running form. RunMain clears it, so Start only sees the
        /// instance it started.
        /// </summary>
        private static readonly FieldInfo Current = typeof(AutoRotate).GetField("gAutoRotate", Members);
        private Thread ui;
        private AutoRotate app;

        public AutoRotateScreenTests()
        {
            Ensure();
            ClearLog();
            Device(0, 0, 1);
            // Landscape 1280 by 800 at orientation 0, the state a reading of 1 on z keeps.
            File.WriteAllText(DisplayFile, "1280 800 0");
            // The icons lie beside the program, not beside the test host that starts it here.
            foreach (string icon in new[] { "EnabledIcon", "DisabledIcon" })
                AutoRotateScreen.Properties.Settings.Default[icon] = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, icon.Replace("Icon", ".ico"));
            AutoRotateScreen.Properties.Settings.Default.Enabled = true;
            AutoRotateScreen.Properties.Settings.Default.LaunchOnStartup = true;
        }

        public void Dispose()
        {
            // Skipped when no program was started or when its UI thread has already ended, as
            // after a test's own Exit.
            if (app != null && ui.IsAlive)
                Exit();
        }

        /// <summary>Runs the program's Main on a UI thread of its own.</summary>
        private Thread RunMain(params string[] args)
        {
            Current.SetValue(null, null);
            // The args array is wrapped in an object array, so Main receives it as its single
            // string[] argument.
            Thread thread = new Thread(() => Assembly.Load("AutoRotateScreen").EntryPoint.Invoke(null, new object[] { args }));
            // Windows Forms needs an STA thread, and the apartment can only be set before the
            // thread starts.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return thread;
        }

        private void Start(params string[] args)
        {
            ui = RunMain(args);
            // Invoke needs a created window handle, so the test waits for the handle and not only
            // for the field.
            Assert.True(WaitFor(() => Current.GetValue(null) != null && ((Form)Current.GetValue(null)).IsHandleCreated));
            app = (AutoRotate)Current.GetValue(null);
        }

        /// <summary>Exit from the menu, then what ending the process would free: the single-instance
        /// mutex.</summary>
        private void Exit()
        {
            Click("exitToolStripMenuItem");
            // The UI thread, and with it Main, must end within five seconds of the menu's Exit.
            Assert.True(ui.Join(5000));
            ((Mutex)Field("mSingleInstanceMutex")).Close();
        }

        private object Field(string name)
        {
            return typeof(AutoRotate).GetField(name, Members).GetValue(app);
        }

        private T OnUi<T>(Func<T> action)
        {
            // Runs the delegate on the form's UI thread and casts its result back to T.
            return (T)app.Invoke(action);
        }

        private void Click(string menuItem)
        {
            // Returns 0 only because OnUi needs a value.
            OnUi(() => { ((ToolStripMenuItem)Field(menuItem)).PerformClick(); return 0; });
        }

        private string MenuText(string menuItem)
        {
            return OnUi(() => ((ToolStripMenuItem)Field(menuItem)).Text);
        }

        private static bool DisplayBecomes(string mode)
        {
            return WaitFor(() => File.ReadAllText(DisplayFile).Trim() == mode);
        }

        [Fact]
        public void MainStartsTheTrayProgramAndASecondInstanceCloses()
        {
            // The display starts rotated while the reading is flat, so starting the program must
            // turn it back to 1280 800 0.
            File.WriteAllText(DisplayFile, "800 1280 1");
            Start();
            Assert.True(DisplayBecomes("1280 800 0"));
            Assert.Equal("Auto Rotate Screen", OnUi(() => ((NotifyIcon)Field("taskbarIcon")).Text));
            Assert.Equal("Disable", MenuText("disableToolStripMenuItem"));
            Assert.Equal("About...", MenuText("aboutToolStripMenuItem"));
            Assert.Equal("Help", MenuText("helpToolStripMenuItem"));
            Assert.Equal("Exit", MenuText("exitToolStripMenuItem"));
            Assert.True((bool)Field("mAutoRotateEnabled"));
            Assert.NotNull(Field("moAccelUtils"));
            Assert.Contains("Application started", Logged());

            // Saved as false before a second form is created. After Reload, the saved value must
            // still be false, so the closing second instance did not save it as true.
            AutoRotateScreen.Properties.Settings.Default.LaunchOnStartup = false;
            AutoRotateScreen.Properties.Settings.Default.Save();
            bool closed = false;
            AutoRotate second = OnUi(() => new AutoRotate(false));
            second.FormClosed += (sender, e) => closed = true;
            OnUi(() => { second.Show(); return 0; });
            Assert.True(WaitFor(() => closed));
            Assert.Same(app, Current.GetValue(null));
            AutoRotateScreen.Properties.Settings.Default.Reload();
            Assert.False(AutoRotateScreen.Properties.Settings.Default.LaunchOnStartup);
            ((Mutex)typeof(AutoRotate).GetField("mSingleInstanceMutex", Members).GetValue(second)).Close();
        }

        [Fact]
        public void ReadingsRotateTheDisplay()
        {
            Start();
            // Readings of about unit length: tilting along x gives orientation 1 or 3, tilting
            // along y gives 2, and flat gives 0.
            Device(0.866f, 0, -0.5f);
            Assert.True(DisplayBecomes("800 1280 1"));
            Device(0, 0.5f, -0.866f);
            Assert.True(DisplayBecomes("1280 800 2"));
            Device(-0.866f, 0, -0.5f);
            Assert.True(DisplayBecomes("800 1280 3"));
            Device(0, 0, 1);
            Assert.True(DisplayBecomes("1280 800 0"));
        }

        [Fact]
        public void PlatformSwapAndInversionsAndTheOuterThresholdApply()
        {
            Start();
            // With this field set, a tilt along x gives 2, which a tilt along y gives otherwise. A
            // reading wholly on x, past that tilt, is expected to give 0.
            typeof(AutoRotate).GetField("mOriginRotate90", Members).SetValue(app, true);
            Device(0.5f, 0, -0.866f);
            Assert.True(DisplayBecomes("1280 800 2"));
            Device(1, 0, 0);
            Assert.True(DisplayBecomes("1280 800 0"));

            typeof(AutoRotate).GetField("mOriginRotate90", Members).SetValue(app, false);
            // The reading that gave orientation 1 now gives 3.
            typeof(AutoRotate).GetField("mInvertRoll", Members).SetValue(app, true);
            Device(0.866f, 0, -0.5f);
            Assert.True(DisplayBecomes("800 1280 3"));

            // With both inversions set, a tilt of +0.5 on y gives 0 and a tilt of -0.5 gives 2.
            typeof(AutoRotate).GetField("mInvertPitch", Members).SetValue(app, true);
            Device(0, 0.5f, -0.866f);
            Assert.True(DisplayBecomes("1280 800 0"));
            Device(0, -0.5f, -0.866f);
            Assert.True(DisplayBecomes("1280 800 2"));
        }

        [Fact]
        public void TheMenuAndADoubleClickToggleRotation()
        {
            Start();
            Click("disableToolStripMenuItem");
            Assert.Equal("Enable", MenuText("disableToolStripMenuItem"));
            Device(0.866f, 0, -0.5f);
            // A disabled program must leave the display alone. A missing change cannot be waited
            // for, so the test sleeps.
            Thread.Sleep(600);
            Assert.Equal("1280 800 0", File.ReadAllText(DisplayFile).Trim());

            Click("disableToolStripMenuItem");
            Assert.Equal("Disable", MenuText("disableToolStripMenuItem"));
            // Enabling again applies the tilt that is already present.
            Assert.True(DisplayBecomes("800 1280 1"));

            // The parameter types select the handler by its signature. The double click toggles
            // rotation back off.
            MethodInfo doubleClick = typeof(AutoRotate).GetMethod("taskbarIcon_MouseDoubleClick", Members, null, new[] { typeof(object), typeof(MouseEventArgs) }, null);
            OnUi(() => doubleClick.Invoke(app, new object[] { null, new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0) }));
            Assert.Equal("Enable", MenuText("disableToolStripMenuItem"));
            Assert.Contains("DisableRotate", Logged());
        }

        [Fact]
        public void AnUncalibratedReadingTurnsRotationOff()
        {
            Start();
            Device(0.866f, 0, -0.5f, false);
            // An uncalibrated reading switches rotation off instead of rotating the display.
            Assert.True(WaitFor(() => !(bool)Field("mAutoRotateEnabled")));
            Assert.Equal("Enable", MenuText("disableToolStripMenuItem"));
            Assert.Equal("1280 800 0", File.ReadAllText(DisplayFile).Trim());
        }

        private static Form OpenForm(Func<Form, bool> match)
        {
            Form found = null;
            // The assignment inside the predicate keeps the match. If WaitFor gives up, found
            // stays null and the callers' NotNull fails.
            WaitFor(() => (found = Application.OpenForms.Cast<Form>().FirstOrDefault(match)) != null);
            return found;
        }

        [Fact]
        public void AboutOpensTheDialog()
        {
            Start();
            // BeginInvoke leaves this thread free to find and close the form that the click opens,
            // before EndInvoke waits for the click to return.
            IAsyncResult click = app.BeginInvoke(new Action(() => ((ToolStripMenuItem)Field("aboutToolStripMenuItem")).PerformClick()));
            Form about = OpenForm(f => f.GetType().Name == "About");
            Assert.NotNull(about);
            Assert.Contains("Auto Rotate Screen", about.Controls.OfType<Label>().Single().Text);
            // Closed on the thread that owns the form.
            about.Invoke(new Action(about.Close));
            app.EndInvoke(click);
        }

        [Fact]
        public void HelpLooksForTheHelpFileAndReportsThatMonoCannotOpenIt()
        {
            Start();
            IAsyncResult click = app.BeginInvoke(new Action(() => ((ToolStripMenuItem)Field("helpToolStripMenuItem")).PerformClick()));
            Form message = OpenForm(f => f.Text == "Auto Rotate Screen");
            Assert.NotNull(message);
            message.Invoke(new Action(message.Close));
            app.EndInvoke(click);
            Assert.Contains("Open Help file: AutoRotateScreen.htm", Logged());
        }

        [Fact]
        public void TheHelpFileIsNamedForTheListedLanguages()
        {
            Start();
            MethodInfo helpFile = typeof(AutoRotate).GetMethod("GetLocalizedHelpfile", Members);
            // The culture is set on the UI thread, because the method runs there through OnUi.
            // German and Traditional Chinese get a suffix; en-US and ja-JP get the plain name.
            Func<string, string> nameFor = culture => OnUi(() =>
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
                return (string)helpFile.Invoke(app, null);
            });
            Assert.Equal("AutoRotateScreenDEU.htm", nameFor("de-DE"));
            Assert.Equal("AutoRotateScreenCHT.htm", nameFor("zh-TW"));
            Assert.Equal("AutoRotateScreen.htm", nameFor("en-US"));
            Assert.Equal("AutoRotateScreen.htm", nameFor("ja-JP"));
        }

        [Fact]
        public void LaunchAtStartupIsSavedOnExitAndHonouredByAutorun()
        {
            Start();
            // Turns launching at startup off and disables rotation, and then expects both settings
            // to be saved when the program exits.
            Click("launchToolStripMenuItem");
            Click("disableToolStripMenuItem");
            Exit();
            AutoRotateScreen.Properties.Settings.Default.Reload();
            Assert.False(AutoRotateScreen.Properties.Settings.Default.LaunchOnStartup);
            Assert.False(AutoRotateScreen.Properties.Settings.Default.Enabled);

            // With LaunchOnStartup saved as false, the expectation is that Main with /AUTORUN ends
            // without creating a form.
            Thread autorun = RunMain("/AUTORUN");
            Assert.True(autorun.Join(5000));
            Assert.Null(Current.GetValue(null));
        }

        [Fact]
        public void ChangeDisplaySwapsTheSizeWhenTheShapeChanges()
        {
            // The marshalled size of the structure must stay 156 bytes.
            Assert.Equal(156, Marshal.SizeOf(typeof(DEVMODE1)));
            Display display = new Display();
            // Turning from 0 to 90 swaps width and height. A second 90 changes nothing and returns
            // false. 270 keeps the portrait size, and 180 and the default swap back to landscape.
            Assert.True(display.ChangeDisplay(User_32.DMDO_90));
            Assert.Equal("800 1280 1", File.ReadAllText(DisplayFile).Trim());
            Assert.False(display.ChangeDisplay(User_32.DMDO_90));
            Assert.True(display.ChangeDisplay(User_32.DMDO_270));
            Assert.Equal("800 1280 3", File.ReadAllText(DisplayFile).Trim());
            Assert.True(display.ChangeDisplay(User_32.DMDO_180));
            Assert.Equal("1280 800 2", File.ReadAllText(DisplayFile).Trim());
            Assert.True(display.ChangeDisplay(User_32.DMDO_DEFAULT));
            Assert.Equal("1280 800 0", File.ReadAllText(DisplayFile).Trim());
        }
    }
}
