// Stand-in for the game's outside servers, which can't be reached here: the stats service
// (commands.php), the master server that lists open online rooms, the news feed and the
// cross-promotion service. One HttpListener, bound to 127.0.0.1 only.
//
// dotnet run --project stubs/Servers -- --port N [--data FILE] [--master-port M]
//   --data FILE      keeps stats rows and claimed names in a JSON file (read at start, written on
//                    every change); without it all is in memory.
//   --master-port M  also listens on M (e.g. 23466, the port PlayerCommon.SetupNetwork sets).
// Any path prefix is accepted before the route names below, so the game's addresses only need
// their scheme and host changed to http://127.0.0.1:N. Replies containing "Error" are errors to
// the game (its own test); every failure here answers 400/404 with "Error: ...".
//
// Stats service: POST .../commands.php, form fields, cmd = 1..4, JSON replies as LitJson reads.
//   1 SaveMatchStats devID name mt elo conf cs -> "OK". cs must be chars 10..19 of the lowercase
//     md5 hex of (mt*100000 + elo + conf).ToString(). Stores the row (devID, mt), raises its cnt,
//     and gives the device's other rows the name too.
//   2 ListMatchStats devID mt page -> {"results":[{rank,devID,name,elo,conf,cnt},...]}: pages of
//     10 from page 0, by elo (ties: more matches first, then devID); rank counts from 1.
//   3 GetStat devID mt -> one such row; a device without a row: rank 0, elo 1000, conf 80, cnt 0.
//   4 CheckName devID name -> {"found":true} when another device saved or claimed the name
//     (trimmed, any case); else {"found":false} and the name becomes this device's claim.
//   mt is PlayerRatingType: 0 two, 1 three, 2 four players, 4 combined (the "Overall" filter).
//
// Master server (instead of Unity's own protocol; POST fields form-urlencoded):
//   POST /master/register gameType gameName ip port connectedPlayers playerLimit guid
//     -> {"ok":true,"guid":G}. Adds the room, or replaces the one with the same guid (default
//     "ip:port", ip defaults to the caller's address); register again to update the counts.
//   POST /master/unregister guid -> {"ok":true,"removed":n}
//   GET  /master/list?gameType=T -> {"hosts":[{gameType,gameName,ip,port,connectedPlayers,
//     playerLimit,guid},...]}: rooms of exactly that type, oldest first.
//   Rooms live until unregistered or until this program ends.
//
// News (NewsService): GET .../get_news/{feed}/{os}/{all|N} -> news.xml (its first N items) with
//   {base} = http://127.0.0.1:N; GET .../news/img/{name} -> a 1x1 white PNG.
// Cross promotion (Crosspromo): POST .../promo/add_device/xml/ device_id game_name ... ->
//   <success><game>ID</game><has_list>1</has_list></success>, ID numbering game names as first
//   seen; GET .../promo/show/game/ID/device/D/platform/P/type/T/os/O/version/V[/thanks] -> the
//   promo page (HTML), 404 unless device D was posted for game ID.
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml.Linq;

public class Row
{
    public string devID;
    public int mt;
    public string name;
    public int elo;
    public int conf;
    public int cnt;
}

public class Store
{
    public List<Row> stats = new List<Row>();
    public Dictionary<string, string> claims = new Dictionary<string, string>();
}

public class Room
{
    public string gameType, gameName, ip, guid;
    public int port, connectedPlayers, playerLimit;
}

public class HttpError : Exception
{
    public int Status;

    public HttpError(int status, string message) : base(message)
    {
        Status = status;
    }
}

