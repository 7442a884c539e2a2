/*
 * Finds the log file path of a named NLog file target by rendering its file name layout, with
 * forward slashes turned into backslashes.
 */
using System;
using NLog.Targets;

namespace Bravevex.Endoscopy.ImageCaptureService.Util
{
    public static partial class NLogManagement
    {
        private const string DefaultTargetName = "file";

        /// <summary>
        /// Returns null unless the target is a FileTarget whose FileName is a SimpleLayout; it
        /// renders against an empty log event.
        /// </summary>
        public static string GetTargetFilename(string targetName)
        {
            var target = GetTarget<FileTarget>(targetName);
            if (target == null)
            {
                return null;
            }

            var targetFileName = target.FileName as NLog.Layouts.SimpleLayout;
            if (targetFileName == null)
            {
                return null;
            }

            var path = targetFileName.Render(new NLog.LogEventInfo());
            return path.Replace("/", @"\");
        }

        public static string GetTargetFilename()
        {
            return GetTargetFilename(DefaultTargetName);
        }
    }
}
