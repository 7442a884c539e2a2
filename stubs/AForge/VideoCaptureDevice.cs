// Stand-in for AForge.Video.DirectShow's VideoCaptureDevice, no DirectShow: the frames are the image
// files of the device's folder in name order, looping, about 25 a second. The folder is read again on
// each pass, so an emptied folder stops the frames as a lost signal would; an image that cannot be read
// when its turn comes (gone, or not an image) gives no frame and ends that pass.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;

namespace AForge.Video.DirectShow
{
    public class VideoCapabilities
    {
        internal VideoCapabilities(Size frameSize)
        {
            FrameSize = frameSize;
        }

        public Size FrameSize { get; }
    }

    public class VideoCaptureDevice
    {
        static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png", ".bmp" };
        readonly string _folder;
        readonly Dictionary<string, Bitmap> _images = new Dictionary<string, Bitmap>();
        readonly ManualResetEvent _stopEvent = new ManualResetEvent(false);
        Thread _thread;

        public VideoCaptureDevice(string deviceMoniker)
        {
            _folder = deviceMoniker;
        }

        public event NewFrameEventHandler NewFrame;

        public VideoCapabilities[] VideoCapabilities =>
            ImageFiles().Select(f => Load(f).Size).Distinct().Select(s => new VideoCapabilities(s)).ToArray();

        public VideoCapabilities VideoResolution { get; set; }

        public void Start()
        {
            _stopEvent.Reset();
            _thread = new Thread(Run) { IsBackground = true, Name = "Capture " + Path.GetFileName(_folder) };
            _thread.Start();
        }

        public void SignalToStop()
        {
            _stopEvent.Set();
        }

        public void WaitForStop()
        {
            if (_thread != null && _thread != Thread.CurrentThread)
                _thread.Join();
            _thread = null;
        }

        void Run()
        {
            do
            {
                var files = ImageFiles();
                if (files.Length == 0)
                    continue;
                foreach (var file in files)
                {
                    Bitmap image;
                    try { image = Load(file); }
                    catch (Exception) { break; }
                    using (var frame = (Bitmap)image.Clone())
                        NewFrame?.Invoke(this, new NewFrameEventArgs(frame));
                    if (_stopEvent.WaitOne(40))
                        return;
                }
            } while (!_stopEvent.WaitOne(40));
        }

        string[] ImageFiles() => Directory.Exists(_folder)
            ? Directory.GetFiles(_folder).Where(f => ImageExtensions.Contains(Path.GetExtension(f).ToLowerInvariant())).OrderBy(f => f).ToArray()
            : new string[0];

        Bitmap Load(string file)
        {
            if (!_images.TryGetValue(file, out var image))
            {
                using (var original = new Bitmap(file))
                    image = new Bitmap(original);
                _images[file] = image;
            }
            return image;
        }
    }
}
