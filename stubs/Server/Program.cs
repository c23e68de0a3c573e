// Stand-in for the back end servers the ixnolor app calls: the package server
// (devpackages.example/PackageMgr40.ashx), the log and notification server (logs.example/vanity/1.0/...)
// and the loyalty services (services.example and services.loyalty-service.example /vanity/1.0/...:
// punch cards, coupons) and the merchant's website (www.example.com). The real servers cannot be had;
// this one does their work from a data folder.
//
// Start:  dotnet run --project stubs/Server -- [--urls http://127.0.0.1:5080] [--data DIR]
// The app keeps its own URLs and reaches this server as its HTTP proxy (HTTP_PROXY=http://127.0.0.1:5080),
// so requests arrive in absolute form (GET http://logs.example/vanity/... HTTP/1.1) and are routed by
// path only; the host is ignored. Try: curl -x http://127.0.0.1:5080 http://logs.example/vanity/1.0/x/notification/list/dev1
//
// Data folder (default: the data/ folder beside Server.csproj; files are read on every request):
//   locations.<ver>.xml        the locations file (/locations/location/dto_location ...); the highest <ver> is served
//   locations.name             optional: the file name that the ol=true answer gives it, in place of its own
//   packages/<dto>/<title>/    the packages of location <dto> (a dto_location value), one folder each, e.g.
//                              packages/101/ixnolor-v2/ holding ixnolor-v2.mpkg.1.xml (<metadata><id/><version/></metadata>),
//                              content.xml, contents/data/...; served zipped, entries relative to the folder.
//                              The folder name is the package Title and must equal the mpkg <id>.
//   packages/<dto>/<title>.zip optional: sent as it is in place of the zipped folder
//   punchcards.json            { "<card id>": { "Pin": "1234", "Punches": 8, "Code": "9999", "MaxPerDay": 0 } }
//                              Pin: the PIN (typed or scanned) that punches or redeems the card; Punches: punches
//                              needed for the reward; Code: the invalidate code; MaxPerDay: punches allowed per day
//                              per person (0 = no limit, above it setpunchwpin answers 3).
//   coupons.json               { "<dto>": [ { "Id": "...", "Title": "...", "Text": "...", "Expiration": "...", "Redeemable": true } ] }
//   notifications.json         [ "message", ... ]: a template; every device gets these once, the first time it is
//                              seen (registration through dirnot3 or a notification list).
//   site/                      the merchant's website pages (index.html links to hours.html)
//   state/                     written by the server, created when missing:
//     registrations.json       { "Devices": { "<device>": Registration }, "Log": [ Registration, ... ] }
//     notifications.json       { "NextId": n, "Devices": { "<device>": { "Seeded": bool, "Items": [ Notification, ... ] } } }
//     punches.json             { "<email, or device:<gid> without one>": { "<card id>": { "Punches": [ dates ], "Redeemed": n } } }
//
// Endpoints (all hosts):
//   GET  /PackageMgr40.ashx?pkg&stg&na[&did][&loc][&ol=true]   package list (JSON) or, with ol=true, "<file>,<locations xml>";
//                                                             501 for an unknown pkg
//   GET  /locations/<file>, GET /packages/<dto>/<title>.zip     the files the package list points to
//   POST /vanity/1.0/{app}/dirnot3?deviceid&pushtoken&...      registration -> "OK"
//   GET  /vanity/1.0/{app}/notification/list/{device}[/{token}]
//   GET  /vanity/1.0/{app}/notification/ack/{device}/[{token}]?ids=N[,N]|all      -> "OK"
//   GET  /vanity/1.0/{app}/notification/dismiss/{device}/[{token}]?ids=N[,N]|all  -> "OK"
//   POST /vanity/1.0/{app}/punch/getpunchcount|setpunchwpin|resetpunchwpin|invalidatepunch (form data)
//   GET  /vanity/1.0/{app}/couponCarousel/{dto}?bgcolor&email&did                 HTML
//   POST /admin/notify?device=D&text=T                                             adds a notification (tests, Device)
//   GET  /[page]                                                                   the merchant's website: data/site/<page>,
//                                                                                  index.html for /

using System.IO.Compression;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;

var builder = WebApplication.CreateBuilder(args);
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
{
    builder.WebHost.UseUrls("http://127.0.0.1:5080");
}
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.Logging.AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Information);

