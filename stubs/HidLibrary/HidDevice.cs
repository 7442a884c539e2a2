// Stand-in for HidLibrary's HidDevice: a simulated Magewell XI100D dongle, no hardware.
// Its state lives in $STUB_DEVICES/xi100d: gpio (input bits as a number), flash (the reserved
// configuration sector at 0x1FD000), uart-in (bytes waiting to be read from its UART); bytes sent
// to its UART are appended to uart-out. The video input is always locked at 1920x1080 25 Hz.
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace HidLibrary
{
    public class HidDevice
    {
        internal const int VendorId = 0x2935;
        internal const int ProductId = 0x0007;
        const uint SectorAddress = 0x1FD000;
        const int SectorSize = 4096;

        internal static string Folder => Path.Combine(Environment.GetEnvironmentVariable("STUB_DEVICES") ?? "", "xi100d");

        uint _flashReadAddress;
        bool _uartOpen;
        byte _ledOutputs;

        public bool IsConnected => Directory.Exists(Folder);

        /// <summary>
        /// The body is empty, so nothing is opened. HidLibrary's OpenDevice opens a handle to the
        /// device.
        /// </summary>
        public void OpenDevice()
        {
        }

        /// <summary>
        /// The product string is fixed, whatever device is there. HidLibrary reads it from the
        /// device as UTF-16 bytes.
        /// </summary>
        public bool ReadProduct(out byte[] data)
        {
            data = Encoding.Unicode.GetBytes("XI100DUSB-SDI Video");
            return IsConnected;
        }

        public bool ReadSerialNumber(out byte[] data)
        {
            data = Encoding.Unicode.GetBytes("B104170815001");
            return IsConnected;
        }

        /// <summary>
        /// Reports are not sent to any hardware. Each known id changes the simulated folder's files
        /// or this object's fields, and any other id, or a missing folder, gives false.
        /// </summary>
        public bool WriteReport(HidReport report)
        {
            if (!IsConnected)
                return false;
            var data = report.Data;
            switch (report.ReportId)
            {
                case 0xF2: // flash read address
                    _flashReadAddress = BitConverter.ToUInt32(data, 0);
                    break;
                case 0xF1: // flash erase
                    var sector = ReadSector();
                    for (long a = BitConverter.ToUInt32(data, 0), end = a + BitConverter.ToInt32(data, 4); a < end; a++)
                        if (a >= SectorAddress && a < SectorAddress + SectorSize)
                            sector[a - SectorAddress] = 0xFF;
                    File.WriteAllBytes(Path.Combine(Folder, "flash"), sector);
                    break;
                case 0xF3: // flash data
                    sector = ReadSector();
                    uint address = BitConverter.ToUInt32(data, 0);
                    for (int i = 0; i < BitConverter.ToUInt16(data, 4); i++)
                        if (address + i >= SectorAddress && address + i < SectorAddress + SectorSize)
                            sector[address + i - SectorAddress] = data[6 + i];
                    File.WriteAllBytes(Path.Combine(Folder, "flash"), sector);
                    break;
                case 0x50: // UART open
                    _uartOpen = true;
                    break;
                case 0x51: // UART close
                    _uartOpen = false;
                    break;
                case 0x52: // UART data to send
                    if (!_uartOpen)
                        return false;
                    using (var output = new FileStream(Path.Combine(Folder, "uart-out"), FileMode.Append))
                        output.Write(data, 3, data[2]);
                    break;
                case 0x5A: // GPIO output set
                    _ledOutputs |= data[0];
                    break;
                case 0x5B: // GPIO output clear
                    _ledOutputs &= (byte)~data[0];
                    break;
                default:
                    return false;
            }
            return true;
        }

        public bool GetInputReport(ref byte[] data)
        {
            if (!IsConnected)
                return false;
            switch (data[0])
            {
                case 0x01: // firmware: revision at 11-12, minor at 13, major at 14
                    BitConverter.GetBytes((ushort)301).CopyTo(data, 11);
                    data[13] = 4;
                    data[14] = 1;
                    break;
                case 0xF3: // flash data from the read address
                    BitConverter.GetBytes(_flashReadAddress).CopyTo(data, 1);
                    int count = Math.Min(256, data.Length - 7);
                    BitConverter.GetBytes((ushort)count).CopyTo(data, 5);
                    var sector = ReadSector();
                    for (int i = 0; i < count; i++)
                    {
                        long offset = _flashReadAddress + i - SectorAddress;
                        data[7 + i] = offset >= 0 && offset < SectorSize ? sector[offset] : (byte)0xFF;
                    }
                    break;
                case 0xF4: // flash write in progress: writes complete at once
                    data[1] = 0;
                    break;
                case 0x59: // GPIO input bits
                    var gpio = Path.Combine(Folder, "gpio");
                    data[1] = File.Exists(gpio) && byte.TryParse(File.ReadAllText(gpio).Trim(), out var bits) ? bits : (byte)0;
                    break;
                case 0x58: // temperature in tenths of a degree
                    BitConverter.GetBytes(415).CopyTo(data, 1);
                    break;
                case 0x52: // UART data received: count at 3, bytes from 4
                    var uartIn = Path.Combine(Folder, "uart-in");
                    var waiting = _uartOpen && File.Exists(uartIn) ? File.ReadAllBytes(uartIn) : new byte[0];
                    int taken = Math.Min(waiting.Length, Math.Min(128, data.Length - 4));
                    data[3] = (byte)taken;
                    Array.Copy(waiting, 0, data, 4, taken);
                    if (taken > 0)
                        File.WriteAllBytes(uartIn, waiting.Skip(taken).ToArray());
                    break;
                case 0x11: // video signal status: locked, 1920x1080, 25 Hz (400000 x 100 ns)
                    BitConverter.GetBytes(3u).CopyTo(data, 1);
                    BitConverter.GetBytes(1920u).CopyTo(data, 13);
                    BitConverter.GetBytes(1080u).CopyTo(data, 17);
                    BitConverter.GetBytes(2200u).CopyTo(data, 21);
                    BitConverter.GetBytes(1125u).CopyTo(data, 25);
                    BitConverter.GetBytes(400000u).CopyTo(data, 30);
                    break;
                default:
                    return false;
            }
            return true;
        }

        static byte[] ReadSector()
        {
            var sector = Enumerable.Repeat((byte)0xFF, SectorSize).ToArray();
            var file = Path.Combine(Folder, "flash");
            if (File.Exists(file))
            {
                var stored = File.ReadAllBytes(file);
                Array.Copy(stored, sector, Math.Min(stored.Length, SectorSize));
            }
            return sector;
        }
    }
}
