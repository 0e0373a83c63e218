using HidAccelerometer;

namespace AutoRotateScreen
{
    /// <summary>
    /// Receives each reading of an AccelerometerUtil, on the device's reading thread.
    /// </summary>
    public interface IAccelDataEndPoint
    {
        void AccelReading(MeterReading Accelmeter);
    }
}