string sDataArg = builder.Configuration["data"];
Store.DataPath = Path.GetFullPath(!string.IsNullOrEmpty(sDataArg) ? sDataArg : Store.FindDefaultData(builder.Environment.ContentRootPath));
Directory.CreateDirectory(Path.Combine(Store.DataPath, "state"));
Console.WriteLine("ixnolor stand-in server, data folder: " + Store.DataPath);

var app = builder.Build();

//  https:// requests: CONNECT on --tunnel PORT, answered by this server over TLS
if (!string.IsNullOrEmpty(builder.Configuration["tunnel"]))
{
    string sUrls = builder.Configuration["urls"] ?? "http://127.0.0.1:5080";
    Tunnel.Start(int.Parse(builder.Configuration["tunnel"]), new Uri(sUrls.Split(';')[0]).Port);
}

//  one line per request, so a Device run shows what the app asked for
app.Use(async (context, next) =>
{
    await next();
    Console.WriteLine(context.Request.Method + " " + context.Request.Host + context.Request.Path + context.Request.QueryString + " -> " + context.Response.StatusCode);
});

// ---------------------------------------------------------------- package server

app.MapGet("/PackageMgr40.ashx", (HttpRequest request) =>
{
    string sPkg = request.Query["pkg"];
    if (string.IsNullOrEmpty(sPkg) || !Store.IsKnownPackage(sPkg))
    {
        return Results.StatusCode(501);   //  the app reads 501 as "package inactive"
    }

    string sLocationFile = Store.LocationsFile();
    if (request.Query["ol"] == "true")
    {
        if (sLocationFile == null)
        {
            return Results.NotFound();
        }
        string sName = Path.Combine(Store.DataPath, "locations.name");
        sName = File.Exists(sName) ? File.ReadAllText(sName).Trim() : Path.GetFileName(sLocationFile);
        return Results.Text(sName + "," + File.ReadAllText(sLocationFile), "text/plain; charset=utf-8");
    }

    string sLoc = request.Query["loc"];
    if (string.IsNullOrEmpty(sLoc))
    {
        sLoc = Store.LocationIds().FirstOrDefault();
    }

    var lstPackages = new List<object>();
    string sLocFolder = string.IsNullOrEmpty(sLoc) ? null : Path.Combine(Store.DataPath, "packages", sLoc);
    if (sLocFolder != null && int.TryParse(sLoc, out _) && Directory.Exists(sLocFolder))
    {
        foreach (string sFolder in Directory.GetDirectories(sLocFolder).OrderBy(o => o, StringComparer.Ordinal))
        {
            string sTitle = Path.GetFileName(sFolder);
            string[] sMpkg = Directory.GetFiles(sFolder, "*.mpkg.1.xml");
            if (!sTitle.StartsWith(sPkg + "-", StringComparison.OrdinalIgnoreCase) || sMpkg.Length == 0)
            {
                continue;
            }
            string sVersion = XDocument.Load(sMpkg[0]).Root?.Element("version")?.Value ?? "";
            lstPackages.Add(new
            {
                Title = sTitle,
                Version = sVersion.Trim(),
                URL = Store.PackageHost + "/packages/" + sLoc + "/" + Uri.EscapeDataString(sTitle) + ".zip",
                datetime = File.GetLastWriteTimeUtc(sMpkg[0]).ToString("yyyy-MM-ddTHH:mm:ss"),
                Size = Store.Zip(sFolder).Length
            });
        }
    }

    var description = new
    {
        LocationFile = sLocationFile == null ? null : Store.PackageHost + "/locations/" + Path.GetFileName(sLocationFile),
        Packages = lstPackages
    };
    return Store.Json(description);
});

app.MapGet("/locations/{file}", (string file) =>
{
    string sPath = Path.Combine(Store.DataPath, file);
    if (!file.StartsWith("locations.") || !file.EndsWith(".xml") || file.Contains('/') || !File.Exists(sPath))
    {
        return Results.NotFound();
    }
    return Results.File(File.ReadAllBytes(sPath), "application/xml");
});

