using System;
using System.IO;
using System.ServiceModel;
using Bravevex.EMS.ImageCaptureTestClient.ImageCaptureRef;

namespace Bravevex.EMS.ImageCaptureTestClient
{
    /// <summary>
    /// Console test client: connects to the capture service and runs one typed command per line,
    /// one command per service operation; prints each callback event and saves the images and
    /// recordings it brings into the current folder.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Shown at startup, after an unknown command and after a command whose arguments cannot be
        /// used.
        /// </summary>
        public const string Commands = "start DEVICE | startversion DEVICE APIVERSION | stop | supports DEVICE | record | stoprecord | ping | api | trigger | getid | setid ID TOKEN | seturl INSTANCE URL | restart | delay MILLISECONDS | quit";

        static void Main()
        {
            // The callback writes events to the console while commands are typed, so event lines
            // and command output can interleave.
            var client = new ImageCaptureServiceClient(new InstanceContext(new Callback(Console.Out)));
            Console.WriteLine($"Connecting to {client.Endpoint.Address}. Commands: {Commands}");
            string line;
            // Ends at end of input (ReadLine gives null) as well as on quit.
            while ((line = Console.ReadLine()) != null && Execute(client, line, Console.Out))
            {
            }
            // Abort closes at once, without the graceful close that throws on a faulted channel.
            client.Abort();
        }

        /// <summary>
        /// Runs one command line against the service and prints what it returns; false on quit.
        /// </summary>
        public static bool Execute(IImageCaptureService client, string line, TextWriter output)
        {
            // Runs of spaces give no empty words, so a blank line yields zero words and does
            // nothing.
            var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return true;
            try
            {
                // Command names ignore case. A missing argument throws IndexOutOfRangeException,
                // caught below; extra words are ignored.
                switch (words[0].ToLowerInvariant())
                {
                    case "start": output.WriteLine($"Start: {client.Start(Parse<CaptureDeviceType>(words[1]))}"); break;
                    case "startversion": output.WriteLine($"StartWithClientVersion: {client.StartWithClientVersion(Parse<CaptureDeviceType>(words[1]), int.Parse(words[2]))}"); break;
                    case "stop": output.WriteLine($"Stop: {client.Stop()}"); break;
                    case "supports": output.WriteLine($"DoesDeviceSupportVideoCapture: {client.DoesDeviceSupportVideoCapture(Parse<CaptureDeviceType>(words[1]))}"); break;
                    case "record": output.WriteLine($"StartVideoCapture: {client.StartVideoCapture() ?? "(none)"}"); break;
                    case "stoprecord": client.StopVideoCapture(); output.WriteLine("StopVideoCapture: done"); break;
                    // Round-trip format, so the service's DateTime kind and fractional seconds
                    // stay visible.
                    case "ping": output.WriteLine($"Ping: {client.Ping():O}"); break;
                    case "api": output.WriteLine($"ApiVersion: {client.ApiVersion()}"); break;
                    // One-way operations return before the service acts, hence "sent" rather than
                    // a result.
                    case "trigger": client.TriggerClick(); output.WriteLine("TriggerClick: sent"); break;
                    case "getid": output.WriteLine($"GetLiveServiceInstanceId: {client.GetLiveServiceInstanceId()}"); break;
                    case "setid": client.SetLiveServiceInstanceIdAndToken(int.Parse(words[1]), Guid.Parse(words[2])); output.WriteLine("SetLiveServiceInstanceIdAndToken: sent"); break;
                    case "seturl": client.SetWebEndpointBaseUrl(Parse<EMSInstanceName>(words[1]), words[2]); output.WriteLine("SetWebEndpointBaseUrl: sent"); break;
                    case "restart": client.ForceServiceRestart(); output.WriteLine("ForceServiceRestart: sent"); break;
                    // double.Parse follows the current culture's decimal separator.
                    case "delay": client.ClientLastFrameCaptureToRenderDelay(TimeSpan.FromMilliseconds(double.Parse(words[1]))); output.WriteLine("ClientLastFrameCaptureToRenderDelay: sent"); break;
                    case "quit": return false;
                    default: output.WriteLine($"Unknown command '{words[0]}'. Commands: {Commands}"); break;
                }
            }
            catch (Exception ex) when (ex is IndexOutOfRangeException || ex is FormatException || ex is ArgumentException)
            {
                output.WriteLine($"Cannot run '{line}': {ex.Message}. Commands: {Commands}");
            }
            catch (Exception ex) when (ex is CommunicationException || ex is TimeoutException || ex is System.Net.Sockets.SocketException)
            {
                output.WriteLine($"Service error: {ex.Message}");
            }
            return true;
        }

        /// <summary>
        /// Enum.TryParse also accepts a number that names no member, such as "99"; IsDefined
        /// rejects it.
        /// </summary>
        static T Parse<T>(string name) where T : struct
        {
            if (Enum.TryParse(name, true, out T value) && Enum.IsDefined(typeof(T), value))
                return value;
            // ArgumentException, so Execute reports it with the usage text.
            throw new ArgumentException($"'{name}' is not one of {string.Join(", ", Enum.GetNames(typeof(T)))}");
        }
    }

    /// <summary>
    /// Prints each event from the service and saves what it carries: each still, the latest
    /// preview, and each recording under its own name.
    /// </summary>
    public class Callback : IImageCaptureServiceCallback
    {
        private readonly TextWriter _output;
        /// <summary>
        /// Numbers stills from 1 in each run, so a new run overwrites still-1 and onwards.
        /// </summary>
        private int _stillCount;

        public Callback(TextWriter output)
        {
            _output = output;
        }

        public void ImageServiceMessage(ImageCaptureEvent imageCaptureEvent)
        {
            var data = imageCaptureEvent.ImageData;
            _output.WriteLine($"Event: {imageCaptureEvent.Command} \"{imageCaptureEvent.Message}\" {data?.Length ?? 0} bytes");
            if (data == null || data.Length == 0)
                return;
            // PNG data begins with byte 0x89; anything else is saved as JPEG.
            var extension = data[0] == 0x89 ? ".png" : ".jpg";
            switch (imageCaptureEvent.Command)
            {
                case CommandType.SingleClick:
                    File.WriteAllBytes($"still-{++_stillCount}{extension}", data);
                    break;
                case CommandType.PreviewStreamImage:
                    // Same name every frame, so only the latest preview is kept.
                    File.WriteAllBytes("preview" + extension, data);
                    break;
                case CommandType.RecordingStopped:
                    // Only the file name part of the message is kept, so the recording lands in
                    // the current folder.
                    File.WriteAllBytes(Path.GetFileName(imageCaptureEvent.Message), data);
                    break;
            }
        }

        /// <summary>
        /// Events come through the synchronous ImageServiceMessage; this asynchronous pair throws
        /// if called.
        /// </summary>
        public IAsyncResult BeginImageServiceMessage(ImageCaptureEvent imageCaptureEvent, AsyncCallback callback, object asyncState)
        {
            throw new NotSupportedException();
        }

        public void EndImageServiceMessage(IAsyncResult result)
        {
            throw new NotSupportedException();
        }
    }
}
