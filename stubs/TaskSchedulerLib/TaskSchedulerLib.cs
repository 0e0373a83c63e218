// Stand-in for the Windows Task Scheduler library, which this machine lacks. Only the members
// that TaskScheduler calls. Each saved task is a text file "<name>.job" of Key=Value lines
// in the folder named by TASK_SCHEDULER_DIR (else a Tasks folder under the user's application
// data), so a later run lists and deletes what an earlier run saved.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace TaskSchedulerLib
{
    [Flags]
    public enum TaskFlags
    {
        Interactive = 0x1,
        RunOnlyIfLoggedOn = 0x2000
    }

    public class Scheduler
    {
        private readonly Tasks tasks = new Tasks();

        public Tasks Tasks
        {
            get { return tasks; }
        }
    }

    public class Tasks : IEnumerable
    {
        internal static string Folder
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("TASK_SCHEDULER_DIR");
                return string.IsNullOrEmpty(dir)
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Tasks")
                    : dir;
            }
        }

        internal static string FileOf(string name)
        {
            return Path.Combine(Folder, name + ".job");
        }

        /// <summary>A new, unsaved task; a task of that name must not exist yet.</summary>
        public Task NewTask(string name)
        {
            if (File.Exists(FileOf(name)))
                throw new ArgumentException("A task named '" + name + "' already exists.");
            return new Task(name);
        }

        public void Delete(string name)
        {
            File.Delete(FileOf(name));
        }

        public IEnumerator GetEnumerator()
        {
            List<Task> list = new List<Task>();
            if (Directory.Exists(Folder))
            {
                foreach (string file in Directory.GetFiles(Folder, "*.job"))
                    list.Add(Task.Load(file));
            }
            return list.GetEnumerator();
        }
    }

    public class Task
    {
        private readonly string name;
        private readonly Triggers triggers = new Triggers();
        private string account;

        internal Task(string name)
        {
            this.name = name;
        }

        public string Name { get { return name; } }
        public string ApplicationName { get; set; }
        public string Parameters { get; set; }
        public string Comment { get; set; }
        public string Creator { get; set; }
        public string WorkingDirectory { get; set; }
        public TaskFlags Flags { get; set; }
        public bool Hidden { get; set; }
        public short IdleWaitMinutes { get; set; }
        public short IdleWaitDeadlineMinutes { get; set; }
        public TimeSpan MaxRunTime { get; set; }
        public ProcessPriorityClass Priority { get; set; }
        public Triggers Triggers { get { return triggers; } }

        /// <summary>
        /// The password is ignored and never saved. The Windows Task Scheduler takes the password
        /// together with the account to run the task under that account.
        /// </summary>
        public void SetAccountInformation(string accountName, string password)
        {
            account = accountName;
        }

        /// <summary>
        /// Each trigger is saved only as its kind, with none of its settings, and Load rebuilds
        /// only OnLogon triggers.
        /// </summary>
        public void Save()
        {
            Directory.CreateDirectory(Tasks.Folder);
            List<string> lines = new List<string>
            {
                "ApplicationName=" + ApplicationName,
                "Parameters=" + Parameters,
                "Comment=" + Comment,
                "Creator=" + Creator,
                "WorkingDirectory=" + WorkingDirectory,
                "Flags=" + Flags,
                "Hidden=" + Hidden,
                "IdleWaitMinutes=" + IdleWaitMinutes,
                "IdleWaitDeadlineMinutes=" + IdleWaitDeadlineMinutes,
                "MaxRunTime=" + MaxRunTime,
                "Priority=" + Priority,
                "Account=" + account
            };
            foreach (Trigger trigger in triggers)
                lines.Add("Trigger=" + trigger.Kind);
            File.WriteAllLines(Tasks.FileOf(name), lines.ToArray());
        }

        internal static Task Load(string file)
        {
            Task task = new Task(Path.GetFileNameWithoutExtension(file));
            foreach (string line in File.ReadAllLines(file))
            {
                int eq = line.IndexOf('=');
                string key = line.Substring(0, eq), value = line.Substring(eq + 1);
                switch (key)
                {
                    case "ApplicationName": task.ApplicationName = value; break;
                    case "Parameters": task.Parameters = value; break;
                    case "Comment": task.Comment = value; break;
                    case "Creator": task.Creator = value; break;
                    case "WorkingDirectory": task.WorkingDirectory = value; break;
                    case "Flags": task.Flags = (TaskFlags)Enum.Parse(typeof(TaskFlags), value); break;
                    case "Hidden": task.Hidden = bool.Parse(value); break;
                    case "IdleWaitMinutes": task.IdleWaitMinutes = short.Parse(value); break;
                    case "IdleWaitDeadlineMinutes": task.IdleWaitDeadlineMinutes = short.Parse(value); break;
                    case "MaxRunTime": task.MaxRunTime = TimeSpan.Parse(value); break;
                    case "Priority": task.Priority = (ProcessPriorityClass)Enum.Parse(typeof(ProcessPriorityClass), value); break;
                    case "Account": task.account = value; break;
                    case "Trigger":
                        if (value == OnLogonTrigger.LogonKind)
                            task.triggers.Add(new OnLogonTrigger());
                        break;
                }
            }
            return task;
        }

        public override string ToString()
        {
            return "Task: " + name + "\n  Command: " + ApplicationName + " " + Parameters +
                "\n  Comment: " + Comment + "\n  Account: " + account + "  Creator: " + Creator +
                "\n  Flags: " + Flags + "  Hidden: " + Hidden + "  Priority: " + Priority +
                "\n  Working directory: " + WorkingDirectory + "  Max run time: " + MaxRunTime +
                "  Idle wait: " + IdleWaitMinutes + " min, deadline " + IdleWaitDeadlineMinutes + " min";
        }
    }

    public class Triggers : IEnumerable
    {
        private readonly List<Trigger> list = new List<Trigger>();

        public void Add(Trigger trigger)
        {
            list.Add(trigger);
        }

        public IEnumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }

    public abstract class Trigger
    {
        internal abstract string Kind { get; }
    }

    /// <summary>Starts the task when the user logs on.</summary>
    public class OnLogonTrigger : Trigger
    {
        internal const string LogonKind = "OnLogon";

        internal override string Kind { get { return LogonKind; } }

        public override string ToString()
        {
            return "  Trigger: at user logon";
        }
    }
}