app.MapGet("/packages/{loc}/{file}", (string loc, string file) =>
{
    string sTitle = file.EndsWith(".zip") ? file.Substring(0, file.Length - 4) : null;
    if (sTitle == null || !int.TryParse(loc, out _) || sTitle.Contains('/') || sTitle.StartsWith("."))
    {
        return Results.NotFound();
    }
    string sFolder = Path.Combine(Store.DataPath, "packages", loc, sTitle);
    if (File.Exists(sFolder + ".zip"))
    {
        return Results.File(File.ReadAllBytes(sFolder + ".zip"), "application/zip");
    }
    if (!Directory.Exists(sFolder))
    {
        return Results.NotFound();
    }
    return Results.File(Store.Zip(sFolder), "application/zip");
});

// ---------------------------------------------------------------- log and notification server

app.MapPost("/vanity/1.0/{app}/dirnot3", (string app, HttpRequest request) =>
{
    var query = request.Query.ToDictionary(o => o.Key, o => o.Value.ToString());
    string sDevice = Store.Get(query, "deviceid");
    if (string.IsNullOrEmpty(sDevice))
    {
        return Results.BadRequest("deviceid missing");
    }

    //  older app builds append chloc= to the logid value with no '&' (logid=nilchloc=1)
    string sLogId = Store.Get(query, "logid");
    string sChLoc = Store.Get(query, "chloc");
    if (sLogId != null && sLogId.Contains("chloc="))
    {
        sChLoc = sLogId.Substring(sLogId.IndexOf("chloc=") + 6);
        sLogId = sLogId.Substring(0, sLogId.IndexOf("chloc="));
    }

    var reg = new Registration
    {
        App = app,
        DeviceId = sDevice,
        PushToken = Store.Nil(Store.Get(query, "pushtoken")),
        BusinessId = Store.Get(query, "businessid"),
        LocationId = Store.Get(query, "locationid"),
        Email = Store.Nil(Store.Get(query, "email")),
        OsId = Store.Get(query, "osid"),
        Latitude = Store.Nil(Store.Get(query, "latitude")),
        Longitude = Store.Nil(Store.Get(query, "longitude")),
        Accuracy = Store.Nil(Store.Get(query, "accuracy")),
        DevInfo = Store.Get(query, "devinfo"),
        SysVer = Store.Get(query, "sysver"),
        LogId = Store.Nil(sLogId),
        ChLoc = sChLoc,
        V2 = Store.Nil(Store.Get(query, "v2")),
        Received = DateTime.UtcNow,
        Query = query
    };

    lock (Store.Lock)
    {
        var regs = Store.Load<RegistrationState>("registrations.json");
        regs.Devices[sDevice] = reg;
        regs.Log.Add(reg);
        if (regs.Log.Count > 1000)
        {
            regs.Log.RemoveRange(0, regs.Log.Count - 1000);
        }
        Store.Save("registrations.json", regs);

        var nots = Store.Load<NotificationState>("notifications.json");
        Store.SeedDevice(nots, sDevice);
        Store.Save("notifications.json", nots);
    }
    return Results.Text("OK", "text/plain");
});

app.MapGet("/vanity/1.0/{app}/notification/list/{device}/{token?}", (string device) =>
{
    lock (Store.Lock)
    {
        var nots = Store.Load<NotificationState>("notifications.json");
        var dev = Store.SeedDevice(nots, device);
        Store.Save("notifications.json", nots);
        return Store.Json(dev.Items.OrderByDescending(o => o.DateSent).ThenByDescending(o => o.DeviceSendLogId).ToList());
    }
});

app.MapGet("/vanity/1.0/{app}/notification/ack/{device}/{token?}", (string device, HttpRequest request) => Store.MarkNotifications(false, device, request.Query["ids"]));
app.MapGet("/vanity/1.0/{app}/notification/dismiss/{device}/{token?}", (string device, HttpRequest request) => Store.MarkNotifications(true, device, request.Query["ids"]));

app.MapPost("/admin/notify", async (HttpRequest request) =>
{
    string sDevice = request.Query["device"];
    string sText = request.Query["text"];
    if (request.HasFormContentType)
    {
        var form = await request.ReadFormAsync();
        sDevice ??= form["device"];
        sText ??= form["text"];
    }
    if (string.IsNullOrEmpty(sDevice) || string.IsNullOrEmpty(sText))
    {
        return Results.BadRequest("device and text are needed");
    }
    lock (Store.Lock)
    {
        var nots = Store.Load<NotificationState>("notifications.json");
        var n = Store.AddNotification(nots, sDevice, sText);
        Store.Save("notifications.json", nots);
        return Store.Json(n);
    }
});

