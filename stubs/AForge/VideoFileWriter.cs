// Stand-in for AForge.Video.FFMPEG's VideoFileWriter: hands raw frames to Debian's ffmpeg, which
// writes an MPEG-4 .mp4. Each frame stands at its timestamp; the previous frame is repeated to fill a gap.
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace AForge.Video.FFMPEG
{
    public enum VideoCodec
    {
        MPEG4
    }

    public class VideoFileWriter
    {
        Process _ffmpeg;
        int _width, _height, _frameRate;
        long _framesWritten;
        byte[] _lastFrame;

        public bool IsOpen => _ffmpeg != null;

        public void Open(string fileName, int width, int height, int frameRate, VideoCodec codec, int bitRate)
        {
            _width = width;
            _height = height;
            _frameRate = frameRate;
            _framesWritten = 0;
            _lastFrame = null;
            var arguments = $"-y -loglevel error -f rawvideo -pix_fmt bgr24 -s {width}x{height} -r {frameRate} -i - -c:v mpeg4 -b:v {bitRate} -pix_fmt yuv420p -f mp4 \"{fileName}\"";
            _ffmpeg = Process.Start(new ProcessStartInfo("ffmpeg", arguments) { UseShellExecute = false, RedirectStandardInput = true });
        }

        public void WriteVideoFrame(Bitmap frame, TimeSpan timestamp)
        {
            var frameIndex = (long)Math.Round(timestamp.TotalSeconds * _frameRate);
            if (frameIndex < _framesWritten)
                return;
            var input = _ffmpeg.StandardInput.BaseStream;
            for (; _lastFrame != null && _framesWritten < frameIndex; _framesWritten++)
                input.Write(_lastFrame, 0, _lastFrame.Length);
            _lastFrame = ToBgr24(frame);
            input.Write(_lastFrame, 0, _lastFrame.Length);
            _framesWritten = frameIndex + 1;
        }

        public void Close()
        {
            _ffmpeg.StandardInput.Close();
            _ffmpeg.WaitForExit();
            _ffmpeg.Dispose();
            _ffmpeg = null;
        }

        byte[] ToBgr24(Bitmap frame)
        {
            using (var scaled = new Bitmap(_width, _height, PixelFormat.Format24bppRgb))
            {
                // Frames of another size are scaled here to the size given to Open. AForge's
                // writer instead rejects a frame whose size differs from the video's with an
                // ArgumentException.
                using (var graphics = Graphics.FromImage(scaled))
                    graphics.DrawImage(frame, 0, 0, _width, _height);
                var data = scaled.LockBits(new Rectangle(0, 0, _width, _height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                var bytes = new byte[_width * 3 * _height];
                for (var y = 0; y < _height; y++)
                    Marshal.Copy(data.Scan0 + y * data.Stride, bytes, y * _width * 3, _width * 3);
                scaled.UnlockBits(data);
                return bytes;
            }
        }
    }
}
