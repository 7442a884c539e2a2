/*
 * Carries one device event to OnEventRaised handlers: a CommandType, an optional message and
 * optional image bytes. The two shorter constructors pass null for whatever they omit, and the
 * properties can only be set by the constructor.
 */
namespace Bravevex.Endoscopy.ImageCaptureService.Devices
{
    public class ImageCaptureEventRaisedArgs : System.EventArgs
    {
        public ImageCaptureEventRaisedArgs(Bravevex.Endoscopy.ImageCaptureService.Intrastructure.CommandType command)
            : this(command, null, null)
        {
        }

        public ImageCaptureEventRaisedArgs(Bravevex.Endoscopy.ImageCaptureService.Intrastructure.CommandType command, string message)
            : this(command, message, null)
        {
        }

        public ImageCaptureEventRaisedArgs(
            Bravevex.Endoscopy.ImageCaptureService.Intrastructure.CommandType command, string message, byte[] imageData)
        {
            Command = command;
            Message = message;
            ImageData = imageData;
        }

        public Bravevex.Endoscopy.ImageCaptureService.Intrastructure.CommandType Command { get; private set; }

        public string Message { get; private set; }

        /// <summary>
        /// Encoded still or preview bytes; null for events the devices raise without an image.
        /// </summary>
        public byte[] ImageData { get; private set; }
    }
}
