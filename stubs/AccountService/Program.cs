// Stand-in for the account service that the client reaches through DIPInterface
// (https://{server}/api/{method}, form-encoded parameters, JSON answers), which can't be had here.
// It serves the users and packages of data.json, keeps every change in memory while it runs, and
// appends each crash report it is sent, as it came, to crash_reports.txt (or the file that
// CRASH_REPORTS names).
// Usage: dotnet AccountService.dll PORT CERT.pem KEY.pem (run in this folder).
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder();
builder.Logging.ClearProviders();
builder.WebHost.ConfigureKestrel(kestrel => kestrel.ListenLocalhost(int.Parse(args[0]),
    listen => listen.UseHttps(X509Certificate2.CreateFromPemFile(args[1], args[2]))));
var app = builder.Build();

var data = JsonNode.Parse(File.ReadAllText("data.json"));
var users = data["users"].AsArray();
var cities = data["cities"].AsObject();

string Hash(JsonNode user) =>
    Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(user["open"].ToJsonString() + user["pptp"].ToJsonString())));

JsonNode User(string field, string value) =>
    string.IsNullOrEmpty(value) ? null : users.FirstOrDefault(u => (string)u[field] == value);

JsonObject City(string name) => new JsonObject
{
    ["name"] = name, ["country"] = cities[name]["country"].DeepClone(), ["servers"] = cities[name]["servers"].DeepClone()
};

// The packages as the client reads them: each city it may use, with its servers.
JsonArray Packages(JsonNode user, string kind) => new JsonArray(user[kind].AsArray().Select(package =>
{
    var copy = package.DeepClone().AsObject();
    copy["cities"] = new JsonArray(package["cities"].AsArray().Select(c => (JsonNode)City((string)c)).ToArray());
    return (JsonNode)copy;
}).ToArray());

JsonObject Account(JsonNode user, HttpContext context) => new JsonObject
{
    ["success"] = true, ["email"] = (string)user["email"], ["key"] = (string)user["key"], ["hash"] = Hash(user),
    ["dips"] = new JsonArray(new JsonObject { ["address"] = context.Request.Host.Value, ["distance"] = 1 }),
    ["open"] = Packages(user, "open"), ["pptp"] = Packages(user, "pptp")
};

JsonObject Failure(string error) => new JsonObject { ["success"] = false, ["error"] = error };

void Set(JsonObject target, string name, JsonNode value)
{
    if (value == null) target.Remove(name);
    else target[name] = value;
}

void Api(string method, Func<IFormCollection, HttpContext, JsonNode> answer) =>
    app.MapPost($"/api/{method}/", async context =>
    {
        var form = await context.Request.ReadFormAsync();
        string json;
        lock (data) json = answer(form, context).ToJsonString();
        context.Response.ContentType = "application/json";
        await context.Response.WriteAsync(json);
    });

Api("login", (form, context) =>
{
    var user = string.IsNullOrEmpty(form["email"])
        ? User("key", form["key"])
        : users.FirstOrDefault(u => (string)u["email"] == form["email"] && (string)u["password"] == form["password"]);
    return user == null ? Failure("Invalid credentials") : Account(user, context);
});

Api("switch", (form, context) =>
{
    var user = User("key", form["key"]);
    var kind = user?["open"].AsArray().Any(p => (int)p["id"] == int.Parse(form["pack"])) == true ? "open" : "pptp";
    var package = user?[kind].AsArray().FirstOrDefault(p => (int)p["id"] == int.Parse(form["pack"]))?.AsObject();
    if (package == null) return Failure("Unknown package");

    // To the city's first server of the package's kind, or to the server with that prefix.
    var allowed = package["cities"].AsArray().Select(c => (string)c).ToList();
    var cityName = string.IsNullOrEmpty(form["prefix"])
        ? Encoding.Unicode.GetString(Convert.FromBase64String(form["city"]))
        : allowed.FirstOrDefault(c => cities[c]["servers"][kind].AsArray().Any(s => (string)s["prefix"] == form["prefix"]));
    var server = cityName == null || !allowed.Contains(cityName) ? null
        : cities[cityName]["servers"][kind].AsArray().FirstOrDefault(s => string.IsNullOrEmpty(form["prefix"]) || (string)s["prefix"] == form["prefix"]);
    if (server == null) return Failure("Unknown city or server");

    package["city"] = cityName;
    package["country"] = cities[cityName]["country"].DeepClone();
    package["prefix"] = server["prefix"].DeepClone();
    foreach (var address in kind == "open" ? new[] { "remote" } : new[] { "host", "ip" })
        package[address] = server["primary"].DeepClone();
    return Account(user, context);
});

Api("change_open", (form, context) =>
{
    var user = User("key", form["key"]);
    var package = user?["open"].AsArray().FirstOrDefault(p => (int)p["id"] == int.Parse(form["pack"]))?.AsObject();
    if (package == null) return Failure("Unknown package");

    package["udp"] = form["proto"] == "udp";
    package["port"] = int.Parse(form["port"]);
    if (form.ContainsKey("enc"))
    {
        package["tun_mtu"] = int.Parse(form["mtu"]);
        package["mss"] = int.Parse(form["mss"]);
        package["fragment"] = int.Parse(form["frag"]);
        package["cipher"] = (string)form["enc"];
        Set(package, "tls", !bool.Parse(form["tls"]) ? null : package["tls"] ?? Convert.ToBase64String(Encoding.ASCII.GetBytes(
            "-----BEGIN OpenVPN Static key V1-----\n" + Convert.ToHexString(RandomNumberGenerator.GetBytes(256)) + "\n-----END OpenVPN Static key V1-----\n")));
        Set(package, "scramble", form["scramble"] == "null" ? null : (string)form["scramble"]);
        Set(package, "scramble_word", form.ContainsKey("scramble_word") ? (string)form["scramble_word"] : null);
    }
    return Account(user, context);
});

Api("poll", (form, context) =>
{
    var user = User("key", form["key"]);
    var address = context.Connection.RemoteIpAddress;
    var ip = (address.IsIPv4MappedToIPv6 ? address.MapToIPv4() : address).ToString();
    var location = data["locations"][ip];
    return new JsonObject
    {
        ["ip"] = ip, ["city"] = (string)location?["city"], ["country_name"] = (string)location?["country"],
        ["country_code"] = (string)location?["country_code"], ["news"] = data["news"].DeepClone(),
        ["hash"] = user == null ? null : Hash(user),
        ["user"] = user != null && Hash(user) != form["hash"] ? Account(user, context) : null,
        ["logout"] = user == null
    };
});

app.MapPost("/crash_reporter/accept/{token}/", async context =>
{
    var form = await context.Request.ReadFormAsync();
    lock (data) File.AppendAllText(Environment.GetEnvironmentVariable("CRASH_REPORTS") ?? "crash_reports.txt", form["data"] + "\n");
});

app.Run();
