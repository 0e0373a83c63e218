// Part of the stand-ins for Windows event sources (ManagedSENS, Management): hands each line
// written into a named pipe (mkfifo) to a handler, on a background thread of its own.
using System;
using System.IO;
using System.Threading;

internal static class NamedPipeLines
{
    /// <summary>
    /// Does nothing when the environment variable is unset. The pipe is opened for reading and
    /// writing, so opening waits for no writer and a writer that closes ends nothing; it is
    /// shared with the writers.
    /// </summary>
    public static void Start(string variable, Action<string> onLine)
    {
        string path = Environment.GetEnvironmentVariable(variable);
        if (string.IsNullOrEmpty(path))
            return;

        Thread reader = new Thread(() =>
        {
            using (StreamReader lines = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite)))
            {
                string line;
                while ((line = lines.ReadLine()) != null)
                {
                    try
                    {
                        onLine(line.Trim());
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine(ex);
                    }
                }
            }
        });
        reader.IsBackground = true;
        reader.Start();
    }
}
