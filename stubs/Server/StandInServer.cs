// Stand-in for the game's account server, map service and promotion CDN. Nothing is canned: accounts,
// tokens, saved game data and maps live in memory and every answer comes from what was sent before.
// The promotion files are served from a folder given at construction.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Unlike Unity, a missing asset is seldom null: Resources.Load hands out one cached blank object
/// per type and path, with null only for Object, GameObject and abstract types, and an untyped load
/// of an unregistered name gives a blank AudioClip. PlayerPrefs rewrites its whole file on every
/// set or delete, rather than only on Save or quit. Application, Screen and the scene report fixed
/// values instead of the real device's.
/// </summary>
public class StandInServer : IDisposable
{
    class Account
    {
        public string Password;
        public string Email;
        public string Data;
    }

    static readonly byte[] MapKey = Encoding.UTF8.GetBytes("YOUR_32_CHARACTER_AES_KEY_HERE__");
    static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    readonly object gate = new object();
    readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
    readonly Dictionary<string, Account> tokens = new Dictionary<string, Account>();
    readonly Dictionary<string, string> maps = new Dictionary<string, string>();
    readonly string promoFolder;
    HttpListener listener;
    int port;

    public StandInServer(int port, string promoFolder)
    {
        this.port = port;
        this.promoFolder = promoFolder;
    }

    public string Origin { get { return "http://127.0.0.1:" + port; } }

    public void Start()
    {
        bool pickPort = port == 0;
        for (int attempt = 0; ; attempt++)
        {
            if (pickPort) port = FreePort();
            listener = new HttpListener();
            listener.Prefixes.Add(Origin + "/");
            try
            {
                listener.Start();
                break;
            }
            catch (HttpListenerException)
            {
                listener.Close();
                if (!pickPort || attempt >= 4) throw;
            }
        }
        var loop = new Thread(Loop) { IsBackground = true, Name = "StandInServer" };
        loop.Start();
    }

    public void Dispose()
    {
        if (listener != null) listener.Close();
    }

