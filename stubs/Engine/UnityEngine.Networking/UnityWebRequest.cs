// Stand-in for UnityEngine.Networking: real HTTP through HttpClient, file:// read from disk.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal byte[] bytes;
        public byte[] data { get { return bytes; } }
        public string text { get { return bytes == null ? null : Encoding.UTF8.GetString(bytes); } }
        public bool isDone { get; internal set; }
        internal virtual void Received(byte[] b) { bytes = b; }
        public void Dispose() { }
    }
    public class DownloadHandlerBuffer : DownloadHandler { }
    public class UploadHandler : IDisposable
    {
        internal byte[] payload;
        public byte[] data { get { return payload; } }
        public string contentType { get; set; }
        public void Dispose() { }
    }
    public class UploadHandlerRaw : UploadHandler { public UploadHandlerRaw(byte[] data) { payload = data; } }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }
        static readonly HttpClient http = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        public string url { get; set; }
        public string method { get; set; } = "GET";
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }
        public Result result { get; private set; }
        public bool isDone { get; private set; }
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        Dictionary<string, string> response_headers = new Dictionary<string, string>();

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer(), null); }
        public static UnityWebRequest Post(string uri, WWWForm form)
        {
            var r = new UnityWebRequest(uri, "POST", new DownloadHandlerBuffer(), new UploadHandlerRaw(form.data));
            foreach (var h in form.headers) r.SetRequestHeader(h.Key, h.Value);
            return r;
        }
        public static UnityWebRequest Post(string uri, string postData)
        {
            // The string is sent as raw UTF-8 bytes; Unity's Post(uri, string) URL-encodes it
            // before sending, so the same call sends different bytes there.
            var r = new UnityWebRequest(uri, "POST", new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData)));
            r.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
            return r;
        }
        public void SetRequestHeader(string name, string value) { headers[name] = value; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            System.Threading.Interlocked.Increment(ref in_flight);
            // The request runs on a thread-pool task, so isDone, result, error and the received
            // data change on another thread, possibly mid-frame; Unity reports completion to
            // scripts on the main thread.
            Task.Run(async () =>
            {
                try { await Run(); }
                catch (Exception e) { Fail(Result.ConnectionError, ErrorText(e)); }
                isDone = true;
                op.is_done = true;
                System.Threading.Interlocked.Decrement(ref in_flight);
            });
            return op;
        }

        /// <summary>Requests sent and not yet answered, of any run.</summary>
        internal static int in_flight;

        static string ErrorText(Exception e)
        {
            if (e is TaskCanceledException) return "Request timeout";
            if (e is HttpRequestException h && h.InnerException is System.Net.Sockets.SocketException s &&
                s.SocketErrorCode == System.Net.Sockets.SocketError.HostNotFound) return "Cannot resolve destination host";
            return "Cannot connect to destination host";
        }

        void Fail(Result r, string message)
        {
            result = r;
            error = message;
            isNetworkError = r == Result.ConnectionError;
            isHttpError = r == Result.ProtocolError;
        }

        async Task Run()
        {
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) || !url.Contains("://"))
            {
                string path = url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? Uri.UnescapeDataString(url.Substring(7)) : url;
                if (!File.Exists(path)) { Fail(Result.ConnectionError, "Cannot connect to destination host"); return; }
                downloadHandler?.Received(File.ReadAllBytes(path));
                responseCode = 200;
                result = Result.Success;
                return;
            }
            var req = new HttpRequestMessage(new HttpMethod(method), url);
            string content_type = null;
            foreach (var h in headers)
                if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) content_type = h.Value;
                else req.Headers.TryAddWithoutValidation(h.Key, h.Value);
            if (uploadHandler != null)
            {
                req.Content = new ByteArrayContent(uploadHandler.payload ?? new byte[0]);
                req.Content.Headers.TryAddWithoutValidation("Content-Type", content_type ?? uploadHandler.contentType ?? "application/octet-stream");
            }
            using (var cts = new System.Threading.CancellationTokenSource(timeout > 0 ? TimeSpan.FromSeconds(timeout) : System.Threading.Timeout.InfiniteTimeSpan))
            using (var resp = await http.SendAsync(req, cts.Token))
            {
                responseCode = (long)resp.StatusCode;
                response_headers = resp.Headers.Concat(resp.Content.Headers).ToDictionary(h => h.Key, h => string.Join(",", h.Value));
                downloadHandler?.Received(await resp.Content.ReadAsByteArrayAsync());
                if (responseCode >= 400) Fail(Result.ProtocolError, "HTTP/1.1 " + responseCode + " " + resp.ReasonPhrase);
                else result = Result.Success;
            }
        }

        /// <summary>
        /// Empty in this stub; Unity's Dispose releases the request's native side and by default
        /// disposes its upload and download handlers.
        /// </summary>
        public void Dispose() { }
    }

}

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        readonly List<(string field, byte[] data, string file, string mime)> files = new List<(string, byte[], string, string)>();
        readonly string boundary = "----form" + Guid.NewGuid().ToString("N");

        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
        public void AddBinaryData(string fieldName, byte[] contents) { AddBinaryData(fieldName, contents, "file.dat", "application/octet-stream"); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName) { AddBinaryData(fieldName, contents, fileName, "application/octet-stream"); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType) { files.Add((fieldName, contents, fileName, mimeType)); }

        public Dictionary<string, string> headers
        {
            get
            {
                return new Dictionary<string, string> {
                    { "Content-Type", files.Count == 0 ? "application/x-www-form-urlencoded" : "multipart/form-data; boundary=" + boundary } };
            }
        }

        public byte[] data
        {
            get
            {
                if (files.Count == 0)
                    return Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))));
                var ms = new MemoryStream();
                void W(string s) { var b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); }
                foreach (var f in fields) W("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.Key + "\"\r\n\r\n" + f.Value + "\r\n");
                foreach (var f in files)
                {
                    W("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.field + "\"; filename=\"" + f.file + "\"\r\nContent-Type: " + f.mime + "\r\n\r\n");
                    ms.Write(f.data, 0, f.data.Length);
                    W("\r\n");
                }
                W("--" + boundary + "--\r\n");
                return ms.ToArray();
            }
        }
    }
}
