// Stand-in for UnityEngine.Networking: UnityWebRequest doing real HTTP (GET, form-urlencoded POST) with a
// timeout in seconds. The request is sent at once (synchronously), so that runs are deterministic;
// a coroutine that yields it still resumes on a later frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;

namespace UnityEngine.Networking
{
    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) { m_Fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
        public byte[] data
        {
            get { return Encoding.UTF8.GetBytes(string.Join("&", m_Fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value)))); }
        }
    }

    public class DownloadHandler : IDisposable
    {
        public byte[] data { get; internal set; }
        public string text { get { return data == null ? null : Encoding.UTF8.GetString(data); } }
        public void Dispose() { }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        static readonly HttpClient s_Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        byte[] m_Body;
        public string url;
        public string method;
        public int timeout;
        public Result result { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public DownloadHandler downloadHandler = new DownloadHandler();

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, "GET"); }
        public static UnityWebRequest Post(string uri, WWWForm formData) { return new UnityWebRequest(uri, "POST") { m_Body = formData.data }; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            UnityWebRequestAsyncOperation op = new UnityWebRequestAsyncOperation();
            try
            {
                HttpRequestMessage req = new HttpRequestMessage(new HttpMethod(method), url);
                if (m_Body != null)
                {
                    req.Content = new ByteArrayContent(m_Body);
                    req.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/x-www-form-urlencoded");
                }
                using (CancellationTokenSource cts = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource())
                {
                    HttpResponseMessage resp = s_Client.SendAsync(req, cts.Token).GetAwaiter().GetResult();
                    responseCode = (long)resp.StatusCode;
                    downloadHandler.data = resp.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                    if (responseCode >= 400)
                    {
                        result = Result.ProtocolError;
                        error = "HTTP/1.1 " + responseCode + " " + resp.ReasonPhrase;
                    }
                    else result = Result.Success;
                }
            }
            catch (OperationCanceledException) { result = Result.ConnectionError; error = "Request timeout"; }
            catch (HttpRequestException) { result = Result.ConnectionError; error = "Cannot connect to destination host"; }
            catch (Exception e) when (e is UriFormatException || e is InvalidOperationException || e is ArgumentException)
            {
                result = Result.ConnectionError; error = "Cannot resolve destination host";
            }
            // Every request is logged here with its status code or error; Unity logs nothing for a
            // web request.
            Debug.Log("[http] " + method + " " + url + " -> " + (result == Result.Success ? responseCode.ToString() : error));
            op.Complete();
            return op;
        }

        /// <summary>
        /// This does nothing here; Unity's Dispose frees the request's native side and disposes its
        /// handlers.
        /// </summary>
        public void Dispose() { }
    }
}
