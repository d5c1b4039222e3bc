// Stand-in for the app's backend server, serving the protocol the scripts call,
// for the example host and the tests.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;

namespace Backend
{
    public class BackendServer : IDisposable
    {
        static readonly JsonSerializerOptions JsonOut = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        readonly HttpListener listener = new HttpListener();
        readonly Thread thread;
        readonly JsonNode data;
        readonly object storeLock = new object();
        readonly Dictionary<string, string> nodes = new Dictionary<string, string>();  // (HallID|UID) -> node JSON text
        readonly Dictionary<string, string> parts = new Dictionary<string, string>();  // (HallID|UID) -> part JSON text
        readonly Dictionary<string, int[]> images = new Dictionary<string, int[]>();  // path -> {width, height}
        readonly Dictionary<string, byte[]> pngCache = new Dictionary<string, byte[]>();

        public int Port { get; }
        public string BaseUrl { get; }

        public static BackendServer Start()
        {
            return new BackendServer();
        }

        BackendServer()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = "http://127.0.0.1:" + Port + "/";

            string text = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "server-data.json"));
            data = JsonNode.Parse(text.Replace("{base}", BaseUrl));
            CollectImages(text);
            SeedHalls();

            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true, Name = "BackendServer" };
            thread.Start();
        }

        // Every "{base}....png" named in the data file, plus bg/<unityModName>.png per model key.
        void CollectImages(string text)
        {
            foreach (Match m in Regex.Matches(text, "\\{base\\}([^\"]+\\.png)"))
                images[m.Groups[1].Value] = new[] { 64, 64 };
            foreach (KeyValuePair<string, JsonNode> user in data["users"].AsObject())
                foreach (JsonNode doll in user.Value.AsArray())
                    images["bg/" + (string)doll["unityModName"] + ".png"] = new[] { 128, 128 };
            foreach (KeyValuePair<string, JsonNode> guide in data["guides"].AsObject())
            {
                string path = ((string)guide.Value["imgUrl"]).Substring(BaseUrl.Length);
                images[path] = new[] { (int)guide.Value["width"], (int)guide.Value["height"] };
            }
        }

        void SeedHalls()
        {
            JsonObject halls = data["halls"] as JsonObject;
            if (halls == null) return;
            foreach (KeyValuePair<string, JsonNode> hall in halls)
            {
                if (hall.Value["pos"] != null) nodes[Key("0", hall.Key)] = hall.Value["pos"].ToJsonString(JsonOut);
                if (hall.Value["part"] != null) parts[Key("0", hall.Key)] = hall.Value["part"].ToJsonString(JsonOut);
            }
        }

        static string Key(string hallId, string uid)
        {
            return (string.IsNullOrEmpty(hallId) ? "0" : hallId) + "|" + uid;
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (Exception) { break; }  // stopped
                try { Handle(ctx); }
                catch (Exception e) { TrySend(ctx, 500, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes("server error: " + e.Message)); }
            }
        }

        void Handle(HttpListenerContext ctx)
        {
            string method = ctx.Request.HttpMethod;
            string path = ctx.Request.Url.AbsolutePath.TrimStart('/');

            if (method == "POST")
            {
                string body;
                using (StreamReader reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                NameValueCollection form = HttpUtility.ParseQueryString(body);
                string reply = Post(path, form);
                if (reply != null) { SendJson(ctx, reply); return; }
            }
            else if (method == "GET")
            {
                if (path == "nft/hall/getpartlist")
                {
                    SendJson(ctx, new JsonObject { ["ErrorCode"] = 0, ["Data"] = data["parts"].DeepClone() }.ToJsonString(JsonOut));
                    return;
                }
                if (path.StartsWith("guide/") && path.EndsWith(".json"))
                {
                    JsonNode guide = data["guides"][path.Substring(6, path.Length - 11)];
                    if (guide != null) { SendJson(ctx, guide.ToJsonString(JsonOut)); return; }
                }
                int[] size;
                if (images.TryGetValue(path, out size))
                {
                    byte[] png;
                    lock (pngCache)
                        if (!pngCache.TryGetValue(path, out png))
                            pngCache[path] = png = BlankPng.Create(size[0], size[1]);
                    TrySend(ctx, 200, "image/png", png);
                    return;
                }
            }
            TrySend(ctx, 404, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes("404 not found: " + method + " /" + path));
        }

        // Returns the JSON reply for a POST route, or null if the route is unknown.
        string Post(string path, NameValueCollection form)
        {
            switch (path)
            {
                case "collect/modList":
                    JsonNode list = data["users"][form["userId"] ?? ""];
                    if (list == null) return "{\"code\":101,\"msg\":\"user not found\"}";
                    return new JsonObject { ["code"] = 100, ["modList"] = list.DeepClone() }.ToJsonString(JsonOut);
                case "nft/hall/getnode": return Get(nodes, form);
                case "nft/hall/setnode": return Set(nodes, form);
                case "nft/hall/getpartconfig": return Get(parts, form);
                case "nft/hall/setpartconfig": return Set(parts, form);
                case "nft/hall/gethallinfo":
                    string key = Key(form["HallID"], form["UID"]), pos, part;
                    lock (storeLock)
                    {
                        nodes.TryGetValue(key, out pos);
                        parts.TryGetValue(key, out part);
                    }
                    if (pos == null && part == null) return "{\"ErrorCode\":2}";
                    return new JsonObject { ["ErrorCode"] = 0, ["Data"] = new JsonObject { ["pos"] = pos, ["part"] = part } }.ToJsonString(JsonOut);
                default: return null;
            }
        }

        string Get(Dictionary<string, string> store, NameValueCollection form)
        {
            string text;
            lock (storeLock)
                if (string.IsNullOrEmpty(form["UID"]) || !store.TryGetValue(Key(form["HallID"], form["UID"]), out text))
                    return "{\"ErrorCode\":2}";
            return new JsonObject { ["ErrorCode"] = 0, ["Data"] = text }.ToJsonString(JsonOut);
        }

        string Set(Dictionary<string, string> store, NameValueCollection form)
        {
            if (string.IsNullOrEmpty(form["UID"]) || form["Json"] == null) return "{\"ErrorCode\":1}";
            lock (storeLock)
                store[Key(form["HallID"], form["UID"])] = form["Json"];
            return "{\"ErrorCode\":0}";
        }

        static void SendJson(HttpListenerContext ctx, string json)
        {
            TrySend(ctx, 200, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(json));
        }

        static void TrySend(HttpListenerContext ctx, int status, string contentType, byte[] body)
        {
            try
            {
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = contentType;
                ctx.Response.ContentLength64 = body.Length;
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
            catch (Exception) { }  // client went away
        }

        public void Dispose()
        {
            if (!listener.IsListening) return;
            listener.Stop();
            listener.Close();
            thread.Join(2000);
        }
    }
}
