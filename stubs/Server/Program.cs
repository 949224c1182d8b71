// Stand-in for the game's server: an HTTP server on 127.0.0.1 that keeps what the game sends in a folder.
// Start: dotnet run --project stubs/Server -- [port] [folder]  (or GAME_SERVER_PORT [8099], GAME_SERVER_DATA [./serverdata])
// Routes (the folder's layout follows them):
//   GET  /monsters/<id>/<file>     the stored file (monster.json, <PART>.png, <PART>.json), 404 if missing
//   POST /monsters/<id>/<file>     (or PUT) stores the body as that file
//   POST /users                    body: the user JSON; stored as users/<idGoogle, else idFB>.json (400 with neither)
//   POST /scores                   body: {"list":[Facebook ids]} (the player and friends); answers
//                                  {"scores":[{"idFB","name","maxZone"}]} from the stored users with those idFB
//   GET  /bosses                   {"list":[monster.json, ...]} for the ids in bosses.json (a JSON array of ids)
// A new folder gets the data of seed/ beside the program: the boss list, one boss and the chest, made of
// the game's preset shapes.
//   GET  /samples/                 an HTML page listing samples/*.png as <a href="x.png">x.png</a>
//   GET  /samples/<name>           the file from samples/
//   POST /leaderboard/<board>      appends the body as one line to leaderboard/<board>.txt; GET answers that file
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;

class Program
{
    static string root;