// ---------------------------------------------------------------- loyalty services: punch cards

app.MapPost("/vanity/1.0/{app}/punch/{action}", async (string action, HttpRequest request) =>
{
    var form = request.HasFormContentType ? await request.ReadFormAsync() : null;
    if (form == null)
    {
        return Results.BadRequest("form data expected");
    }
    string sEmail = ((string)form["email"] ?? "").Trim().ToLowerInvariant();
    string sPerson = sEmail.Length > 0 ? sEmail : "device:" + (string)form["gid"];
    string sCard = form["punchId"].FirstOrDefault() ?? "";
    string sPin = ((string)form["pin"] ?? "").Trim();
    var cards = Store.ReadData<Dictionary<string, PunchcardDef>>("punchcards.json") ?? new Dictionary<string, PunchcardDef>();

    lock (Store.Lock)
    {
        var punches = Store.Load<Dictionary<string, Dictionary<string, PunchRecord>>>("punches.json");
        if (!punches.TryGetValue(sPerson, out var mine))
        {
            mine = new Dictionary<string, PunchRecord>();
        }
        PunchRecord Record(string sId)
        {
            if (!mine.TryGetValue(sId, out var rec))
            {
                rec = new PunchRecord();
                mine[sId] = rec;
                punches[sPerson] = mine;
            }
            return rec;
        }

        switch (action.ToLowerInvariant())
        {
            case "getpunchcount":
            {
                var lst = new List<object>();
                foreach (string sId in form["punchId"].Distinct())
                {
                    if (sId != null && cards.TryGetValue(sId, out var def))
                    {
                        int iCount = mine.TryGetValue(sId, out var rec) ? rec.Punches.Count : 0;
                        //  PunchableStatus as the app reads it: 1 = can be punched, 2 = reward reached, must redeem
                        lst.Add(new { PunchId = sId, PunchableStatus = iCount >= def.Punches ? 2 : 1, NumPunches = iCount });
                    }
                }
                return Store.Json(lst);
            }
            case "setpunchwpin":
            {
                int iResult;
                if (!cards.TryGetValue(sCard, out var def))
                {
                    iResult = 4;
                }
                else if (sPin != def.Pin)
                {
                    iResult = 5;
                }
                else if (mine.TryGetValue(sCard, out var rec) && rec.Punches.Count >= def.Punches)
                {
                    iResult = 2;
                }
                else if (def.MaxPerDay > 0 && rec != null && rec.Punches.Count(o => o.Date == DateTime.UtcNow.Date) >= def.MaxPerDay)
                {
                    iResult = 3;
                }
                else
                {
                    Record(sCard).Punches.Add(DateTime.UtcNow);
                    Store.Save("punches.json", punches);
                    iResult = 1;
                }
                return Store.Json(new { SetPunchResponseId = iResult });
            }
            case "resetpunchwpin":
            {
                //  redeem: 1 done, 4 no such card, 5 wrong PIN, 0 the card has not reached its reward yet
                int iResult;
                if (!cards.TryGetValue(sCard, out var def))
                {
                    iResult = 4;
                }
                else if (sPin != def.Pin)
                {
                    iResult = 5;
                }
                else if (!mine.TryGetValue(sCard, out var rec) || rec.Punches.Count < def.Punches)
                {
                    iResult = 0;
                }
                else
                {
                    rec.Punches.Clear();
                    rec.Redeemed++;
                    Store.Save("punches.json", punches);
                    iResult = 1;
                }
                return Results.Text(iResult.ToString(), "text/plain");
            }
            case "invalidatepunch":
            {
                //  the hidden reset: the card's invalidate code clears this person's punches on it
                if (!cards.TryGetValue(sCard, out var def) || string.IsNullOrEmpty(def.Code) || sPin != def.Code)
                {
                    return Results.Text("0", "text/plain");
                }
                Record(sCard).Punches.Clear();
                Store.Save("punches.json", punches);
                return Results.Text("1", "text/plain");
            }
        }
    }
    return Results.NotFound();
});

