/*
 * Records incoming bitmaps into an MPEG-4 file and moves finished recordings into a media folder.
 * StartRecording only picks a temporary file path and sets IsRecording; the first AddFrame opens
 * the writer at that frame's size, and each frame is stamped with the wall-clock time since the
 * first one. StopRecording closes the writer and, when media is stored locally, moves the file
 * into the media folder, returning its path or null. One static lock serializes these calls across
 * all instances, and GetFullPathToFileWithIdentifer later finds a stored file by identifier.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using AForge.Video.FFMPEG;
using NLog;

namespace Bravevex.Endoscopy.ImageCaptureService.VideoCapture
{
    internal class AforgeVideoCaptureWrapper
    {
        /// <summary>
        /// Default media folder: a media subfolder next to the running assembly.
        /// </summary>
        private static readonly string _storedMediaFileDirectory = Path.Combine(Directory.GetParent(Assembly.GetExecutingAssembly().Location).FullName, "media");
        /// <summary>
        /// Read once when the type initializes, so later changes to the setting are not seen.
        /// </summary>
        private static readonly string _storedMediaFileDirectoryConfig = Settings.StoredMediaFileDirectory;

        /// <summary>
        /// Override directory, <see cref="_storedMediaFileDirectoryConfig"/>, can be set via the configuration file - use the default,
        /// <see cref="_storedMediaFileDirectory"/>, if not set.
        /// </summary>
        private static string StoredMediaDirectory => (!string.IsNullOrWhiteSpace(_storedMediaFileDirectoryConfig) ? _storedMediaFileDirectoryConfig : _storedMediaFileDirectory).Trim();

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Static, so one lock covers every instance of this class, not just one recorder.
        /// </summary>
        private static readonly object RecordingLock = new object();

        /// <summary>
        /// Null until the first frame is written; later frames are timed relative to it.
        /// </summary>
        private DateTime? _videoRecordingFirstFrame;
        private VideoFileWriter _videoWriter;
        /// <summary>
        /// Temporary file for the current recording, named after the identifier given to
        /// StartRecording.
        /// </summary>
        private string _currentTempFilePath;

        public bool IsRecording { get; private set; }

        /// <summary>
        /// Returns false only when a needed directory cannot be created: if the media folder fails,
        /// any current recording continues, but if the temporary folder fails, the current
        /// recording has already been stopped.
        /// </summary>
        public bool StartRecording(string uniqueIdentifier)
        {
            lock (RecordingLock)
            {
                if (Settings.StoreMediaLocally)
                {
                    if (!Directory.Exists(StoredMediaDirectory))
                    {
                        try
                        {
                            Directory.CreateDirectory(StoredMediaDirectory);
                            Logger.Info("Created media directory at {0}", StoredMediaDirectory);
                        }
                        catch (Exception e)
                        {
                            Logger.Error(e, "Failed to create directory");
                            return false;
                        }
                    }
                }

                if (IsRecording)
                {
                    // The C# lock is reentrant, so this nested call does not deadlock; its
                    // returned path is discarded, although the file is still moved as
                    // StopRecording does.
                    StopRecording();
                }
                _videoRecordingFirstFrame = null;

                string directory = Path.Combine(Path.GetTempPath(), "ems-temp-media");
                if (!Directory.Exists(directory))
                {
                    Logger.Info("Temporary media directory does not exist. Attempting to create at {0}", directory);
                    try
                    {
                        Directory.CreateDirectory(directory);
                        Logger.Info("Created temporary media directory at {0}", directory);
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e, "Failed to create directory");
                        return false;
                    }
                }

                // No file is created here; the writer opens this path on the first AddFrame.
                var fileName = $"{uniqueIdentifier}.mp4";
                _currentTempFilePath = Path.Combine(directory, fileName);

                IsRecording = true;

                return true;
            }
        }

        /// <summary>
        /// Returns the final path when a file was written, otherwise null, and resets all recording
        /// state either way, so calling it while not recording has no other effect.
        /// </summary>
        public string StopRecording()
        {
            lock (RecordingLock)
            {
                if (_videoWriter != null)
                {
                    if (_videoWriter.IsOpen)
                    {
                        _videoWriter.Close();
                    }
                    _videoWriter = null;
                }

                if (_currentTempFilePath != null)
                {
                    string newFilePath = null;
                    // When media is not stored locally, the file stays in the temporary folder and
                    // that path is returned.
                    if (Settings.StoreMediaLocally)
                    {
                        var videoFileName = Path.GetFileName(_currentTempFilePath);
                        // If no frame ever arrived the temp file does not exist, nothing is moved
                        // and no path is returned. A file of the same name in the media directory
                        // is replaced, as File.Move throws if the target already exists.
                        if (File.Exists(_currentTempFilePath))
                        {
                            newFilePath = Path.Combine(StoredMediaDirectory, videoFileName);
                            File.Delete(newFilePath);
                            File.Move(_currentTempFilePath, newFilePath);
                        }
                    }
                    else if (File.Exists(_currentTempFilePath))
                    {
                        newFilePath = _currentTempFilePath;
                    }

                    _currentTempFilePath = null;
                    _videoRecordingFirstFrame = null;
                    IsRecording = false;

                    return newFilePath;
                }

                _currentTempFilePath = null;
                _videoRecordingFirstFrame = null;
                IsRecording = false;

                return null;
            }
        }

        public void AddFrame(Bitmap frame)
        {
            lock (RecordingLock)
            {
                // Frames are dropped when not recording, or when a writer exists but is already
                // closed.
                if (!IsRecording || _videoWriter != null && !_videoWriter.IsOpen)
                {
                    return;
                }

                if (_videoWriter == null)
                {
                    _videoWriter = new VideoFileWriter();
                    var videoBitrate = Settings.VideoBitrate;
                    var videoFps = Settings.VideoAvgFps;
                    // The writer takes its size from the first frame; frame rate and bitrate come
                    // from settings.
                    _videoWriter.Open(_currentTempFilePath, frame.Width, frame.Height, videoFps, VideoCodec.MPEG4, videoBitrate);
                }

                if (!_videoRecordingFirstFrame.HasValue)
                {
                    _videoRecordingFirstFrame = DateTime.Now;
                    _videoWriter.WriteVideoFrame(frame, TimeSpan.FromSeconds(0));
                }
                else
                {
                    // Timestamps follow wall-clock time, so a frame arriving 40 ms after the first
                    // is written at 0.04 s whatever the nominal frame rate.
                    _videoWriter.WriteVideoFrame(frame, (DateTime.Now - _videoRecordingFirstFrame.Value));
                }
            }
        }

        /// <summary>
        /// Needs exactly one match; a missing folder, no file or several matching files all give
        /// null.
        /// </summary>
        public static string GetFullPathToFileWithIdentifer(string identifier)
        {
            if (!Directory.Exists(StoredMediaDirectory))
            {
                return null;
            }

            // The pattern needs an underscore before the identifier, so a file saved as
            // uniqueIdentifier.mp4 is found only when uniqueIdentifier ends with an underscore
            // followed by this identifier.
            var fileList = Directory.EnumerateFiles(StoredMediaDirectory, $"*_{identifier}.mp4").ToList();
            if (fileList.Count() == 1)
            {
                // There's only one file, return! Its path already starts with the directory.
                return fileList[0];
            }
            // The file either doesn't exist, or there's more than one file that matches the id somehow
            return null;                
        }
    }
}
