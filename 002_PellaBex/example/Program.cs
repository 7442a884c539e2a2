using System;
using System.Threading;
using PellaBex;

namespace PellaBexExample
{
    /// <summary>
    /// Detects the trigger device, prints its information, then its events and video signal status
    /// once a second for the seconds given on the command line (default 10), and stops.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            var seconds = args.Length > 0 ? int.Parse(args[0]) : 10;
            var trigger = new GCSTrigger();
            var info = trigger.deviceInformation;
            Console.WriteLine($"DeviceType: {trigger.DeviceType}");
            Console.WriteLine($"VideoDeviceName: {info.VideoDeviceName}, DirectShowVideoStreamName: {info.DirectShowVideoStreamName}, FactorySerialNumber: {info.FactorySerialNumber}, DeviceSerial: {info.DeviceSerial}, FirmwareVersion: {info.FirmwareVersion}");
            trigger.triggered += e => Console.WriteLine($"triggered: {e.gpio} {e.EdgeType}");
            trigger.updatedData += data => Console.WriteLine($"updatedData: {data}");

            for (var i = 0; i < seconds; i++)
            {
                var status = trigger.GetVideoSignalStatus();
                if (status != null)
                    Console.WriteLine($"VideoSignalStatus: locked {status.SignalLocked}, {status.Width}x{status.Height} {status.Frequency} Hz, {status.Temperature} C");
                Thread.Sleep(1000);
            }

            trigger.Stop();
            Console.WriteLine("Stopped");
        }
    }
}