// ---------------------------------------------------------------- loyalty services: coupons

app.MapGet("/vanity/1.0/{app}/couponCarousel/{location}", (string location, HttpRequest request) =>
{
    string sColor = request.Query["bgcolor"];
    if (string.IsNullOrEmpty(sColor) || !System.Text.RegularExpressions.Regex.IsMatch(sColor, "^([0-9A-Fa-f]{3}|[0-9A-Fa-f]{6})$"))
    {
        sColor = "FFFFFF";
    }
    var all = Store.ReadData<Dictionary<string, List<Coupon>>>("coupons.json") ?? new Dictionary<string, List<Coupon>>();
    all.TryGetValue(location, out var coupons);

    var sb = new StringBuilder();
    sb.Append("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><meta name=\"viewport\" content=\"width=device-width\"><title>Coupons</title></head>\n");
    sb.Append("<body style=\"background-color:#" + sColor + "; font-family:sans-serif\">\n<div class=\"carousel\">\n");
    if (coupons == null || coupons.Count == 0)
    {
        sb.Append("<p>There are no coupons available at this location.</p>\n");
    }
    else
    {
        foreach (var c in coupons)
        {
            //  the app's getcoupons:// parser reads the id up to the first quote, the classes, and
            //  data-coupontext as "TITLE  TEXT" (two spaces) when the class has-coupon-text is present
            bool bText = !string.IsNullOrEmpty(c.Text);
            string sClass = "coupon" + (c.Redeemable ? " redeemable" : "") + (bText ? " has-coupon-text" : "");
            string sCouponText = (c.Title ?? "") + (bText ? "  " + c.Text : "");
            sb.Append("<div data-couponid=\"" + Store.Html(c.Id) + "\" class=\"" + sClass + "\" data-coupontext=\"" + Store.Html(sCouponText) +
                "\" data-couponexp=\"" + Store.Html(c.Expiration ?? "") + "\">");
            sb.Append("<h2>" + Store.Html(c.Title) + "</h2>");
            if (bText)
            {
                sb.Append("<p>" + Store.Html(c.Text) + "</p>");
            }
            if (!string.IsNullOrEmpty(c.Expiration))
            {
                sb.Append("<p class=\"expires\">" + Store.Html(c.Expiration) + "</p>");
            }
            sb.Append("</div>\n");
        }
    }
    sb.Append("</div>\n</body></html>\n");
    return Results.Text(sb.ToString(), "text/html; charset=utf-8");
});

// ---------------------------------------------------------------- the merchant's website

//  the Website module and the About Us page point at http://www.example.com/: the pages of data/site/
app.MapGet("/{page?}", (string page) =>
{
    string sFile = Path.Combine(Store.DataPath, "site", string.IsNullOrEmpty(page) ? "index.html" : Path.GetFileName(page));
    return File.Exists(sFile) ? Results.File(sFile, "text/html; charset=utf-8") : Results.NotFound();
});

app.Run();

// ---------------------------------------------------------------- data folder and state files

static class Store
{
    public static readonly object Lock = new object();
    public static string DataPath;
    public const string PackageHost = "http://devpackages.example";

    private static readonly JsonSerializerOptions m_wire = new JsonSerializerOptions();
    private static readonly JsonSerializerOptions m_file = new JsonSerializerOptions
    {
        WriteIndented = true,
        PropertyNameCaseInsensitive = true,
        ReadCommentHandling = JsonCommentHandling.Skip,
        AllowTrailingCommas = true
    };
    private static readonly Dictionary<string, (string, byte[])> m_zips = new Dictionary<string, (string, byte[])>();

    public static string FindDefaultData(string sContentRoot)
    {
        foreach (string sStart in new[] { sContentRoot, AppContext.BaseDirectory })
        {
            for (var dir = new DirectoryInfo(sStart); dir != null; dir = dir.Parent)
            {
                if (File.Exists(Path.Combine(dir.FullName, "Server.csproj")))
                {
                    return Path.Combine(dir.FullName, "data");
                }
            }
        }
        return Path.Combine(sContentRoot, "data");
    }

    public static IResult Json(object o)
    {
        return Results.Text(JsonSerializer.Serialize(o, m_wire), "application/json; charset=utf-8");
    }

