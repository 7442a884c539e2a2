/*
 * Gives each PellaBex test its own temp folder and points the process-wide STUB_DEVICES variable
 * at it, so device code in the same process reads its files there; Dispose clears the variable and
 * deletes the folder. Because the variable belongs to the whole process, the most recently created
 * instance decides where device code looks.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace PellaBex.Tests
{
    /// <summary>
    /// A fresh STUB_DEVICES folder for one test, removed again on Dispose.
    /// </summary>
    public sealed class StubDevices : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "stub-devices-" + Guid.NewGuid().ToString("N"));

        public StubDevices()
        {
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("STUB_DEVICES", Root);
        }

        /// <summary>
        /// Both Write overloads create missing parent folders and replace any existing file.
        /// </summary>
        public void Write(string relativePath, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Root, relativePath)));
            File.WriteAllText(Path.Combine(Root, relativePath), text);
        }

        public void Write(string relativePath, byte[] bytes)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Root, relativePath)));
            File.WriteAllBytes(Path.Combine(Root, relativePath), bytes);
        }

        /// <summary>Attaches the XI100D dongle with a flash config for the given board version.</summary>
        public void AttachXi100d(Version boardVersion, bool enableUart = true)
        {
            // The flash config is turned into bytes by the config class itself; only the board
            // version and the UART flag vary between calls.
            var config = new MagewellSDI.MagewellSDI_FlashConfigData { SerialNumber = 1234, EnableUART = enableUart, VideoBoardVersion = boardVersion, DaughterBoardVersion = new Version(1, 0) };
            Write("xi100d/flash", config.ToByteArray());
            // The gpio file starts at 0, the level Pulse returns to.
            Write("xi100d/gpio", "0");
        }

        public static T WaitFor<T>(ConcurrentQueue<T> queue, int timeoutMs = 3000)
        {
            var watch = Stopwatch.StartNew();
            T item;
            // Polls every 10 ms. When the default 3 s is up, it fails the test with an assertion
            // rather than returning a default value.
            while (!queue.TryDequeue(out item))
            {
                Assert.True(watch.ElapsedMilliseconds < timeoutMs, "timed out waiting for an event");
                Thread.Sleep(10);
            }
            return item;
        }

        public void Dispose()
        {
            // The variable is cleared before the folder is deleted.
            Environment.SetEnvironmentVariable("STUB_DEVICES", null);
            Directory.Delete(Root, true);
        }
    }
}
