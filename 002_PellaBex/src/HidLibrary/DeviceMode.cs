/*
 * Lists the two modes, non-overlapped and overlapped, for device access.
 */
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace HidLibrary
{
    public enum DeviceMode
    {
        NonOverlapped,
        Overlapped
    }
}