    public static T ReadData<T>(string sName) where T : class
    {
        string sPath = Path.Combine(DataPath, sName);
        return File.Exists(sPath) ? JsonSerializer.Deserialize<T>(File.ReadAllText(sPath), m_file) : null;
    }

    public static T Load<T>(string sName) where T : class, new()
    {
        return ReadData<T>(Path.Combine("state", sName)) ?? new T();
    }

    public static void Save<T>(string sName, T value)
    {
        string sDir = Path.Combine(DataPath, "state");
        Directory.CreateDirectory(sDir);
        string sTemp = Path.Combine(sDir, sName + ".tmp");
        File.WriteAllText(sTemp, JsonSerializer.Serialize(value, m_file));
        File.Move(sTemp, Path.Combine(sDir, sName), true);
    }

    public static string Get(Dictionary<string, string> query, string sKey)
    {
        return query.TryGetValue(sKey, out string s) ? s : null;
    }

    public static string Nil(string s)
    {
        return string.IsNullOrEmpty(s) || s == "nil" ? null : s;
    }

    public static string Html(string s)
    {
        return System.Net.WebUtility.HtmlEncode(s ?? "");
    }

    /// The locations file with the highest version, or null.
    public static string LocationsFile()
    {
        if (!Directory.Exists(DataPath))
        {
            return null;
        }
        return Directory.GetFiles(DataPath, "locations.*.xml")
            .Where(o => Path.GetFileName(o).Split('.').Length == 3)
            .OrderByDescending(o => int.TryParse(Path.GetFileName(o).Split('.')[1], out int i) ? i : -1)
            .FirstOrDefault();
    }

    /// The dto_location values of the locations file, in file order.
    public static List<string> LocationIds()
    {
        string sFile = LocationsFile();
        if (sFile == null)
        {
            return new List<string>();
        }
        return XDocument.Load(sFile).Root.Elements("location")
            .Select(o => o.Element("dto_location")?.Value?.Trim())
            .Where(o => !string.IsNullOrEmpty(o)).ToList();
    }

    /// A pkg id is known when some location has a package folder named "<pkg>-...".
    public static bool IsKnownPackage(string sPkg)
    {
        string sRoot = Path.Combine(DataPath, "packages");
        return Directory.Exists(sRoot) && Directory.GetDirectories(sRoot).SelectMany(Directory.GetDirectories)
            .Any(o => Path.GetFileName(o).StartsWith(sPkg + "-", StringComparison.OrdinalIgnoreCase));
    }

    /// The package folder zipped, entries relative to the folder; rebuilt when a file changes.
    public static byte[] Zip(string sFolder)
    {
        var files = Directory.GetFiles(sFolder, "*", SearchOption.AllDirectories).OrderBy(o => o, StringComparer.Ordinal).ToList();
        string sStamp = files.Count + ":" + string.Join(";", files.Select(o => new FileInfo(o)).Select(o => o.Length + "@" + o.LastWriteTimeUtc.Ticks));
        lock (m_zips)
        {
            if (m_zips.TryGetValue(sFolder, out var cached) && cached.Item1 == sStamp)
            {
                return cached.Item2;
            }
            var ms = new MemoryStream();
            using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
            {
                foreach (string sFile in files)
                {
                    var entry = zip.CreateEntry(Path.GetRelativePath(sFolder, sFile).Replace('\\', '/'), CompressionLevel.Optimal);
                    var dt = File.GetLastWriteTime(sFile);
                    entry.LastWriteTime = dt.Year < 1980 ? new DateTime(1980, 1, 1) : dt;
                    using (var output = entry.Open())
                    using (var input = File.OpenRead(sFile))
                    {
                        input.CopyTo(output);
                    }
                }
            }
            byte[] bytes = ms.ToArray();
            m_zips[sFolder] = (sStamp, bytes);
            return bytes;
        }
    }

    /// Notification times go out the way the app reads them: unzoned, in the servers' US Eastern time
    /// (the app adds 4 hours in daylight saving time, else 5, then its own UTC offset).
    public static DateTime ServerNow()
    {
        DateTime dt = DateTime.UtcNow.AddHours(TimeZoneInfo.Local.IsDaylightSavingTime(DateTime.Now) ? -4 : -5);
        return new DateTime(dt.Ticks - dt.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Unspecified);
    }