public static class Servers
{
    static readonly JsonSerializerOptions Json = new JsonSerializerOptions { IncludeFields = true };
    static readonly JsonSerializerOptions FileJson = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };
    static readonly byte[] Png = Convert.FromBase64String(
        "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR42mP4//8/AAX+Av4zEpUUAAAAAElFTkSuQmCC");
    static readonly (string Title, string Page)[] PromoItems = { ("Hex Frontier", "promo-1"), ("Sky Convoy", "promo-2") };
    static readonly object Gate = new object();
    static readonly List<Room> rooms = new List<Room>();
    static readonly Dictionary<string, int> promoGames = new Dictionary<string, int>();
    static readonly HashSet<string> promoDevices = new HashSet<string>();
    static Store store = new Store();
    static string dataFile;

    public static void Main(string[] args)
    {
        var listener = new HttpListener();
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--port":
                case "--master-port":
                    listener.Prefixes.Add("http://127.0.0.1:" + int.Parse(args[i + 1]) + "/");
                    break;
                case "--data":
                    dataFile = args[i + 1];
                    break;
                default:
                    throw new ArgumentException("unknown option " + args[i]);
            }
        }
        if (listener.Prefixes.Count == 0)
            throw new ArgumentException("usage: --port N [--data FILE] [--master-port M]");
        if (dataFile != null && File.Exists(dataFile))
            store = JsonSerializer.Deserialize<Store>(File.ReadAllText(dataFile), Json);
        listener.Start();
        Console.WriteLine("Servers' stand-in listening on " + string.Join(" ", listener.Prefixes));
        while (true)
        {
            HttpListenerContext ctx = listener.GetContext();
            Task.Run(() => Handle(ctx));
        }
    }

    static void Handle(HttpListenerContext ctx)
    {
        HttpListenerRequest req = ctx.Request;
        string path = req.Url.AbsolutePath, baseUrl = req.Url.GetLeftPart(UriPartial.Authority);
        int status = 200;
        string type = "application/json", text = null;
        byte[] body = null;
        Match m;
        try
        {
            Dictionary<string, string> f = Fields(req);
            lock (Gate)
            {
                if (path.EndsWith("commands.php"))
                    text = Command(f);
                else if (path.EndsWith("/master/register"))
                    text = Register(f, req.RemoteEndPoint.Address.ToString());
                else if (path.EndsWith("/master/unregister"))
                {
                    string guid = Need(f, "guid");
                    text = Serialize(new { ok = true, removed = rooms.RemoveAll(r => r.guid == guid) });
                }
                else if (path.EndsWith("/master/list"))
                {
                    string gameType = Need(f, "gameType");
                    text = Serialize(new { hosts = rooms.FindAll(r => r.gameType == gameType) });
                }
                else if ((m = Regex.Match(path, "/get_news/[^/]*/[^/]*/([^/]+)/?$")).Success)
                    (type, text) = ("text/xml; charset=utf-8", News(m.Groups[1].Value, baseUrl));
                else if (path.Contains("/news/img/"))
                    (type, body) = ("image/png", Png);
                else if (path.EndsWith("/promo/add_device/xml") || path.EndsWith("/promo/add_device/xml/"))
                    (type, text) = ("text/xml; charset=utf-8", PromoAdd(f));
                else if ((m = Regex.Match(path, "/promo/show/game/([^/]*)/device/([^/]*)/platform/[^/]*/type/[^/]*/os/[^/]*/version/[^/]*(/thanks)?/?$")).Success)
                    (type, text) = ("text/html; charset=utf-8", PromoPage(m.Groups[1].Value, m.Groups[2].Value, m.Groups[3].Success, baseUrl));
                else
                    throw new HttpError(404, "no such route");
            }
        }
        catch (Exception e)
        {
            status = e is HttpError h ? h.Status : 400;
            (type, text) = ("text/plain; charset=utf-8", "Error: " + e.Message);
        }
        body ??= Encoding.UTF8.GetBytes(text);
        Console.WriteLine("{0} {1} -> {2}", req.HttpMethod, req.Url.PathAndQuery, status);
        try
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = type;
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body);
            ctx.Response.Close();
        }
        catch (Exception e)
        {
            Console.WriteLine("reply failed: " + e.Message);
        }
    }

    /// <summary>
    /// The query string's fields, then the body's (a urlencoded form).
    /// </summary>
    static Dictionary<string, string> Fields(HttpListenerRequest req)
    {
        var f = new Dictionary<string, string>();
        foreach (string k in req.QueryString)
            if (k != null)
                f[k] = req.QueryString[k];
        string body = new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd();
        var form = HttpUtility.ParseQueryString(body);
        foreach (string k in form)
            if (k != null)
                f[k] = form[k];
        return f;
    }

    static string Need(Dictionary<string, string> f, string key)
    {
        if (!f.TryGetValue(key, out string v) || v == null)
            throw new HttpError(400, "missing field " + key);
        return v;
    }

    static int Int(Dictionary<string, string> f, string key, int? missing = null)
    {
        if (missing.HasValue && string.IsNullOrEmpty(f.GetValueOrDefault(key)))
            return missing.Value;
        if (!int.TryParse(Need(f, key), out int v))
            throw new HttpError(400, "field " + key + " is not a number");
        return v;
    }

    static string Serialize(object o)
    {
        return JsonSerializer.Serialize(o, Json);
    }

    static void Save()
    {
        if (dataFile != null)
            File.WriteAllText(dataFile, JsonSerializer.Serialize(store, FileJson));
    }

    // ---- stats service ----

    static string Command(Dictionary<string, string> f)
    {
        string dev = Need(f, "devID");
        switch (Need(f, "cmd"))
        {
            case "1":
            {
                int mt = Int(f, "mt"), elo = Int(f, "elo"), conf = Int(f, "conf");
                string name = Need(f, "name");
                if (Need(f, "cs") != Md5Hex((mt * 100000 + elo + conf).ToString()).Substring(10, 10))
                    throw new HttpError(400, "checksum");
                Row row = store.stats.Find(r => r.devID == dev && r.mt == mt);
                if (row == null)
                    store.stats.Add(row = new Row { devID = dev, mt = mt });
                row.elo = elo;
                row.conf = conf;
                row.cnt++;
                foreach (Row r in store.stats)
                    if (r.devID == dev)
                        r.name = name;
                store.claims[dev] = name;
                Save();
                return "OK";
            }
            case "2":
            {
                int page = Int(f, "page");
                List<Row> rows = Ranked(Int(f, "mt"));
                var results = new List<object>();
                for (int i = page * 10; page >= 0 && i < rows.Count && i < page * 10 + 10; i++)
                    results.Add(Out(rows[i], i + 1));
                return Serialize(new { results });
            }
            case "3":
            {
                List<Row> rows = Ranked(Int(f, "mt"));
                int i = rows.FindIndex(r => r.devID == dev);
                if (i >= 0)
                    return Serialize(Out(rows[i], i + 1));
                return Serialize(Out(new Row { devID = dev, name = store.claims.GetValueOrDefault(dev, ""), elo = 1000, conf = 80 }, 0));
            }
            case "4":
            {
                string name = Need(f, "name").Trim();
                bool found = store.stats.Exists(r => r.devID != dev && Same(r.name, name))
                    || store.claims.Any(c => c.Key != dev && Same(c.Value, name));
                if (!found)
                {
                    store.claims[dev] = name;
                    Save();
                }
                return Serialize(new { found });
            }
            default:
                throw new HttpError(400, "unknown cmd");
        }
    }

    static List<Row> Ranked(int mt)
    {
        return store.stats.Where(r => r.mt == mt).OrderByDescending(r => r.elo).ThenByDescending(r => r.cnt)
            .ThenBy(r => r.devID, StringComparer.Ordinal).ToList();
    }

    static object Out(Row r, int rank)
    {
        return new { rank, r.devID, r.name, r.elo, r.conf, r.cnt };
    }

    static bool Same(string a, string b)
    {
        return string.Equals(a?.Trim(), b, StringComparison.OrdinalIgnoreCase);
    }

    static string Md5Hex(string s)
    {
        return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(s))).ToLowerInvariant();
    }

    // ---- master server ----

    static string Register(Dictionary<string, string> f, string caller)
    {
        var room = new Room
        {
            gameType = Need(f, "gameType"),
            gameName = f.GetValueOrDefault("gameName") ?? "",
            ip = string.IsNullOrEmpty(f.GetValueOrDefault("ip")) ? caller : f["ip"],
            port = Int(f, "port"),
            connectedPlayers = Int(f, "connectedPlayers", 0),
            playerLimit = Int(f, "playerLimit", 0),
        };
        room.guid = string.IsNullOrEmpty(f.GetValueOrDefault("guid")) ? room.ip + ":" + room.port : f["guid"];
        int i = rooms.FindIndex(r => r.guid == room.guid);
        if (i >= 0)
            rooms[i] = room;
        else
            rooms.Add(room);
        return Serialize(new { ok = true, room.guid });
    }

    // ---- news and cross promotion ----

    static string News(string count, string baseUrl)
    {
        string xml = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "news.xml"));
        XDocument doc = XDocument.Parse(xml.Replace("{base}", baseUrl));
        if (count != "all")
        {
            if (!int.TryParse(count, out int n) || n < 0)
                throw new HttpError(400, "bad count");
            doc.Root.Element("news").Elements("item").Skip(n).Remove();
        }
        return doc.ToString();
    }

    static string PromoAdd(Dictionary<string, string> f)
    {
        string game = f.GetValueOrDefault("game_name") ?? "";
        if (!promoGames.TryGetValue(game, out int id))
            promoGames[game] = id = promoGames.Count + 1;
        promoDevices.Add(id + "/" + Need(f, "device_id"));
        return string.Format("<?xml version=\"1.0\" encoding=\"utf-8\"?><success><game>{0}</game><has_list>{1}</has_list></success>",
            id, PromoItems.Length > 0 ? 1 : 0);
    }

    static string PromoPage(string game, string device, bool thanks, string baseUrl)
    {
        if (!promoDevices.Contains(game + "/" + device))
            throw new HttpError(404, "device not posted for this game");
        var sb = new StringBuilder("<ul>");
        foreach (var item in PromoItems)
            sb.AppendFormat("<li><a href=\"{0}/page/{1}\">{2}</a></li>", baseUrl, item.Page, item.Title);
        return Html(thanks ? "Thanks for playing" : "More games", sb.Append("</ul>").ToString());
    }

    static string Html(string title, string content)
    {
        return "<!DOCTYPE html><html><head><title>" + title + "</title></head><body><h1>" + title + "</h1>"
            + content + "</body></html>";
    }
}