    static void Main(string[] args)
    {
        string port = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GAME_SERVER_PORT") ?? "8099";
        root = Path.GetFullPath(args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("GAME_SERVER_DATA") ?? "serverdata");
        Directory.CreateDirectory(root);
        if (!File.Exists(Path.Combine(root, "bosses.json")))
        {
            string seed = Path.Combine(AppContext.BaseDirectory, "seed");
            foreach (string file in Directory.GetFiles(seed, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(root, Path.GetRelativePath(seed, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                if (!File.Exists(target)) File.Copy(file, target);
            }
        }
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Console.WriteLine("Server on http://127.0.0.1:" + port + "/ keeping " + root);
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            int status;
            try
            {
                status = Handle(context.Request, context.Response);
            }
            catch (Exception e)
            {
                status = Answer(context.Response, 500, "text/plain", Encoding.UTF8.GetBytes(e.Message));
            }
            Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + status);
        }
    }

    static int Handle(HttpListenerRequest request, HttpListenerResponse response)
    {
        string[] parts = request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
        if (parts.Any(p => p.Length > 0 && !SafeName(p)))
            return Answer(response, 400, "text/plain", Encoding.UTF8.GetBytes("bad path"));
        bool get = request.HttpMethod == "GET";
        bool post = request.HttpMethod == "POST" || request.HttpMethod == "PUT";
        string route = parts[0];

        if (route == "monsters" && parts.Length == 3 && (get || post))
            return GetOrStore(request, response, Path.Combine(root, "monsters", parts[1], parts[2]), get);
        if (route == "leaderboard" && parts.Length == 2 && (get || post))
        {
            string file = Path.Combine(root, "leaderboard", parts[1] + ".txt");
            if (get)
                return GetOrStore(request, response, file, true);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.AppendAllText(file, ReadBody(request).Replace("\n", " ") + "\n");
            return Answer(response, 200, "text/plain", Encoding.UTF8.GetBytes("ok"));
        }
        if (route == "samples" && get)
        {
            string folder = Path.Combine(root, "samples");
            if (parts.Length == 2)
                return GetOrStore(request, response, Path.Combine(folder, parts[1]), true);
            StringBuilder html = new StringBuilder("<html><body>\n");
            if (Directory.Exists(folder))
                foreach (string name in Directory.GetFiles(folder, "*.png").Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal))
                    html.Append("<a href=\"" + name + "\">" + name + "</a><br>\n");
            html.Append("</body></html>\n");
            return Answer(response, 200, "text/html", Encoding.UTF8.GetBytes(html.ToString()));
        }
        if (route == "users" && parts.Length == 1 && post)
        {
            string json = ReadBody(request);
            JsonElement user = JsonDocument.Parse(json).RootElement;
            string idFB = StringField(user, "idFB");
            string id = StringField(user, "idGoogle");
            if (string.IsNullOrEmpty(id))
                id = idFB;
            if (!SafeName(id))
                return Answer(response, 400, "text/plain", Encoding.UTF8.GetBytes("user without id"));
            Directory.CreateDirectory(Path.Combine(root, "users"));
            File.WriteAllText(Path.Combine(root, "users", id + ".json"), json);
            // The record this player had under its Facebook id before its Google sign-in.
            if (id != idFB && SafeName(idFB))
                File.Delete(Path.Combine(root, "users", idFB + ".json"));
            return Answer(response, 200, "text/plain", Encoding.UTF8.GetBytes("ok"));
        }
        if (route == "scores" && parts.Length == 1 && post)
        {
            List<string> ids = JsonDocument.Parse(ReadBody(request)).RootElement.GetProperty("list").EnumerateArray().Select(e => e.GetString()).ToList();
            List<string> scores = new List<string>();
            string users = Path.Combine(root, "users");
            foreach (string file in Directory.Exists(users) ? Directory.GetFiles(users, "*.json").OrderBy(n => n, StringComparer.Ordinal).ToArray() : new string[0])
            {
                JsonElement user = JsonDocument.Parse(File.ReadAllText(file)).RootElement;
                string idFB = StringField(user, "idFB");
                JsonElement maxZone;
                if (string.IsNullOrEmpty(idFB) || !ids.Contains(idFB))
                    continue;
                scores.Add("{\"idFB\":" + JsonSerializer.Serialize(idFB) + ",\"name\":" + JsonSerializer.Serialize(StringField(user, "name") ?? "")
                    + ",\"maxZone\":" + (user.TryGetProperty("maxZone", out maxZone) ? maxZone.GetRawText() : "0") + "}");
            }
            return Answer(response, 200, "application/json", Encoding.UTF8.GetBytes("{\"scores\":[" + string.Join(",", scores) + "]}"));
        }
        if (route == "bosses" && parts.Length == 1 && get)
        {
            string monsters = Path.Combine(root, "monsters");
            string bossesFile = Path.Combine(root, "bosses.json");
            IEnumerable<string> ids = JsonDocument.Parse(File.ReadAllText(bossesFile)).RootElement.EnumerateArray().Select(e => e.GetString());
            List<string> list = new List<string>();
            foreach (string id in ids)
            {
                string file = Path.Combine(monsters, id, "monster.json");
                if (File.Exists(file))
                    list.Add(File.ReadAllText(file));
            }
            return Answer(response, 200, "application/json", Encoding.UTF8.GetBytes("{\"list\":[" + string.Join(",", list) + "]}"));
        }
        return Answer(response, 404, "text/plain", Encoding.UTF8.GetBytes("no route"));
    }

    static int GetOrStore(HttpListenerRequest request, HttpListenerResponse response, string file, bool get)
    {
        if (get)
        {
            if (!File.Exists(file))
                return Answer(response, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
            string type = file.EndsWith(".png") ? "image/png" : file.EndsWith(".json") ? "application/json" : "text/plain";
            return Answer(response, 200, type, File.ReadAllBytes(file));
        }
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        using (FileStream stream = File.Create(file))
            request.InputStream.CopyTo(stream);
        return Answer(response, 200, "text/plain", Encoding.UTF8.GetBytes("ok"));
    }

    static bool SafeName(string name)
    {
        return !string.IsNullOrEmpty(name) && name != ".." && !name.Contains('/') && !name.Contains('\\');
    }

    static string ReadBody(HttpListenerRequest request)
    {
        using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
            return reader.ReadToEnd();
    }

    static string StringField(JsonElement element, string name)
    {
        JsonElement value;
        return element.ValueKind == JsonValueKind.Object && element.TryGetProperty(name, out value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;
    }

    static int Answer(HttpListenerResponse response, int status, string type, byte[] body)
    {
        response.StatusCode = status;
        response.ContentType = type;
        response.ContentLength64 = body.Length;
        response.OutputStream.Write(body, 0, body.Length);
        response.OutputStream.Close();
        return status;
    }
}
