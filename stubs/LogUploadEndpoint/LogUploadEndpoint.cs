// Stand-in for the web system's log upload endpoint, POST api/imagecaptureservice/uploadlogs: it keeps
// each uploaded zip (and the upload's other fields beside it) for the instance id and token it was
// started with and answers 200; any other id/token gets 404 with a "1001." error, as the real
// server answers an unknown instance.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace LogUploadEndpoint
{
    public class LogUploadEndpoint : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly long _id;
        private readonly string _token;
        private readonly string _folder;
        private int _uploads;

        /// <param name="baseUrl">Such as http://localhost:8099/</param>
        public LogUploadEndpoint(string baseUrl, long id, string token, string folder)
        {
            _id = id;
            _token = token;
            _folder = folder;
            Directory.CreateDirectory(folder);
            _listener.Prefixes.Add(baseUrl + "api/imagecaptureservice/uploadlogs/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }

                using (var response = context.Response)
                {
                    string answer;
                    var upload = context.Request.HttpMethod == "POST" ? JObject.Parse(new StreamReader(context.Request.InputStream).ReadToEnd()) : new JObject();
                    if ((long?)upload["Id"] == _id && (string)upload["Token"] == _token)
                    {
                        var name = Path.Combine(_folder, "upload-" + Interlocked.Increment(ref _uploads));
                        File.WriteAllBytes(name + ".zip", Convert.FromBase64String((string)upload["ZipFile"]));
                        upload.Remove("ZipFile");
                        upload.Remove("Token");
                        File.WriteAllText(name + ".json", upload.ToString());
                        answer = "{}";
                    }
                    else
                    {
                        response.StatusCode = 404;
                        answer = "{\"Error\":\"1001. The instance id and token are not known.\"}";
                    }
                    Console.WriteLine($"{DateTime.Now:O} upload from {upload["MachineName"]}: {response.StatusCode}");
                    var body = Encoding.UTF8.GetBytes(answer);
                    response.ContentType = "application/json";
                    response.OutputStream.Write(body, 0, body.Length);
                }
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }

        /// <summary>
        /// LogUploadEndpoint.exe BASEURL ID TOKEN FOLDER: serves until Enter is pressed.
        /// </summary>
        public static void Main(string[] args)
        {
            using (new LogUploadEndpoint(args[0], long.Parse(args[1]), args[2], args[3]))
            {
                Console.WriteLine($"Receiving log uploads at {args[0]}api/imagecaptureservice/uploadlogs into {args[3]}; Enter stops.");
                Console.ReadLine();
            }
        }
    }
}
