/*
 * Uploads the zipped log folder to a web endpoint, both on demand and every 30 minutes through a
 * timer. UploadNow reads the live endpoint URL and an instance ID and token from PersistedConfig
 * and does nothing unless all three are known. It posts the ID, token, machine name, client
 * version and a base64 zip as JSON, then ProcessUploadResponse sorts out the reply; certain 404
 * error codes delete the stored ID and token, which stops further uploads until they are stored
 * again.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Timers;
using Bravevex.Endoscopy.ImageCaptureService.Configuration;
using Bravevex.Endoscopy.Web;
using Newtonsoft.Json;
using NLog;

namespace Bravevex.Endoscopy.ImageCaptureService.Util
{
    public class LogUploader
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Thirty minutes, which is 1,800,000 ms.
        /// </summary>
        private static readonly double TimerInterval = TimeSpan.FromMinutes(30).TotalMilliseconds;

        /// <summary>
        /// AutoReset keeps it firing every interval until Stop; System.Timers.Timer raises Elapsed
        /// on a thread-pool thread, which then runs UploadNow.
        /// </summary>
        private readonly Timer _uploadIntervalTimer;

        public LogUploader()
        {
            _uploadIntervalTimer = new Timer();
            _uploadIntervalTimer.AutoReset = true;
            _uploadIntervalTimer.Elapsed += OnUploadTimerTicked;
            _uploadIntervalTimer.Interval = TimerInterval;
        }

        private void OnUploadTimerTicked(object sender, ElapsedEventArgs e)
        {
            UploadNow();
        }

        /// <summary>
        /// Start and Stop check Enabled first, so calling either twice in a row has no further
        /// effect.
        /// </summary>
        public void Start()
        {
            if (_uploadIntervalTimer.Enabled == false)
            {
                _uploadIntervalTimer.Start();
            }
        }

        public void Stop()
        {
            if (_uploadIntervalTimer.Enabled)
            {
                _uploadIntervalTimer.Stop();
            }
        }

        /// <summary>
        /// After this, UploadNow finds no ID or token and returns early on every call.
        /// </summary>
        private void ResetIdAndToken()
        {
            PersistedConfig.Delete(PersistedConfig.LiveServiceInstanceId);
            PersistedConfig.Delete(PersistedConfig.LiveServiceInstanceToken);
        }

        public void UploadNow()
        {
            // Get the live system URL (since this supports multiple station systems connecting to a single PICCS)
            // If we don't know it, don't upload.
            var baseUrl = PersistedConfig.Get("WebEndpointUrl_" + EMSInstanceName.Live) as string;
            if (baseUrl == null)
            {
                Logger.Info("No known web endpoint for live system. Not uploading logs.");
                return;
            }

            long? uploadId;
            string uploadToken;
            // Any failure reading the stored ID or token is treated as not known, which skips the
            // upload.
            try
            {
                uploadId = PersistedConfig.Get(PersistedConfig.LiveServiceInstanceId);
                uploadToken = PersistedConfig.Get(PersistedConfig.LiveServiceInstanceToken);
            }
            catch
            {
                uploadId = null;
                uploadToken = null;
            }

            if (!uploadId.HasValue || uploadToken == null)
            {
                Logger.Debug("Upload ID/token not known. Not attempting upload.");
                return;
            }

            var diagHelper = new DiagnosticsHelper();

            // HttpClient resolves the relative upload path against BaseAddress, and without a
            // trailing slash the last segment of the base path would be replaced instead of kept.
            if (!baseUrl.EndsWith("/"))
            {
                baseUrl += "/";
            }
            using (var httpClient = new HttpClient())
            {
                httpClient.BaseAddress = new Uri(baseUrl);

                const string uploadLogsUri = "api/imagecaptureservice/uploadlogs";
                // All payload fields are gathered here; the zip is read from disk and base64
                // encoded in full before the request is sent.
                var uploadLogs = new
                {
                    Id = uploadId.Value,
                    Token = uploadToken,
                    MachineName = diagHelper.GetHostnameOrNetbiosName(),
                    ClientVersion = diagHelper.GetVersionFromIni(),
                    ZipFile = Convert.ToBase64String(diagHelper.LogsZipFileBytes())
                };

                // A copy for logging only: the token is masked and the zip is cut to its first
                // five base64 characters followed by an ellipsis.
                var jsonUploadLogsForDisplay = JsonConvert.SerializeObject(new
                {
                    uploadLogs.Id,
                    Token = "***",
                    uploadLogs.MachineName,
                    uploadLogs.ClientVersion,
                    ZipFile = (uploadLogs.ZipFile == null) ? null : $"{String.Join("", uploadLogs.ZipFile.Take(5).Select(s => s))}..."
                });

                Logger.Trace($"Attempting to upload: {jsonUploadLogsForDisplay}");

                try
                {
                    // Blocks on Result until the POST completes; any exception, including a failed
                    // connection, lands in the catch below and is logged as a warning.
                    var result = httpClient.PostAsJsonAsync(uploadLogsUri, uploadLogs).Result;
                    ProcessUploadResponse(result, baseUrl, uploadLogsUri);
                }
                catch (Exception e)
                {
                    Logger.Warn(e, "Unable to upload logs");
                }
            }
        }

        /// <summary>
        /// Success logs the full URL. A 404 is read as JSON with an Error field to tell an error
        /// from the service apart from a missing route; any other status is logged only by its
        /// code.
        /// </summary>
        private void ProcessUploadResponse(HttpResponseMessage response, string baseUrl, string uploadLogsUri)
        {
            if (response.IsSuccessStatusCode)
            {
                Logger.Info("Uploaded logs to {0}{1}", baseUrl, uploadLogsUri);
                return;
            }

            if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                // Check to see if this is an error thrown by our actual service vs one thrown in
                // the stack somewhere.
                var content = response.Content.ReadAsStringAsync().Result;
                var defaultObj = new { Error = "" };

                try
                {
                    // Deserializes into the shape of defaultObj, so only an Error string is read;
                    // a body that is not JSON throws and reaches the catch below.
                    var deserializedError = JsonConvert.DeserializeAnonymousType(content, defaultObj).Error;
                    if (!String.IsNullOrWhiteSpace(deserializedError))
                    {
                        // Error codes beginning 1001. or 1002. lead to a reset; any other code is
                        // only logged.
                        if (deserializedError.StartsWith("1001.") || deserializedError.StartsWith("1002."))
                        {
                            // The ID/token combo is no longer valid. The server probably was reset or otherwise
                            // had the client deleted. Reset locally so we don't continue to send bad requests.
                            Logger.Warn("Uploading logs failed due to a mismatch of ID/token. Resetting on client side.", deserializedError);
                            ResetIdAndToken();
                        }
                        else
                        {
                            Logger.Warn("Uploading logs failed with error: {0}", deserializedError);
                        }
                    }
                    else
                    {
                        // Reached for JSON without a non-blank Error field; the raw body is logged
                        // instead.
                        Logger.Warn("Uploading logs failed with unknown error: {0}", content);
                    }
                }
                catch (Exception e)
                {
                    Logger.Warn("Uploading logs failed with unknown error. Server may be older than client requires: {0}", e.Message);
                }

                return;
            }

            Logger.Warn("Uploading logs failed with {0} error.", response.StatusCode.ToString());
        }
    }
}
