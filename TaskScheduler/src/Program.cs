/*
 * Registers a logon-triggered task with the Task Scheduler COM object, or removes that task when
 * given "-u". Main creates the Scheduler first. It then either deletes the task named by the
 * TaskName setting, or replaces it: any task of that name is deleted, and a new one is built from
 * the command in args[0], with comment and arguments taken from settings. The new task is saved,
 * and every task is printed with its triggers. Exit code 0 means success; -1 means the scheduler
 * could not be created, no argument was given, or creating the task failed.
 */
namespace TaskScheduler
{
    using System;
    using System.Runtime.InteropServices;
    using TaskSchedulerLib;

    internal class Program
    {
        private static Scheduler theSchedulerObj = null;
        private static string cmdUninstallStr = "-u";

        private static int Main(string[] args)
        {
            Console.WriteLine("TaskScheduler application starts.");

            try
            {
                // Any exception while creating the COM object ends the program with -1 before the
                // arguments are checked.
                theSchedulerObj = new Scheduler();
            }
            catch
            {
                Console.WriteLine("The TaskScheduler failed to create the scheduler COM object.");
                return -1;
            }
            
            string taskCmd = null;
            if (args.Length < 1)
            {
                Console.WriteLine("Syntax error: C:\\>TaskScheduler.exe ['task-command' | [-u]]");
                return -1;
            }
            
            // Lower-casing makes "-U" select uninstall as well. Any other first argument is taken
            // as the command to schedule, so an unknown switch such as "-x" would be scheduled as
            // a program.
            String opCode = args[0].ToLower();
            if (opCode.Equals(cmdUninstallStr))
            {
                // Delete runs only when a task with the configured name is found. The success
                // message prints either way, so uninstalling when no task exists still returns 0.
                foreach (Task task in theSchedulerObj.Tasks)
                {
                    if (task.Name.Equals(TaskScheduler.TheApp.Default.TaskName))
                    {
                        theSchedulerObj.Tasks.Delete(TaskScheduler.TheApp.Default.TaskName);
                        break;
                    }
                }
                
                Console.WriteLine("TaskScheduler uninstall task successfully");
                return 0;
            }

            taskCmd = args[0];
            Console.WriteLine("TaskScheduler create task command: " + taskCmd);

            Task NewTask = null;
            try
            {
                foreach (Task task in theSchedulerObj.Tasks)
                {
                    if( task.Name.Equals(TaskScheduler.TheApp.Default.TaskName))
                    {
                        theSchedulerObj.Tasks.Delete(TaskScheduler.TheApp.Default.TaskName);
                        break;
                    }
                }
                // If NewTask throws ArgumentException, NewTask stays null. The handler below then
                // deletes the named task, and the null check further down creates the task again.
                NewTask = theSchedulerObj.Tasks.NewTask(TaskScheduler.TheApp.Default.TaskName);
            }
            catch (ArgumentException)
            {
                Console.WriteLine("Task existed, delete it");
                theSchedulerObj.Tasks.Delete(TaskScheduler.TheApp.Default.TaskName);
            }        

            String usrInfo = Environment.UserDomainName + "\\" + Environment.UserName;

            Console.WriteLine("Install @Account: " + usrInfo + " Task: " + taskCmd);
            try
            {
                if (NewTask == null)
                {
                    NewTask = theSchedulerObj.Tasks.NewTask(TaskScheduler.TheApp.Default.TaskName);
                }
                                               
                NewTask.ApplicationName = taskCmd;
                NewTask.Comment = TaskScheduler.TheApp.Default.TaskComment;
                NewTask.Creator = Environment.UserName;
                // These flags make the task run only while its user is logged on, and
                // interactively. MaxRunTime below limits each run to 30 minutes.
                NewTask.Flags = TaskFlags.RunOnlyIfLoggedOn | TaskFlags.Interactive;
                NewTask.Hidden = false;
                NewTask.IdleWaitDeadlineMinutes = 20;
                NewTask.IdleWaitMinutes = 10;               
                NewTask.MaxRunTime = new TimeSpan(0, 30, 0);
                NewTask.Parameters = TaskScheduler.TheApp.Default.TaskCommandArgs;
                NewTask.Priority = System.Diagnostics.ProcessPriorityClass.Normal;
                NewTask.WorkingDirectory = @"c:\";
                // The logon trigger is the only trigger added, so the task starts when a user logs
                // on.
                NewTask.Triggers.Add(new OnLogonTrigger());
                NewTask.SetAccountInformation(Environment.UserName, null);
                
                NewTask.Save();
            }
            catch (COMException ce)
            {
                Console.WriteLine("Scheduler COM object error: " + ce.Message);
                return (-1);
            }
            catch
            {
                Console.WriteLine("Failed to create task - exit");
                return (-1);
            }

            Console.WriteLine("======================= TASK LIST ==================================");

            // Tasks is enumerated again after Save, printing each task followed by its triggers,
            // with a blank line between tasks.
            foreach (Task tsk in theSchedulerObj.Tasks)
            {
                Console.WriteLine(tsk.ToString());
                foreach (Trigger trigger in tsk.Triggers)
                {
                    Console.WriteLine(trigger.ToString());
                }
                Console.WriteLine();
            }

            Console.WriteLine("TaskScheduler install task succeessfully");

            return 0;
        }
    }
}
