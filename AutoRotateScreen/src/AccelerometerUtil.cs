using System;
using System.Globalization;
using HidAccelerometer;

namespace AutoRotateScreen
{
    /// <summary>
    /// A connection to the accelerometer named by the Vid and Pid settings. Each reading goes to
    /// the end point and then to the Reading subscribers.
    /// </summary>
    class AccelerometerUtil : IDisposable
    {
        private Accelerometer moAccelerometer;
        private IAccelDataEndPoint moEndPoint;

        public event ReadingEventHandler Reading;

        /// <summary>
        /// Throws when the device is not found.
        /// </summary>
        public AccelerometerUtil(IAccelDataEndPoint endPoint)
        {
            int vid = int.Parse(Properties.Settings.Default.Vid, NumberStyles.HexNumber);
            int pid = int.Parse(Properties.Settings.Default.Pid, NumberStyles.HexNumber);

            moAccelerometer = new Accelerometer();
            if (!moAccelerometer.FindHidDevice(vid, pid))
            {
                throw new Exception(string.Format("The Accelerometer device not found [VID={0}, PID={1}]",
                    Convert.ToString(vid, 16), Convert.ToString(pid, 16)));
            }

            moEndPoint = endPoint;
            moAccelerometer.Reading += new ReadingEventHandler(Accelerometer_Reading);
        }

        /// <summary>
        /// Ready once the device is calibrated.
        /// </summary>
        public bool IsReady()
        {
            return moAccelerometer.IsCalibrated;
        }

        /// <summary>
        /// The device's wake insensitivity; 0 means readings are not to be used.
        /// </summary>
        public int GetInsensitivity()
        {
            return moAccelerometer.WakeInsensitivity;
        }

        private void Accelerometer_Reading(MeterReading reading)
        {
            moEndPoint.AccelReading(reading);

            ReadingEventHandler handler = Reading;
            if (handler != null)
                handler(reading);
        }

        public void Dispose()
        {
            if (moAccelerometer != null)
            {
                moAccelerometer.Reading -= new ReadingEventHandler(Accelerometer_Reading);
                moAccelerometer = null;
            }
        }
    }
}