    public static Notification AddNotification(NotificationState nots, string sDevice, string sText)
    {
        if (!nots.Devices.TryGetValue(sDevice, out var dev))
        {
            dev = new DeviceNotifications();
            nots.Devices[sDevice] = dev;
        }
        var n = new Notification { DeviceSendLogId = ++nots.NextId, MessageText = sText, DateSent = ServerNow(), DateAcknowledged = null };
        dev.Items.Add(n);
        return n;
    }

    /// ack (sets DateAcknowledged) or dismiss (removes) the notifications "N[,N...]" or "all" of a device.
    public static IResult MarkNotifications(bool bDismiss, string sDevice, string sIds)
    {
        if (string.IsNullOrEmpty(sIds))
        {
            return Results.BadRequest("ids missing");
        }
        bool bAll = sIds.Equals("all", StringComparison.OrdinalIgnoreCase);
        var ids = new HashSet<int>();
        foreach (string s in sIds.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            if (int.TryParse(s, out int i))
            {
                ids.Add(i);
            }
        }

        lock (Lock)
        {
            var nots = Load<NotificationState>("notifications.json");
            if (nots.Devices.TryGetValue(sDevice, out var dev))
            {
                if (bDismiss)
                {
                    dev.Items.RemoveAll(o => bAll || ids.Contains(o.DeviceSendLogId));
                }
                else
                {
                    foreach (var n in dev.Items.Where(o => (bAll || ids.Contains(o.DeviceSendLogId)) && o.DateAcknowledged == null))
                    {
                        n.DateAcknowledged = ServerNow();
                    }
                }
                Save("notifications.json", nots);
            }
        }
        return Results.Text("OK", "text/plain");
    }

    /// A device seen for the first time gets the messages of data/notifications.json once.
    public static DeviceNotifications SeedDevice(NotificationState nots, string sDevice)
    {
        if (!nots.Devices.TryGetValue(sDevice, out var dev) || !dev.Seeded)
        {
            foreach (string sText in ReadData<List<string>>("notifications.json") ?? new List<string>())
            {
                AddNotification(nots, sDevice, sText);
            }
            dev = nots.Devices.TryGetValue(sDevice, out var d) ? d : new DeviceNotifications();
            nots.Devices[sDevice] = dev;
            dev.Seeded = true;
        }
        return dev;
    }
}

class Registration
{
    public string App { get; set; }
    public string DeviceId { get; set; }
    public string PushToken { get; set; }
    public string BusinessId { get; set; }
    public string LocationId { get; set; }
    public string Email { get; set; }
    public string OsId { get; set; }
    public string Latitude { get; set; }
    public string Longitude { get; set; }
    public string Accuracy { get; set; }
    public string DevInfo { get; set; }
    public string SysVer { get; set; }
    public string LogId { get; set; }
    public string ChLoc { get; set; }
    public string V2 { get; set; }
    public DateTime Received { get; set; }
    public Dictionary<string, string> Query { get; set; }
}

class RegistrationState
{
    public Dictionary<string, Registration> Devices { get; set; } = new Dictionary<string, Registration>();
    public List<Registration> Log { get; set; } = new List<Registration>();
}

class Notification
{
    public int DeviceSendLogId { get; set; }
    public string MessageText { get; set; }
    public DateTime DateSent { get; set; }
    public DateTime? DateAcknowledged { get; set; }
}

class DeviceNotifications
{
    public bool Seeded { get; set; }
    public List<Notification> Items { get; set; } = new List<Notification>();
}

class NotificationState
{
    public int NextId { get; set; }
    public Dictionary<string, DeviceNotifications> Devices { get; set; } = new Dictionary<string, DeviceNotifications>();
}

class PunchcardDef
{
    public string Pin { get; set; }
    public int Punches { get; set; }
    public string Code { get; set; }
    public int MaxPerDay { get; set; }
}

class PunchRecord
{
    public List<DateTime> Punches { get; set; } = new List<DateTime>();
    public int Redeemed { get; set; }
}

class Coupon
{
    public string Id { get; set; }
    public string Title { get; set; }
    public string Text { get; set; }
    public string Expiration { get; set; }
    public bool Redeemable { get; set; } = true;
}
