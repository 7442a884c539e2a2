/*
 * Drives a Magewell SDI device through HID reports. The constructor opens the first device with
 * the listed vendor and product IDs and reads its product and serial strings. It also reads the
 * manufacturing record from a reserved SPI flash area and the firmware version, and reopens the
 * UART when the record enables it. The other methods each turn one request into one or a few
 * reports: GPIO levels, LED outputs, UART bytes, video signal status, temperature and flash
 * writes. ProcessWorkQueueItem maps queued objects onto the UART and LED senders, so one polling
 * thread can perform every write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace PellaBex
{
    // For Magewell devices only.
    public class MagewellSDI
    {
        #region Structures

        /// <summary>
        /// FromByteArray reads each field from an explicit offset, so those offsets, not this
        /// declaration, decide how the status report is parsed.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct MagewellSDI_VideoSignalStatus
        {
            public byte byReportID;
            public MagewellSDI_VideoLockedState signalState;
            public uint x;
            public uint y;
            public uint cx;
            public uint cy;
            public uint cxTotal;
            public uint cyTotal;
            public byte bInterlaced;
            public uint dwFrameDuration;
            public uint nAspectX;
            public uint nAspectY;
            public byte bSegmentedFrame; // this is a 4byte bool in basic lib, but really it can be 1 bit.
            public MagewellSDI_FrameType frameType;
            public MagewellSDI_ColourFormat colourFormat;
            public MagewellSDI_QuantizationRange quantizationRange;
            public MagewellSDI_SaturationRange saturationRange;

            /// <summary>
            /// Needs at least 59 bytes. BitConverter reads in machine byte order, so fields are
            /// little-endian on usual hosts. The enum fields are read as 4-byte values, the report
            /// ID byte is skipped and byReportID keeps its default.
            /// </summary>
            public static MagewellSDI_VideoSignalStatus FromByteArray(byte[] array)
            {
                return new MagewellSDI_VideoSignalStatus {
                    signalState = (MagewellSDI_VideoLockedState)BitConverter.ToUInt32(array, 1),
                    x = BitConverter.ToUInt32(array, 5),
                    y = BitConverter.ToUInt32(array, 9),
                    cx = BitConverter.ToUInt32(array, 13),
                    cy = BitConverter.ToUInt32(array, 17),
                    cxTotal = BitConverter.ToUInt32(array, 21),
                    cyTotal = BitConverter.ToUInt32(array, 25),
                    bInterlaced = array[29],
                    dwFrameDuration = BitConverter.ToUInt32(array, 30),
                    nAspectX = BitConverter.ToUInt32(array, 34),
                    nAspectY = BitConverter.ToUInt32(array, 38),
                    bSegmentedFrame = array[42],
                    frameType = (MagewellSDI_FrameType)BitConverter.ToUInt32(array, 43),
                    colourFormat = (MagewellSDI_ColourFormat)BitConverter.ToUInt32(array, 47),
                    quantizationRange = (MagewellSDI_QuantizationRange)BitConverter.ToUInt32(array, 51),
                    saturationRange = (MagewellSDI_SaturationRange)BitConverter.ToUInt32(array, 55)
                };
            }
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct MagewellSDI_SPIFlashData
        {
            public byte byReportID;
            public uint dwAddress;
            public ushort cbData;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)] public byte[] abyData;
        }

        public enum MagewellSDI_ColourFormat
        {
            UNKNOWN = 0,
            RGB = 1,
            YUV601 = 2,
            YUV709 = 3,
            YUV2020 = 4,
            YUV2020C = 5,

        }
        public enum MagewellSDI_VideoLockedState
        {
            No_Signal = 0,
            Unsupported_Signal = 1,
            Locking = 2,
            Locked = 3
        }

        public enum MagewellSDI_FrameType
        {
            _2D = 0,
            _3D_TOP_AND_BOTTOM_FULL = 1,
            _3D_TOP_AND_BOTTOM_HALF = 2,
            _3D_SIDE_BY_SIDE_FULL = 3,
            _3D_SIDE_BY_SIDE_HALF = 4,
        }
        public enum MagewellSDI_QuantizationRange
        {
            UNKNOWN = 0,
            FULL = 1,
            LIMITED = 2,
        }
        public enum MagewellSDI_SaturationRange
        {
            UNKNOWN = 0,
            FULL = 1,
            LIMITED = 2,
            EXTENDED_GAMUT = 3,
        }

        #endregion

        #region Control Bytes and Report ID enums and classes
        /// <summary>
        /// Values overlap, for example ICDtoPC and rep_SwitchStatus are both 0x01, because routing
        /// codes and report types sit at different positions in a UART frame; a byte's meaning
        /// depends on its position.
        /// </summary>
        public enum MagewellSDI_ControlByte : byte
        {
            StartOfString = 0xE0,
            EndOfString = 0xE1,
            Heartbeat = 0xC0,
            ICDtoPC = 0x01,
            PCtoICD = 0x02,
            ICDtoRemote = 0x03,
            RemotetoICD = 0x04,
            RemoteToPC = 0x05,
            PCtoRemote = 0x06,
            GenericText = 0xFF,   // Not suitable for sending large amounts of data e.g. > 32 bytes because it eats the UART queue on the device.
            rep_SwitchStatus = 0x01,
            rep_ShortText = 0x02,
            rep_LongText = 0x03,
            rep_ICDLED = 0x04,
            rep_DeviceInformationQuery = 0x05,
            rep_DeviceInformationResponse = 0x06,
            rep_Temp = 0x07,
            rep_SetSerial = 0x08
        }


        /// <summary>
        /// Filled by Marshal.PtrToStructure from a received frame. The enum is byte-based, so every
        /// field is one byte: start, routing, type, temperature, end.
        /// </summary>
        public struct MagewellSDI_UARTTemperatureReport
        {
            public MagewellSDI_ControlByte StartByte;
            public MagewellSDI_ControlByte reportRouting;
            public MagewellSDI_ControlByte reportType;
            public byte Temperature;
            public MagewellSDI_ControlByte EndByte;
        }

        public struct MagewellSDI_FlashConfigData
        {
            public int SerialNumber;
            /// <summary>
            /// Whole days since the fixed origin date used by ShippedDate.
            /// </summary>
            private int shippedDateDays;
            public bool EnableUART;
            public bool DaughterBoardPresent;
            public Version VideoBoardVersion;
            public Version DaughterBoardVersion;

            public DateTime ShippedDate
            {
                get
                {
                    DateTime origin = new DateTime(2018, 1, 1);
                    return origin.AddDays(shippedDateDays);
                }
                set
                {
                    // The cast drops the fractional day, so any time during a day stores that
                    // day's count.
                    shippedDateDays = (short)(value - new DateTime(2018, 1, 1)).TotalDays;
                }
            }

            /// <summary>
            /// Fixed 14-byte layout: serial at 0–3, day count at 4–7, UART flag at 8, daughter
            /// board flag at 9, video board major/minor at 10–11 and daughter board major/minor at
            /// 12–13. A null version leaves its two bytes zero, and Convert.ToByte throws
            /// OverflowException for a version part above 255.
            /// </summary>
            public byte[] ToByteArray()
            {
                Byte[] toWrite = new Byte[
                    //SerialNumber = 4
                    4 +
                    //shippedDateDays = 4
                    4 +
                    //EnableUART = 1
                    1 +
                    //DaughterBoardPresent = 1
                    1 +
                    //VideoBoardVersion.Major/Minor = 2
                    2 +
                    //DaughterBoardVersion.Major/Minor = 2
                    2];

                BitConverter.GetBytes(SerialNumber).CopyTo(toWrite, 0);
                BitConverter.GetBytes(shippedDateDays).CopyTo(toWrite, 4);
                toWrite[8] = Convert.ToByte(EnableUART);
                toWrite[9] = Convert.ToByte(DaughterBoardPresent);
                if (VideoBoardVersion != null)
                {
                    toWrite[10] = Convert.ToByte(VideoBoardVersion.Major);
                    toWrite[11] = Convert.ToByte(VideoBoardVersion.Minor);
                }
                if (DaughterBoardVersion != null)
                {
                    toWrite[12] = Convert.ToByte(DaughterBoardVersion.Major);
                    toWrite[13] = Convert.ToByte(DaughterBoardVersion.Minor);
                }

                return toWrite;
            }

            /// <summary>
            /// Reads the same layout starting at Offset. When fewer than 14 bytes follow it, the
            /// default record is returned, with UART disabled and both versions null.
            /// </summary>
            public static MagewellSDI_FlashConfigData FromByteArray(byte[] byteArray, int Offset)
            {
                MagewellSDI_FlashConfigData toReturn = new MagewellSDI_FlashConfigData();
                if (byteArray.Length >= 14 + Offset)
                {
                    toReturn.SerialNumber = BitConverter.ToInt32(byteArray, Offset);
                    int dateSeconds = BitConverter.ToInt32(byteArray, 4 + Offset);
                    // The stored integer is added as days, so 10 gives ten days after the origin.
                    toReturn.ShippedDate = new DateTime(2018, 1, 1).AddDays(dateSeconds);
                    toReturn.EnableUART = Convert.ToBoolean(byteArray[8 + Offset]);
                    toReturn.DaughterBoardPresent = Convert.ToBoolean(byteArray[9 + Offset]);
                    int Major = Convert.ToInt32(byteArray[10 + Offset]);
                    int Minor = Convert.ToInt32(byteArray[11 + Offset]);
                    toReturn.VideoBoardVersion = new Version(Major, Minor);
                    Major = Convert.ToInt32(byteArray[12 + Offset]);
                    Minor = Convert.ToInt32(byteArray[13 + Offset]);
                    toReturn.DaughterBoardVersion = new Version(Major, Minor);
                }

                return toReturn;
            }
        }


        #endregion

        #region HID Report IDs

        private static class MagewellSDI_ReportIDs
        {
            public const byte RID_VIDEO_SIGNAL_STATUS = 0x11;
            public const byte RID_SPI_FLASH_ERASE = 0xF1;
            public const byte RID_SPI_FLASH_READ_ADDR = 0xF2;
            public const byte RID_SPI_FLASH_DATA = 0xF3;
            public const byte RID_SPI_FLASH_WIP = 0xF4;

            public const byte FirmwareVersion = 0x10;
            public const byte SystemOptions = 0x30;

            public const byte UARTOpen = 0x50;
            public const byte UARTClose = 0x51;
            public const byte UARTData = 0x52;
            public const byte UARTStatus = 0x53;

            public const byte TemperatureSensor = 0x58;
            public const byte GPIO_IN = 0x59;
            public const byte GPIO_OUT_SET = 0x5A;
            public const byte GPIO_OUT_CLEAR = 0x5B;
        }

        #endregion

        /// <summary>
        /// Null when no matching device was enumerated, in which case IsConnected returns false.
        /// </summary>
        private HidLibrary.HidDevice device;
        int vid = 0x2935;
        int[] pids = { 0x0007 };
        MagewellSDI_VideoSignalStatus videoSignalStatus;
        /// <summary>
        /// Read once in the constructor; the GCSTrigger loop uses VideoBoardVersion and EnableUART
        /// to decide what to poll.
        /// </summary>
        internal MagewellSDI_FlashConfigData manufactureData;
        /// <summary>
        /// Temperature for version 1.0 video boards, set by GCSTrigger from UART temperature
        /// reports; it stays -1 until one arrives.
        /// </summary>
        internal float SDI_V1_TempReading = -1;

        /// <summary>
        /// Start of the flash area that holds the configuration record; the erase, read and write
        /// all use this address.
        /// </summary>
        UInt32 ReservedFlashStartAddress = 0x1FD000;

        public MagewellSDI()
        {
            device = HidLibrary.HidDevices.Enumerate(vid, pids).FirstOrDefault();
            if (device != null)
            {
                USBSDI_DeviceInformation.VideoDeviceName = TriggerDeviceType.XI100D_SDI.ToString();

                device.OpenDevice();
                byte[] data = new byte[0];
                // Product and serial strings come back as UTF-16 bytes, so they are decoded as
                // Unicode and padding nulls are trimmed.
                device.ReadProduct(out data);
                USBSDI_DeviceInformation.DirectShowVideoStreamName = Encoding.Unicode.GetString(data).Trim('\0');
                device.ReadSerialNumber(out data);
                USBSDI_DeviceInformation.FactorySerialNumber = Encoding.Unicode.GetString(data).Trim('\0');

                HidLibrary.HidReport report = new HidLibrary.HidReport(5);
                // Reading flash takes two steps: this output report sets the read address, then
                // the RID_SPI_FLASH_DATA input report returns the bytes.
                report.ReportId = MagewellSDI_ReportIDs.RID_SPI_FLASH_READ_ADDR;
                report.Data = BitConverter.GetBytes(ReservedFlashStartAddress);
                device.WriteReport(report);

                byte[] config = new byte[7 + 256];
                config[0] = MagewellSDI_ReportIDs.RID_SPI_FLASH_DATA;
                device.GetInputReport(ref config);

                // The reply starts with the report ID, four address bytes and two length bytes, so
                // the record begins at offset 7, the same position WriteToFlash writes it to.
                manufactureData = MagewellSDI_FlashConfigData.FromByteArray(config, 7);

                byte[] reportArray = new byte[225];
                reportArray[0] = 0x01;
                if (device.GetInputReport(ref reportArray))
                {
                    // Version bytes from report 0x01: major at 14, minor at 13 and revision
                    // little-endian in 11 and 12. For example, 11 = 0x34 and 12 = 0x12 give
                    // revision 0x1234 (4660). The version stays unset if the report fails.
                    int maj = reportArray[14];
                    int min = reportArray[13];
                    int rev = reportArray[11] | (reportArray[12] << 8);
                    USBSDI_DeviceInformation.FirmwareVersion = new Version(maj, min, rev);

                }

                if (manufactureData.EnableUART)
                {
                    // Closing and then reopening after 20 ms leaves the UART open at the default
                    // speed. The single read's result is not kept, so bytes already waiting are
                    // dropped.
                    CloseUART();
                    Thread.Sleep(20);
                    OpenUART();
                    ReadSerialBytes();
                }
            }
        }

        /// <summary>
        /// Erases a 4096-byte block at the reserved address and polls RID_SPI_FLASH_WIP until its
        /// second byte is no longer 1 or a read fails. It then writes one 256-byte page with data
        /// placed after the address and length fields, and waits again. Data longer than 256 bytes
        /// returns after the erase without writing.
        /// </summary>
        public void WriteToFlash(byte[] data)
        {
            bool success;
            HidLibrary.HidReport report = new HidLibrary.HidReport(9);
            report.ReportId = MagewellSDI_ReportIDs.RID_SPI_FLASH_ERASE;
            BitConverter.GetBytes(ReservedFlashStartAddress).CopyTo(report.Data, 0);
            BitConverter.GetBytes(4096).CopyTo(report.Data, 4);

            success = device.WriteReport(report);

            byte[] response = new byte[2];
            response[0] = MagewellSDI_ReportIDs.RID_SPI_FLASH_WIP;

            // The wait has no delay between polls.
            do
            {
                success = device.GetInputReport(ref response);
            } while (success && response[1] == 1);

            if (data.Length > 256)
                return;

            HidLibrary.HidReport report2 = new HidLibrary.HidReport(7 + 256);
            report2.ReportId = MagewellSDI_ReportIDs.RID_SPI_FLASH_DATA;
            BitConverter.GetBytes(ReservedFlashStartAddress).CopyTo(report2.Data, 0);
            BitConverter.GetBytes((UInt16)256).CopyTo(report2.Data, 4);
            data.CopyTo(report2.Data, 6);

            success = device.WriteReport(report2);
            do
            {
                success = device.GetInputReport(ref response);
            } while (success && response[1] == 1);
        }

        public bool IsConnected
        {
            get
            {
                if (device != null)
                {
                    return device.IsConnected;
                }
                return false;
            }
        }

        internal DeviceInformation USBSDI_DeviceInformation = new DeviceInformation();

        public bool OpenUART()
        {
            return OpenUART(115200);
        }
        /// <summary>
        /// The speed goes into Data[0..3] in machine byte order, followed by three fixed setting
        /// bytes.
        /// </summary>
        public bool OpenUART(uint speed)
        {
            HidLibrary.HidReport ReportToSend = new HidLibrary.HidReport(8);
            ReportToSend.ReportId = MagewellSDI_ReportIDs.UARTOpen;
            BitConverter.GetBytes(speed).CopyTo(ReportToSend.Data, 0);
            ReportToSend.Data[4] = 0x01;
            ReportToSend.Data[5] = 0x00;
            ReportToSend.Data[6] = 0x08;

            return device.WriteReport(ReportToSend);
        }

        public bool CloseUART()
        {
            HidLibrary.HidReport ReportToSend = new HidLibrary.HidReport(1);
            ReportToSend.ReportId = MagewellSDI_ReportIDs.UARTClose;

            return device.WriteReport(ReportToSend);
        }

        /// <summary>
        /// Returns byte 1 of the GPIO_IN input report, whose bits 0 and 1 are the two inputs
        /// GCSTrigger polls. 0xFF marks a failed read.
        /// </summary>
        public byte GetGPIOStatus()
        {
            byte[] returnData = new byte[5];
            returnData[0] = MagewellSDI_ReportIDs.GPIO_IN;
            if (device.GetInputReport(ref returnData))
            {
                return returnData[1];
            }

            return 0xFF;
        }

        /// <summary>
        /// Colour masks are red 0x01, blue 0x02 and green 0x04, and All combines them into 0x07; an
        /// unlisted colour leaves 0 and changes no output. OFF sends GPIO_OUT_SET, and every other
        /// state sends GPIO_OUT_CLEAR.
        /// </summary>
        public bool SetLEDState(LEDSignal signal)
        {
            byte productValue = 0;

            switch (signal.targetColour)
            {
                case LED_Colour.Red:
                    productValue = 0x01;
                    break;
                case LED_Colour.Green:
                    productValue = 0x04;
                    break;
                case LED_Colour.Blue:
                    productValue = 0x02;
                    break;
                case LED_Colour.All:
                    productValue = 0x07;
                    break;
            }

            HidLibrary.HidReport ReportToSend = new HidLibrary.HidReport(1 + 4);

            if (signal.targetState == LED_State.OFF)
                ReportToSend.ReportId = MagewellSDI_ReportIDs.GPIO_OUT_SET; // it's a clear
            else
                ReportToSend.ReportId = MagewellSDI_ReportIDs.GPIO_OUT_CLEAR; // it's a set
            ReportToSend.Data[0] = productValue;

            return device.WriteReport(ReportToSend);
        }

        /// <summary>
        /// Fetches one UARTData input report, in which byte 3 is the received count and the bytes
        /// start at index 4; a count of 5 returns indices 4 to 8. Returns an empty array when the
        /// read fails or nothing was received, and at most 128 bytes because of the buffer size.
        /// </summary>
        public byte[] ReadSerialBytes()
        {
            byte[] ToReturn = new byte[0];
            byte[] returnData = new byte[128 + 4];
            returnData[0] = MagewellSDI_ReportIDs.UARTData;
            if (device.GetInputReport(ref returnData))
            {
                if (returnData[3] != 0)
                {
                    int count = Convert.ToInt32(returnData[3]);
                    ToReturn = (from x in returnData.Skip(4).Take(count)
                                select x).ToArray();
                }
            }
            return ToReturn;
        }

        /// <summary>
        /// Frame rate is 10,000,000 divided by dwFrameDuration, truncated; a duration of 166833
        /// gives 59. The rate is 0 when the duration is 0 or the read fails, and a failed read
        /// leaves the previous videoSignalStatus fields in the result.
        /// </summary>
        public ActiveStatus UpdateActiveStatus()
        {
            videoSignalStatusArray[0] = (byte)MagewellSDI_ReportIDs.RID_VIDEO_SIGNAL_STATUS;
            int freq = 0;
            if(device.GetInputReport(ref videoSignalStatusArray))
            {               
                videoSignalStatus = MagewellSDI_VideoSignalStatus.FromByteArray(videoSignalStatusArray);
                if(videoSignalStatus.dwFrameDuration != 0)
                    freq = (int)(10000000.0 / videoSignalStatus.dwFrameDuration);
            }

            float temp = SDI_V1_TempReading;

            // if not V1.0
            if (manufactureData.VideoBoardVersion != new Version(1, 0))
            {
                byte[] returnData = new byte[5];
                returnData[0] = MagewellSDI_ReportIDs.TemperatureSensor;
                if (device.GetInputReport(ref returnData))
                {
                    temp = BitConverter.ToInt32(returnData, 1) / 10.0F;
                }
            }

            return new ActiveStatus
            {
                SignalLocked = videoSignalStatus.signalState == MagewellSDI_VideoLockedState.Locked,
                Width = (int)videoSignalStatus.cx,
                Height = (int)videoSignalStatus.cy,
                Frequency = freq,
                Temperature = temp
            };
        }

        /// <summary>
        /// Reused buffer of 59 bytes, enough for the highest field FromByteArray reads: 4 bytes at
        /// offset 55.
        /// </summary>
        byte[] videoSignalStatusArray = new byte[59];
        /// <summary>
        /// Dispatches on exact runtime type. A byte or byte array goes out over the UART;
        /// MagewellSDI_ControlByte[] is included because its underlying type is byte, so the cast
        /// to byte[] works. A string is sent as ASCII bytes and an LEDSignal goes to SetLEDState;
        /// anything else returns false. Every branch returns a boxed bool.
        /// </summary>
        public object ProcessWorkQueueItem(object objectToSend)
        {
            if (objectToSend.GetType() == typeof(byte))
                return SendByteViaUART((byte)objectToSend);
            else if (objectToSend.GetType() == typeof(MagewellSDI_ControlByte[]) ||
                objectToSend.GetType() == typeof(byte[]))
                return SendByteArrayViaUART(objectToSend);
            else if (objectToSend.GetType() == typeof(String))
                return SendByteArrayViaUART(Encoding.ASCII.GetBytes((string)objectToSend));
            else if (objectToSend.GetType() == typeof(LEDSignal))
                return SetLEDState((LEDSignal)objectToSend);
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Single-byte UART write: after two fixed leading bytes, Data[2] holds the length 1 and
        /// Data[3] the byte.
        /// </summary>
        private bool SendByteViaUART(byte ByteToSend)
        {
            HidLibrary.HidReport ReportToSend = new HidLibrary.HidReport(0x83);
            ReportToSend.ReportId = MagewellSDI_ReportIDs.UARTData;
            ReportToSend.Data[0] = 0xCC;
            ReportToSend.Data[1] = 0xCC;
            ReportToSend.Data[2] = 0x01;
            ReportToSend.Data[3] = ByteToSend;

            return device.WriteReport(ReportToSend);
        }
        /// <summary>
        /// Same framing as SendByteViaUART, with the array length in Data[2]; the cast to byte
        /// keeps only the low 8 bits of that length. The payload must fit the report's data area
        /// from index 3.
        /// </summary>
        private bool SendByteArrayViaUART(object arrayToSend)
        {
            HidLibrary.HidReport ReportToSend = new HidLibrary.HidReport(0x83);
            ReportToSend.ReportId = MagewellSDI_ReportIDs.UARTData;
            ReportToSend.Data[0] = 0xCC;
            ReportToSend.Data[1] = 0xCC;
            ReportToSend.Data[2] = (byte)((byte[])arrayToSend).Length;
            ((byte[])arrayToSend).CopyTo(ReportToSend.Data, 3);

            return device.WriteReport(ReportToSend);
        }
    }
}
