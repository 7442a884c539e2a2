namespace PellaBex
{
    /// <summary>
    /// Video signal status of the device; Sensoray fills SignalLocked only.
    /// </summary>
    public class ActiveStatus
    {
        public bool SignalLocked;
        public int Width;
        public int Height;
        public int Frequency;
        public float Temperature;
    }
}
