/*
 * Runs the TaskScheduler assembly's entry point in-process with command-line arguments, records
 * its exit code and console output, and checks the job files it writes into a temporary folder.
 * xUnit makes a new instance for each test, so each test gets its own folder through
 * TASK_SCHEDULER_DIR, and Dispose deletes it. Parallel runs are disabled because the environment
 * variable and Console.Out are shared by the whole process.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class TaskSchedulerTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "tasks-" + Guid.NewGuid().ToString("N"));
        private string output;

        public TaskSchedulerTests()
        {
            Environment.SetEnvironmentVariable("TASK_SCHEDULER_DIR", folder);
        }

        public void Dispose()
        {
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        private int Run(params string[] args)
        {
            TextWriter saved = Console.Out;
            StringWriter writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                // Wrapping args in an object[] passes it as the entry point's single string[]
                // parameter, and the boxed return value is unboxed as the exit code.
                return (int)Assembly.Load("TaskScheduler").EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                // Restoring in finally keeps Console.Out intact for later tests even if the
                // program throws, and output still holds what was written.
                Console.SetOut(saved);
                output = writer.ToString();
            }
        }

        private string[] TaskFiles()
        {
            // The folder may never be created, as in the no-argument case, so that case yields an
            // empty array.
            return Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0];
        }

        [Fact]
        public void InstallReplacesTheLogonTaskAndListsIt()
        {
            Assert.Equal(0, Run("/opt/app/Old.exe"));
            Assert.Equal(0, Run("/opt/app/Wizard.exe"));

            // The second install must replace the first, so exactly one job file remains.
            string job = Assert.Single(TaskFiles());
            string text = File.ReadAllText(job);
            Assert.Contains("ApplicationName=/opt/app/Wizard.exe", text);
            Assert.Contains("Parameters=/AUTORUN", text);
            Assert.Contains("Flags=Interactive, RunOnlyIfLoggedOn", text);
            Assert.Contains("Trigger=OnLogon", text);
            Assert.Contains("Wizard to detect if the Accelerometer is calibrated or not", text);
            Assert.Contains("TASK LIST", output);
            Assert.Contains("Command: /opt/app/Wizard.exe /AUTORUN", output);
            Assert.Contains("at user logon", output);
        }

        [Fact]
        public void UninstallRemovesTheTaskAndSucceedsWhenNoneExists()
        {
            Run("/opt/app/Wizard.exe");
            Assert.Equal(0, Run("-U"));
            Assert.Empty(TaskFiles());
            // Uninstalling when no task exists must still return 0.
            Assert.Equal(0, Run("-u"));
            Assert.Contains("uninstall task successfully", output);
        }

        [Fact]
        public void NoArgumentPrintsTheSyntaxAndFails()
        {
            Assert.Equal(-1, Run());
            Assert.Contains("Syntax error", output);
            Assert.Empty(TaskFiles());
        }
    }
}
