/*
 * Helpers for video capture and image encoding: finding a DirectShow device moniker by name,
 * turning bitmaps into PNG or JPEG bytes, and an optional beep. JPEG with an explicit quality goes
 * through an image codec and encoder parameters that are looked up once and then cached in static
 * dictionaries keyed by MIME type and by quality. Both encoding paths save a clone of the bitmap
 * to memory and return null for a null or zero-height image.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using AForge.Video.DirectShow;
using NLog;

namespace Bravevex.Endoscopy.ImageCaptureService
{
    public static class Utils
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Filled lazily by GetImageCodecInfo; a MIME type with no encoder is never stored, so it
        /// is searched again on each call.
        /// </summary>
        private static readonly Dictionary<string, ImageCodecInfo> EncoderCodecInfos = new Dictionary<string, ImageCodecInfo>();
        /// <summary>
        /// One EncoderParameters per quality value, built on first use and then handed out shared
        /// to every later caller.
        /// </summary>
        private static readonly Dictionary<int, EncoderParameters> EncoderParamsForQuality = new Dictionary<int, EncoderParameters>();

        public static string GetMonikerForCaptureDevice(string captureDeviceName)
        {
            var videoInputDevices = new FilterInfoCollection(FilterCategory.VideoInputDevice).Cast<FilterInfo>();
            // Exact, case-sensitive name match; the first device with that name wins, and null is
            // returned when none matches.
            var captureDevice = videoInputDevices.FirstOrDefault(fi => fi.Name == captureDeviceName);
            return captureDevice?.MonikerString;
        }

        public static byte[] ConvertBitmapToPngBytes(Bitmap bmp)
        {
            return ConvertBitmapWithImageFormatToBytes(bmp, ImageFormat.Png);
        }

        /// <summary>
        /// Without a quality the default JPEG encoder settings apply; with one, for example 85, the
        /// JPEG codec and a quality parameter of 85 are used, the parameter being created and
        /// cached on the first such call.
        /// </summary>
        public static byte[] ConvertBitmapToJpegBytes(Bitmap bmp, int? quality = null)
        {
            if (!quality.HasValue)
            {
                return ConvertBitmapWithImageFormatToBytes(bmp, ImageFormat.Jpeg);
            }

            var encoderParameters = GetEncoderParametersForQuality(quality.Value);
            var imageCodecInfo = GetImageCodecInfo("image/jpeg");
            return ConvertBitmapWithCodecEncoderToBytes(bmp, imageCodecInfo, encoderParameters);
        }

        public static byte[] ConvertBitmapWithCodecEncoderToBytes(Bitmap bmp, ImageCodecInfo codecInfo, EncoderParameters encoderParameters)
        {
            // A zero height counts as an empty image, and null is returned instead of bytes.
            if ((bmp == null) || (bmp.Height == 0))
            {
                Logger.Info("ConvertBitmapWithCodecEncoderToBytes: Null or zero byte image");
                return null;
            }

            // Encodes a clone that is disposed afterward, so the caller keeps ownership of bmp and
            // must dispose it.
            var memCopy = (Bitmap) bmp.Clone();
            byte[] buffer;
            using (var stream = new MemoryStream())
            {
                memCopy.Save(stream, codecInfo, encoderParameters);
                buffer = stream.ToArray();
            }

            memCopy.Dispose();
            return buffer;
        }

        public static byte[] ConvertBitmapWithImageFormatToBytes(Bitmap bmp, ImageFormat imageFormat)
        {
            if ((bmp == null) || (bmp.Height == 0))
            {
                Logger.Info("ConvertBitmapWithImageFormatToBytes: Null or zero byte image");
                return null;
            }

            var memCopy = (Bitmap) bmp.Clone();
            byte[] buffer;
            using (var stream = new MemoryStream())
            {
                memCopy.Save(stream, imageFormat);
                buffer = stream.ToArray();
            }

            memCopy.Dispose();
            return buffer;
        }

        public static ImageCodecInfo GetImageCodecInfo(string mimeType)
        {
            ImageCodecInfo existing;
            if (EncoderCodecInfos.TryGetValue(mimeType, out existing))
            {
                return existing;
            }

            var imageEncoders = ImageCodecInfo.GetImageEncoders();
            foreach (var imageCodecInfo in imageEncoders)
            {
                if (imageCodecInfo.MimeType == mimeType)
                {
                    EncoderCodecInfos.Add(mimeType, imageCodecInfo);
                    return imageCodecInfo;
                }
            }

            return null;
        }

        public static EncoderParameters GetEncoderParametersForQuality(int quality)
        {
            EncoderParameters existing;
            if (EncoderParamsForQuality.TryGetValue(quality, out existing))
            {
                return existing;
            }

            var encoderParameters = new EncoderParameters(1);
            encoderParameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)quality);
            EncoderParamsForQuality.Add(quality, encoderParameters);
            return encoderParameters;
        }

        /// <summary>
        /// Beeps at 800 Hz for 200 ms only when the SingleBeep setting is on; Console.Beep blocks
        /// for that time.
        /// </summary>
        public static void SingleBeep()
        {
            if (Settings.SingleBeep)
            {
                Console.Beep(800, 200);
            }
        }
    }
}
