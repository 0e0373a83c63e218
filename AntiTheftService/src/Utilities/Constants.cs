namespace AntiTheft.Utilities
{
    public static class Constants
    {
        /// <summary>
        /// POLL_AWAKE polls the accelerometer on a timer while armed; EVENT_DRIVEN takes every
        /// reading the device sends.
        /// </summary>
        public enum AccelerometerMode
        {
            POLL_AWAKE,
            EVENT_DRIVEN
        }
    }
}
