using System;

namespace PellaBex
{
    /// <summary>
    /// Type of trigger and acquisition that is being performed by the detection thread
    /// </summary>
    public enum TriggerEdgeType
    {
        FallingEdge = 1,    // Motion Picture - 1 GPIO pulse is start of motion picture capture, get images at 16ms then pulse low to stop.
        RisingEdge = 2,     // 2-distance actually easier to support in firmware, but everything else (naming, MP GUI) was setup with motion picture working simplest so leave it as is.
        /// <summary>
        /// Both is 3, the bitwise OR of FallingEdge 1 and RisingEdge 2.
        /// </summary>
        Both = 3            // Radiology
    }

    /// <summary>
    /// The Description texts can be read through reflection for display. The numeric values are
    /// explicit.
    /// </summary>
    public enum TriggerDeviceType
    {
        [System.ComponentModel.Description("Detect trigger device automatically")] AutoDetect = 0,
        [System.ComponentModel.Description("Magewell USB 3.0 Dongle - SDI Version")] XI100D_SDI = 1,
        [System.ComponentModel.Description("Sensoray 2253")] DLL2253 = 2,
        [System.ComponentModel.Description("No device detected")] NotDetected = 3
    }
}
