/*
 * Tests GCSTrigger and the 2253 board class in-process against stub device files, each test using
 * a fresh StubDevices folder into which it writes GPIO values, flash config and UART bytes. Start
 * connects the trigger's triggered and updatedData events to concurrent queues. Pulse raises a
 * GPIO file and sets it back to 0 after 150 ms, so both edges are there to be seen. Tests take
 * events with StubDevices.WaitFor, then sleep and assert the queue is empty to show no extra event
 * followed, and call Stop to check that nothing arrives after it.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace PellaBex.Tests
{
    public class GCSTriggerTests
    {
        /// <summary>
        /// Defaults to auto-detection and falling edges; the 200 ms sleep gives the new trigger
        /// time to start before the test changes any file.
        /// </summary>
        static (GCSTrigger trigger, ConcurrentQueue<TriggerArgs> edges, ConcurrentQueue<object> data) Start(TriggerDeviceType type = TriggerDeviceType.AutoDetect, TriggerEdgeType edge = TriggerEdgeType.FallingEdge)
        {
            var trigger = new GCSTrigger(type, edge);
            var edges = new ConcurrentQueue<TriggerArgs>();
            var data = new ConcurrentQueue<object>();
            trigger.triggered += edges.Enqueue;
            trigger.updatedData += data.Enqueue;
            Thread.Sleep(200);
            return (trigger, edges, data);
        }

        /// <summary>
        /// The value written selects the line: in these tests "1" gives GPIO1 and "2" gives GPIO2.
        /// </summary>
        static void Pulse(StubDevices devices, string gpioFile, string high)
        {
            devices.Write(gpioFile, high);
            Thread.Sleep(150);
            devices.Write(gpioFile, "0");
        }

        [Fact]
        public void Sensoray_board_is_detected_with_its_information_and_reports_falling_edges()
        {
            using (var devices = new StubDevices())
            {
                // A gpio file at 0 is all the board stub needs for auto-detection to find the
                // DLL2253 device.
                devices.Write("mid2253/gpio", "0");
                var (trigger, edges, _) = Start();
                Assert.Equal(TriggerDeviceType.DLL2253, trigger.DeviceType);
                Assert.Equal("Sensoray 2253 Capture A", trigger.deviceInformation.DirectShowVideoStreamName);
                Assert.Equal(2253017, trigger.deviceInformation.DeviceSerial);
                Assert.Equal(new Version(1, 2, 27, 0), trigger.deviceInformation.FirmwareVersion);
                Assert.True(trigger.GetVideoSignalStatus().SignalLocked);

                Pulse(devices, "mid2253/gpio", "1");
                var edge = StubDevices.WaitFor(edges);
                Assert.Equal(TriggerEdgeType.FallingEdge, edge.EdgeType);
                Assert.Equal(GPIO.GPIO1, edge.gpio);
                // After the single falling edge, 200 ms of silence shows that the rising edge of
                // the same pulse was not reported.
                Thread.Sleep(200);
                Assert.Empty(edges);
                trigger.Stop();
            }
        }

        [Fact]
        public void Both_passes_rising_and_falling_edges()
        {
            using (var devices = new StubDevices())
            {
                devices.Write("mid2253/gpio", "0");
                var (trigger, edges, _) = Start(TriggerDeviceType.DLL2253, TriggerEdgeType.Both);
                Pulse(devices, "mid2253/gpio", "1");
                // With Both, one pulse gives exactly two events, rising first and falling second.
                Assert.Equal(TriggerEdgeType.RisingEdge, StubDevices.WaitFor(edges).EdgeType);
                Assert.Equal(TriggerEdgeType.FallingEdge, StubDevices.WaitFor(edges).EdgeType);
                trigger.Stop();
            }
        }

        [Fact]
        public void Stopped_triggers_report_no_more_edges()
        {
            using (var devices = new StubDevices())
            {
                devices.Write("mid2253/gpio", "0");
                var (trigger, edges, _) = Start(TriggerDeviceType.DLL2253, TriggerEdgeType.Both);
                trigger.Stop();
                Thread.Sleep(100);
                Pulse(devices, "mid2253/gpio", "1");
                Thread.Sleep(200);
                Assert.Empty(edges);

                // Stopped before its polling thread has started.
                devices.AttachXi100d(new Version(1, 1));
                // Stopped right after construction, before its polling thread has begun.
                var dongle = new GCSTrigger(TriggerDeviceType.XI100D_SDI, TriggerEdgeType.Both);
                dongle.triggered += edges.Enqueue;
                dongle.Stop();
                Pulse(devices, "xi100d/gpio", "1");
                Thread.Sleep(200);
                Assert.Empty(edges);
            }
        }

        [Fact]
        public void Sensoray_interpolate_mode_reads_back_what_was_set()
        {
            using (var devices = new StubDevices())
            {
                devices.Write("mid2253/gpio", "0");
                // Uses the board class directly, without a trigger; the value set must come back
                // from the getter.
                var board = new Sensoray2253();
                board.InterpolateMode = S2253_InterpolateMode.On;
                Assert.Equal(S2253_InterpolateMode.On, board.InterpolateMode);
                board.Disconnect();
            }
        }

        [Fact]
        public void Example_in_a_64_bit_process_reads_the_board_through_the_x64_library()
        {
            using (var devices = new StubDevices())
            {
                devices.Write("mid2253/gpio", "0");
                // The example runs from its own folder holding only these copies, next to a
                // mid2253.dll that the process cannot load, so its output shows which library it
                // used.
                var folder = Path.Combine(devices.Root, "example");
                Directory.CreateDirectory(folder);
                foreach (var file in new[] { "PellaBexExample.exe", "PellaBex.dll", "HidLibrary.dll", "mid2253_x64.dll" })
                    File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(folder, file));
                // A 32-bit build of the library, which a 64-bit process cannot load.
                File.WriteAllBytes(Path.Combine(folder, "mid2253.dll"), new byte[] { (byte)'M', (byte)'Z', 0x90, 0 });

                var start = new ProcessStartInfo("mono", "PellaBexExample.exe 1") { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardOutput = true };
                using (var example = Process.Start(start))
                {
                    var output = example.StandardOutput.ReadToEnd();
                    example.WaitForExit();
                    // The check is only meaningful when the runner itself is 64-bit.
                    Assert.True(Environment.Is64BitProcess);
                    Assert.Contains("DeviceType: DLL2253", output);
                    Assert.Contains("FirmwareVersion: 1.2.27.0", output);
                    Assert.Contains("Stopped", output);
                }
            }
        }

        [Fact]
        public void Nothing_attached_is_not_detected()
        {
            using (new StubDevices())
            {
                // With an empty devices folder, auto-detection and both explicit types give
                // NotDetected, and the explicit one has no signal status.
                Assert.Equal(TriggerDeviceType.NotDetected, new GCSTrigger().DeviceType);
                var explicitSensoray = new GCSTrigger(TriggerDeviceType.DLL2253, TriggerEdgeType.FallingEdge);
                Assert.Equal(TriggerDeviceType.NotDetected, explicitSensoray.DeviceType);
                Assert.Null(explicitSensoray.GetVideoSignalStatus());
                Assert.Equal(TriggerDeviceType.NotDetected, new GCSTrigger(TriggerDeviceType.XI100D_SDI, TriggerEdgeType.FallingEdge).DeviceType);
            }
        }

        [Fact]
        public void Magewell_dongle_is_detected_and_reports_both_gpio_lines_and_its_signal()
        {
            using (var devices = new StubDevices())
            {
                devices.AttachXi100d(new Version(1, 1));
                var (trigger, edges, _) = Start();
                Assert.Equal(TriggerDeviceType.XI100D_SDI, trigger.DeviceType);
                Assert.Equal("XI100DUSB-SDI Video", trigger.deviceInformation.DirectShowVideoStreamName);
                Assert.Equal(new Version(1, 4, 301), trigger.deviceInformation.FirmwareVersion);

                var status = trigger.GetVideoSignalStatus();
                Assert.True(status.SignalLocked);
                // Compares the status as a tuple: width, height, frequency and temperature, all
                // from the stub.
                Assert.Equal((1920, 1080, 25, 41.5f), (status.Width, status.Height, status.Frequency, status.Temperature));

                Pulse(devices, "xi100d/gpio", "1");
                Assert.Equal(GPIO.GPIO1, StubDevices.WaitFor(edges).gpio);
                // A second pulse on value "2" must come through as a falling edge on GPIO2.
                Pulse(devices, "xi100d/gpio", "2");
                var second = StubDevices.WaitFor(edges);
                Assert.Equal((GPIO.GPIO2, TriggerEdgeType.FallingEdge), (second.gpio, second.EdgeType));
                Thread.Sleep(200);
                Assert.Empty(edges);
                trigger.Stop();
            }
        }

        [Fact]
        public void Magewell_v1_0_uart_frames_bring_switches_text_and_temperature()
        {
            using (var devices = new StubDevices())
            {
                // Board version 1.0, where GPIO, text and temperature arrive as frames written to
                // uart-in.
                devices.AttachXi100d(new Version(1, 0));
                var (trigger, edges, data) = Start();

                // The test expects this frame to give a GPIO2 falling edge, the next the text "hi"
                // on updatedData, and the third a temperature of 37.
                devices.Write("xi100d/uart-in", new byte[] { 0xE0, 0x01, 0x01, 0x02, 0x01, 0xE1 });
                var edge = StubDevices.WaitFor(edges);
                Assert.Equal((GPIO.GPIO2, TriggerEdgeType.FallingEdge), (edge.gpio, edge.EdgeType));

                devices.Write("xi100d/uart-in", new byte[] { 0xE0, 0x01, 0xFF, (byte)'h', (byte)'i', 0xE1 });
                Assert.Equal("hi", StubDevices.WaitFor(data));

                devices.Write("xi100d/uart-in", new byte[] { 0xE0, 0x01, 0x07, 37, 0xE1 });
                // A temperature frame raises no event, so the test waits a fixed time and then
                // reads the status.
                Thread.Sleep(300);
                Assert.Equal(37f, trigger.GetVideoSignalStatus().Temperature);

                trigger.Stop();
                Thread.Sleep(100);
                // A frame written after Stop must not reach updatedData.
                devices.Write("xi100d/uart-in", new byte[] { 0xE0, 0x01, 0xFF, (byte)'x', 0xE1 });
                Thread.Sleep(200);
                Assert.Empty(data);
            }
        }
    }
}