    static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int free = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return free;
    }

    void Loop()
    {
        HttpListener current = listener;
        while (current.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = current.GetContext();
            }
            catch (Exception)
            {
                return;
            }
            Task.Run(() => Handle(context));
        }
    }

    void Handle(HttpListenerContext context)
    {
        try
        {
            // RawUrl keeps "//signup" as sent; Request.Url would read "//signup" as a host name.
            string raw = context.Request.RawUrl ?? "/";
            int q = raw.IndexOf('?');
            string path = Regex.Replace(q < 0 ? raw : raw.Substring(0, q), "/{2,}", "/");
            Dictionary<string, string> query = ParseForm(q < 0 ? "" : raw.Substring(q + 1));
            string method = context.Request.HttpMethod;
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }

            if (method == "POST" && path == "/signup") Json(context, 200, SignUp(ParseForm(body)));
            else if (method == "POST" && path == "/login") Json(context, 200, LogIn(ParseForm(body)));
            else if ((method == "GET" || method == "POST") && path == "/sharedobject") Json(context, 200, SharedObject(method, Field(query, "token"), ParseForm(body)));
            else if (method == "POST" && path == "/api") MapService(context, body);
            else if (method == "GET" && path.StartsWith("/crossPromotion/")) PromoFile(context, path.Substring("/crossPromotion/".Length));
            else Json(context, 404, Error("not found"));
        }
        catch (Exception e)
        {
            try { Json(context, 500, Error(e.Message)); } catch (Exception) { }
        }
    }

    object SignUp(Dictionary<string, string> form)
    {
        string username = Field(form, "username"), password = Field(form, "password");
        if (username == "" || password == "") return Error("Username and password are required");
        lock (gate)
        {
            if (accounts.ContainsKey(username)) return Error("Username already taken");
            var account = new Account { Password = password, Email = Field(form, "email") };
            accounts[username] = account;
            return new { status = "success", payload = new { token = NewToken(account), isNewUser = true } };
        }
    }

    object LogIn(Dictionary<string, string> form)
    {
        string username = Field(form, "username"), password = Field(form, "password");
        if (username == "" || password == "") return Error("Username and password are required");
        lock (gate)
        {
            Account account;
            if (!accounts.TryGetValue(username, out account) || account.Password != password) return Error("Wrong username or password");
            return new { status = "success", payload = new { token = NewToken(account), isNewUser = false } };
        }
    }

    object SharedObject(string method, string token, Dictionary<string, string> form)
    {
        lock (gate)
        {
            Account account;
            if (!tokens.TryGetValue(token, out account)) return Error("Invalid token");
            if (method == "POST")
            {
                account.Data = Field(form, "data");
                return new { status = "success" };
            }
            return new { status = "success", payload = account.Data ?? "{}" };
        }
    }

    void MapService(HttpListenerContext context, string body)
    {
        JsonDocument commands;
        try
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = MapKey;
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.PKCS7;
                byte[] cipher = Convert.FromBase64String(body.Trim());
                byte[] plain = aes.CreateDecryptor().TransformFinalBlock(cipher, 0, cipher.Length);
                commands = JsonDocument.Parse(Encoding.UTF8.GetString(plain));
            }
        }
        catch (Exception e) when (e is FormatException || e is CryptographicException || e is JsonException)
        {
            Json(context, 400, Error("bad payload"));
            return;
        }
        using (commands)
        {
            if (commands.RootElement.ValueKind != JsonValueKind.Array)
            {
                Json(context, 400, Error("bad payload"));
                return;
            }
            var results = new List<object>();
            foreach (JsonElement command in commands.RootElement.EnumerateArray()) results.Add(MapCommand(command));
            Json(context, 200, new { cmdsRes = results });
        }
    }

    object MapCommand(JsonElement command)
    {
        string cmd = Text(command, "cmd"), key = Text(command, "mapKey");
        lock (gate)
        {
            if (cmd == "mapData_save")
            {
                string data = Text(command, "mapData");
                maps[key] = data;
                return new { status = "success", message = "saved", payload = new { mapData = data } };
            }
            if (cmd == "mapData_load")
            {
                string data;
                if (maps.TryGetValue(key, out data)) return new { status = "success", message = "loaded", payload = new { mapData = data } };
                return new { status = "error", message = "no map for key", payload = new { mapData = "" } };
            }
        }
        return new { status = "error", message = "unknown command", payload = new Dictionary<string, string>() };
    }

    void PromoFile(HttpListenerContext context, string name)
    {
        string file = Path.Combine(promoFolder, name);
        if (name == "" || name.Contains("/") || name.Contains("\\") || name.Contains("..") || !File.Exists(file))
        {
            Json(context, 404, Error("not found"));
            return;
        }
        string type = name.EndsWith(".json") ? "application/json" : name.EndsWith(".png") ? "image/png" : "application/octet-stream";
        Send(context, 200, type, File.ReadAllBytes(file));
    }

    string NewToken(Account account)
    {
        string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
        tokens[token] = account;
        return token;
    }

    static object Error(string message) { return new { status = "error", message = message }; }

    static string Field(Dictionary<string, string> fields, string name)
    {
        string value;
        return fields.TryGetValue(name, out value) ? value : "";
    }

    /// <summary>A member of a command as a string: JSON strings as their text, other values as written, missing as "".</summary>
    static string Text(JsonElement obj, string name)
    {
        JsonElement value;
        if (obj.ValueKind != JsonValueKind.Object || !obj.TryGetProperty(name, out value) || value.ValueKind == JsonValueKind.Null) return "";
        return value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText();
    }

    /// <summary>Reads "a=1&amp;b=x+y" (a form body or a query string) into fields.</summary>
    static Dictionary<string, string> ParseForm(string text)
    {
        var fields = new Dictionary<string, string>();
        foreach (string pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            int eq = pair.IndexOf('=');
            string name = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
            fields[name] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
        }
        return fields;
    }

    static void Json(HttpListenerContext context, int status, object answer)
    {
        Send(context, status, "application/json", Encoding.UTF8.GetBytes(JsonSerializer.Serialize(answer, JsonOptions)));
    }

    static void Send(HttpListenerContext context, int status, string contentType, byte[] bytes)
    {
        context.Response.StatusCode = status;
        context.Response.ContentType = contentType;
        context.Response.ContentLength64 = bytes.Length;
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }
}
