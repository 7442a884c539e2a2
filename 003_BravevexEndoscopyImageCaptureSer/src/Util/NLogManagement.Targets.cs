using NLog;
using NLog.Targets;

namespace Bravevex.Endoscopy.ImageCaptureService.Util
{
    public static partial class NLogManagement
    {
        /// <summary>
        /// The configured target of the given name and type, or null.
        /// </summary>
        public static T GetTarget<T>(string targetName) where T : Target
        {
            return LogManager.Configuration?.FindTargetByName<T>(targetName);
        }
    }
}
