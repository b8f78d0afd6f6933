// Stand-in for the CytaNia back end: serves the endpoints CytaNiaServerAdapter calls from the JSON files in data/,
// stores posted ratings and sensorial profiles, serves the shuttle trackers behind HTTP basic auth.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CytaNiaServer
{
    public sealed class Server : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        readonly string _dataDir;
        readonly List<JObject> _ratings = new List<JObject>();
        readonly List<JObject> _profiles = new List<JObject>();

        public string Url { get; }

        /// <summary>Posted ratings ({prodotto, voto}) and sensorial profiles ({prodotto, profilo}) accepted so far.</summary>
        public IReadOnlyList<JObject> Ratings { get { lock (_ratings) return _ratings.ToList(); } }
        public IReadOnlyList<JObject> Profiles { get { lock (_profiles) return _profiles.ToList(); } }

        Server(int port, string dataDir)
        {
            _dataDir = dataDir;
            Url = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(Url);
        }

        public static Server Start(int port, string dataDir)
        {
            Server server = new Server(port, dataDir);
            server._listener.Start();
            Task.Run(server.Loop);
            return server;
        }

        public void Dispose()
        {
            _listener.Close();
        }

        async Task Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            int status;
            JToken body;
            try
            {
                string[] path = request.Url.AbsolutePath.Trim('/').Split('/', StringSplitOptions.RemoveEmptyEntries);
                if (request.HttpMethod == "POST")
                {
                    using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                        (status, body) = Post(path, JObject.Parse(reader.ReadToEnd()));
                }
                else
                    (status, body) = Get(path, request);
            }
            catch (Exception e)
            {
                (status, body) = Error(400, e.Message);
            }
            Console.WriteLine(request.HttpMethod + " " + request.Url.PathAndQuery + " -> " + status);
            byte[] bytes = Encoding.UTF8.GetBytes(body?.ToString() ?? "");
            context.Response.KeepAlive = false;
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            if (status == 401)
                context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"navette\"");
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        JToken Data(string name)
        {
            using (JsonTextReader reader = new JsonTextReader(File.OpenText(Path.Combine(_dataDir, name + ".json"))) { DateParseHandling = DateParseHandling.None })
                return JToken.ReadFrom(reader);
        }

        static (int, JToken) Found(JToken token)
        {
            return token == null ? Error(404, "non trovato") : (200, token);
        }

        static (int, JToken) Error(int status, string message)
        {
            return (status, new JObject { ["status"] = "error", ["message"] = message });
        }

        static JToken ById(JToken list, string id, string field = "id")
        {
            return list.FirstOrDefault(item => (string)item[field] == id);
        }

        static JArray Where(JToken list, Func<JToken, bool> filter)
        {
            return new JArray(list.Where(filter));
        }

        (int, JToken) Get(string[] path, HttpListenerRequest request)
        {
            string route = string.Join("/", path);
            if (path.Length > 1 && route != "comuni/nomi" && route != "poi/categorie")
                route = string.Join("/", path.Select((segment, i) => i == 1 ? "{id}" : segment));
            string id = path.Length > 1 ? path[1] : null;
            string comune = request.QueryString["comune"];
            switch (route)
            {
                case "appconfig":
                case "multimedia":
                case "categorie":
                    return Found(Data(route));
                case "comuni":
                    return Found(Where(Data("comuni"), town => request.QueryString["id"] == null || (string)town["id"] == request.QueryString["id"]));
                case "comuni/nomi":
                    return Found(new JArray(Data("comuni").Select(town => town["comune"])));
                case "poi/categorie":
                    return Found(ById(Data("poi_categorie"), comune, "comune"));
                case "poi":
                    string townName = comune == null ? null : (string)ById(Data("comuni"), comune)?["comune"] ?? "";
                    string[] categories = request.QueryString["categoria"]?.Split(',');
                    return Found(Where(Data("poi"), poi => (townName == null || (string)poi["citta"] == townName)
                        && (categories == null || categories.Contains((string)poi["categoria"]))));
                case "poi/{id}":
                case "eventi/{id}":
                case "itinerari/{id}":
                case "tappe/{id}":
                    return Found(ById(Data(path[0]), id));
                case "eventi":
                    return Found(Where(Data("eventi"), ev => comune == null || (string)ev["comune"] == comune));
                case "itinerari":
                    return Found(Data("itinerari"));
                case "itinerari/{id}/poi":
                    return Found(Where(Data("tappe"), stop => (string)stop["itinerario"] == id));
                case "navette":
                    JToken shuttles = Data("navette");
                    shuttles["rootUri"] = new Uri(request.Url, (string)shuttles["rootUri"]).ToString();
                    return Found(shuttles);
                case "beacon":
                    return Found(new JObject { ["elenco"] = Data("beacon")["elenco"] });
                case "beacon/{id}":
                    return Found(Data("beacon")["contenuti"][id]);
                case "profili/{id}":
                    return Found(Data("profili")[id]?["profili"]);
                case "profili/{id}/corretti":
                    JToken product = Data("profili")[id];
                    return Found(product == null ? null : Where(product["profili"], profile => product["corretti"].Values<string>().Contains((string)profile["id"])));
            }
            return GetTracker(request);
        }

        // Traccar-like tracker server at the navette configuration's rootUri
        (int, JToken) GetTracker(HttpListenerRequest request)
        {
            JToken config = Data("navette");
            string root = "/" + ((string)config["rootUri"]).Trim('/') + "/";
            string path = request.Url.AbsolutePath;
            if (path != root + config["apiPositions"] && path != root + config["apiDevices"])
                return Error(404, "non trovato");

            string credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(config["username"] + ":" + config["password"]));
            if (request.Headers["Authorization"] != "Basic " + credentials)
                return Error(401, "non autorizzato");

            JToken trackers = Data("trackers");
            if (path == root + config["apiDevices"])
                return Found(trackers["devices"]);

            // each tracker circles around its position, one lap a minute, fixed a few seconds ago
            DateTimeOffset now = DateTimeOffset.UtcNow;
            return Found(new JArray(trackers["positions"].Select(pos =>
            {
                double angle = now.ToUnixTimeMilliseconds() / 60000.0 * 2 * Math.PI + (int)pos["deviceId"];
                return new JObject
                {
                    ["deviceId"] = pos["deviceId"],
                    ["latitude"] = (double)pos["latitude"] + (double)pos["raggio"] * Math.Sin(angle),
                    ["longitude"] = (double)pos["longitude"] + (double)pos["raggio"] * Math.Cos(angle),
                    ["fixTime"] = now.AddSeconds(-(double)pos["ritardoSecondi"]).ToString("o")
                };
            })));
        }

        (int, JToken) Post(string[] path, JObject data)
        {
            string productId = (string)data["prodotto"];
            JToken product = productId == null ? null : Data("profili")[productId];
            if (product == null)
                return Error(400, "prodotto sconosciuto: " + productId);

            switch (string.Join("/", path))
            {
                case "rating":
                    int? vote = (int?)data["voto"];
                    if (vote == null || vote < 1 || vote > 5)
                        return Error(400, "voto non valido: " + data["voto"]);
                    lock (_ratings)
                        _ratings.Add(data);
                    break;
                case "profilo":
                    if (ById(product["profili"], (string)data["profilo"]) == null)
                        return Error(400, "profilo sconosciuto: " + data["profilo"]);
                    lock (_profiles)
                        _profiles.Add(data);
                    break;
                default:
                    return Error(404, "non trovato");
            }
            return (200, new JObject { ["status"] = "success" });
        }
    }
}
