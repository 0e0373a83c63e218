// Stand-in for the accelerometer device library (a HID device on the tablet), which this
// machine lacks. The device is the text file named by HID_ACCEL_FILE, one line:
// "<vendor id hex> <product id hex> <calibrated 1|0> <wake insensitivity> <x> <y> <z>",
// e.g. "8086 101b 1 10 0 0 1" for a device lying flat. Every reading reads the file again, so
// writing the file moves the device; with no file, no device is found.
using System;
using System.Globalization;
using System.IO;
using System.Threading;

namespace HidAccelerometer
{
    public delegate void ReadingEventHandler(MeterReading reading);

    public class MeterReading
    {
        internal MeterReading(float x, float y, float z, bool calibrated)
        {
            CalibratedX = x;
            CalibratedY = y;
            CalibratedZ = z;
            IsCalibrated = calibrated;
        }

        public float CalibratedX { get; private set; }
        public float CalibratedY { get; private set; }
        public float CalibratedZ { get; private set; }
        public bool IsCalibrated { get; private set; }

        /// <summary>The length of the acceleration vector, in g.</summary>
        public float Magnitude
        {
            get { return (float)Math.Sqrt(CalibratedX * CalibratedX + CalibratedY * CalibratedY + CalibratedZ * CalibratedZ); }
        }
    }

    public class Accelerometer
    {
        private const int ReadingPeriodMs = 200;
        private ReadingEventHandler reading;
        private Thread readingThread;

        /// <summary>Set from the device file when the device is found.</summary>
        public int WakeInsensitivity { get; set; }

        public bool IsCalibrated
        {
            get
            {
                string[] fields = ReadDevice();
                return fields != null && fields[2] == "1";
            }
        }

        public bool FindHidDevice(int vendorId, int productId)
        {
            string[] fields = ReadDevice();
            if (fields == null
                || int.Parse(fields[0], NumberStyles.HexNumber) != vendorId
                || int.Parse(fields[1], NumberStyles.HexNumber) != productId)
                return false;
            WakeInsensitivity = int.Parse(fields[3], CultureInfo.InvariantCulture);
            return true;
        }

        /// <summary>The current reading, or null while the device file cannot be read whole.</summary>
        public MeterReading GetReading()
        {
            string[] fields = ReadDevice();
            if (fields == null)
                return null;
            return new MeterReading(Axis(fields[4]), Axis(fields[5]), Axis(fields[6]), fields[2] == "1");
        }

        /// <summary>
        /// Delivers a reading about every 200 ms on a thread of its own while anything is
        /// subscribed. What a handler throws is written to standard error.
        /// </summary>
        public event ReadingEventHandler Reading
        {
            add
            {
                lock (this)
                {
                    reading += value;
                    if (readingThread == null)
                    {
                        readingThread = new Thread(DeliverReadings);
                        readingThread.IsBackground = true;
                        readingThread.Start();
                    }
                }
            }
            remove
            {
                lock (this)
                    reading -= value;
            }
        }

        private void DeliverReadings()
        {
            while (true)
            {
                Thread.Sleep(ReadingPeriodMs);
                ReadingEventHandler handler;
                lock (this)
                {
                    handler = reading;
                    if (handler == null)
                    {
                        readingThread = null;
                        return;
                    }
                }
                MeterReading current = GetReading();
                if (current == null)
                    continue;
                try
                {
                    handler(current);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                }
            }
        }

        private static float Axis(string value)
        {
            return float.Parse(value, CultureInfo.InvariantCulture);
        }

        private static string[] ReadDevice()
        {
            string path = Environment.GetEnvironmentVariable("HID_ACCEL_FILE");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return null;
            string[] fields;
            try
            {
                using (StreamReader device = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
                    fields = device.ReadToEnd().Split(new char[] { ' ', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            }
            catch (IOException)
            {
                return null;
            }
            return fields.Length >= 7 ? fields : null;
        }
    }
}
