// Stand-in for HidLibrary's HidDevices: yields the simulated XI100D dongle (VID 0x2935, PID 0x0007)
// when the folder $STUB_DEVICES/xi100d exists.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace HidLibrary
{
    public static class HidDevices
    {
        public static IEnumerable<HidDevice> Enumerate(int vendorId, params int[] productIds)
        {
            if (vendorId == HidDevice.VendorId && productIds.Contains(HidDevice.ProductId) && Directory.Exists(HidDevice.Folder))
                yield return new HidDevice();
        }
    }
}
