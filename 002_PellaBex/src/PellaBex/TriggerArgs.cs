namespace PellaBex
{
    /// <summary>
    /// An edge seen on a device GPIO line.
    /// </summary>
    public class TriggerArgs
    {
        public GPIO gpio;
        public TriggerEdgeType EdgeType;
    }

    /// <summary>
    /// A temperature report received over the Magewell UART.
    /// </summary>
    public class TriggerArgs_Temp
    {
        public int Temperature;
    }
}
