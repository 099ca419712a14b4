// Stands in for the GCC server the app talks to: registration and sign-in, password recovery, the
// active billing product, payments, authorisation and the position / work-time uploads. Accounts
// live in memory; every request is printed as one line: endpoint, decoded content and the answer.
//
//   dotnet run --project stubs/GccServer -- --urls http://127.0.0.1:27779 [--company ABCD1234EFGH]... [--product t_s_fb_abo1]
using System.Globalization;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using GccObjects.Net.CommonObjects.Technical;
using GccObjects.Net.CustomersCluster.GM_MobileCustomerCluster;
using GccObjects.Net.GeoAreasManagement;
using GM_PersonalDevice;
using ProtoBuf;

var companies = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
string product = "t_s_fb_abo1";
var hostArgs = new List<string>();
for (int i = 0; i < args.Length; i++)
{
    if (args[i] == "--company" && i + 1 < args.Length)
        companies.Add(args[++i].Replace("-", ""));
    else if (args[i] == "--product" && i + 1 < args.Length)
        product = args[++i];
    else
        hostArgs.Add(args[i]);
}

var builder = WebApplication.CreateBuilder(hostArgs.ToArray());
builder.Logging.ClearProviders();
var app = builder.Build();

var gate = new object();
var accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase); // by login
var tokens = new Dictionary<string, Account>();                                  // bearer token -> account
var purchases = new List<Purchase>();
long lastTroId = 0;

// A body that can't be decoded is answered 400 and printed like any other request.
app.Use(async (ctx, next) =>
{
    try { await next(); }
    catch (Exception ex) when (!ctx.Response.HasStarted)
    {
        Print($"{ctx.Request.Path} undecodable request ({ex.GetType().Name})", "400", null);
        ctx.Response.StatusCode = 400;
    }
});

app.MapPost("/modules.post.GM_MobileCustomerCluster/registration", async (HttpRequest req) =>
{
    var capsule = Decode<HttpCapsule>(await Body(req));
    var reg = Decode<App_BelraRioFb_UserRegistration>(capsule.Body ?? new byte[0]);
    string company = (reg.CompanyBindingID ?? "").Replace("-", "").Trim();
    string what = capsule.Type == "App_BelraRioFb_UserRegistration_New"
        ? $"registration New login={reg.Email} plate={reg.CarLicensePlate} company={company}"
        : $"registration {capsule.Type?.Replace("App_BelraRioFb_UserRegistration_", "")} login={reg.Email}";
    Account acc;
    string answer;
    lock (gate)
    {
        accounts.TryGetValue(reg.Email ?? "", out acc);
        if (capsule.Type == "App_BelraRioFb_UserRegistration_New")
        {
            if (acc != null)
                answer = "ERROR-LoginAlreadyExists";
            else if (accounts.Values.Any(a => string.Equals(a.Plate, (reg.CarLicensePlate ?? "").Trim(), StringComparison.OrdinalIgnoreCase)))
                answer = "ERROR-TroLicensePlateAlreadyInTheSystem";
            else if (company != "" && !companies.Contains(company))
                answer = "ERROR-SuppliedFirmenIdentificatorIsWrong";
            else
            {
                lastTroId++;
                acc = new Account
                {
                    Login = reg.Email, Password = reg.Password, Plate = (reg.CarLicensePlate ?? "").Trim(),
                    Company = company.ToUpperInvariant(), TroId = lastTroId, TroSecondId = 100000 + lastTroId
                };
                accounts[acc.Login] = acc;
                answer = "OK";
            }
        }
        else if (capsule.Type == "App_BelraRioFb_UserRegistration_Existing")
        {
            if (acc == null)
                answer = "ERROR-WrongLogin";
            else if (acc.Password != reg.Password)
                answer = "ERROR-WrongPassword";
            else
                answer = "OK";
        }
        else
            answer = "ERROR-UnknownType";
    }

    if (answer != "OK")
        return Answer(what, new HttpCapsule { Type = answer }, answer);

    var response = new App_BelraRioFb_UserRegistration_Response
    {
        LicensePlate = acc.Plate, TroId = acc.TroId, TroSecondId = acc.TroSecondId,
        Host = OwnAddress(), FirmenIdentificator = acc.Company
    };
    return Answer(what, new HttpCapsule { Type = "OK", Body = Encode(response) },
        $"OK plate={response.LicensePlate} TroId={response.TroId} TroSecondId={response.TroSecondId} Host={response.Host} company={response.FirmenIdentificator}");
});

app.MapPost("/modules.post.GM_MobileCustomerCluster/gccfbloggerapp", async (HttpRequest req) =>
{
    var capsule = Decode<HttpCapsule>(await Body(req));
    if (capsule.Type != "App_BelraRioFb_UserRegistration_PasswordRecovery")
        return Answer($"gccfbloggerapp {capsule.Type}", new HttpCapsule { Type = "ERROR-UnknownType" }, "ERROR-UnknownType");

    string login = Encoding.UTF8.GetString(capsule.Body ?? new byte[0]);
    string what = $"gccfbloggerapp PasswordRecovery login={login}";
    lock (gate)
    {
        if (!accounts.TryGetValue(login, out var acc))
            return Answer(what, new HttpCapsule { Type = "ERROR-WrongLogin" }, "ERROR-WrongLogin");

        acc.Password = RandomNumberGenerator.GetString("abcdefghkmnpqrstuvwxyz23456789", 8);
        foreach (var t in tokens.Where(p => p.Value == acc).Select(p => p.Key).ToList())
            tokens.Remove(t);
        return Answer(what + $" new password={acc.Password}", new HttpCapsule { Type = "OK" }, "OK");
    }
});

app.MapPost("/modules.http.GM_MobileCustomerCluster/FBApp_GetActiveBilling", () =>
    Answer("FBApp_GetActiveBilling", new HttpCapsule { Type = product }, product));

app.MapPost("/modules.http.GM_GoogleApiStecServer/acceptPayment", async (HttpRequest req) =>
{
    var capsule = Decode<HttpCapsule>(await Body(req));
    var p = Decode<Purchase>(capsule.Body ?? new byte[0]);
    lock (gate)
        purchases.Add(p);
    return Answer($"acceptPayment {capsule.Type} login={p.Login} product={p.ProductId} package={p.PackageName} order={p.OrderId} " +
        $"state={p.PurchaseState} time={p.PurchaseTime} token={p.PurchaseToken} payload={p.DeveloperPayload}",
        new HttpCapsule { Type = "OK" }, "OK");
});

app.MapPost("/authorise", (HttpRequest req) =>
{
    string login = "", password = "";
    if (AuthenticationHeaderValue.TryParse(req.Headers.Authorization, out var h) && h.Scheme == "Basic" && h.Parameter != null)
    {
        try
        {
            string pair = Encoding.UTF8.GetString(Convert.FromBase64String(h.Parameter));
            int colon = pair.IndexOf(':');
            if (colon >= 0) { login = pair.Substring(0, colon); password = pair.Substring(colon + 1); }
        }
        catch (FormatException) { }
    }
    lock (gate)
    {
        if (!accounts.TryGetValue(login, out var acc) || acc.Password != password)
            return Print($"authorise login={login}", "401 wrong credentials", Results.StatusCode(401));
        string token = Guid.NewGuid().ToString("N");
        tokens[token] = acc;
        return Print($"authorise login={login}", "200 token", Results.Text(token));
    }
});

app.MapPost("/modules.http.GM_PersonalDevice/gccloggerpositions", async (HttpRequest req) =>
{
    var acc = Bearer(req);
    if (acc == null)
        return Print("gccloggerpositions token=unknown", "AUTH IS WRONG", Results.Text("AUTH IS WRONG"));
    var rows = Decode<List<byte[]>>(await Body(req)).Select(Decode<PositionEvent>).ToList();
    return Print($"gccloggerpositions login={acc.Login} rows={rows.Count}: " + string.Join(" ", rows.Select(r => "[" + Describe(r) + "]")),
        "OK", Results.Text("OK"));
});

app.MapPost("/modules.http.GM_WTA/gccloggerwta", async (HttpRequest req) =>
{
    var acc = Bearer(req);
    if (acc == null)
        return Print("gccloggerwta token=unknown", "AUTH IS WRONG", Results.Text("AUTH IS WRONG"));
    var rows = Decode<List<byte[]>>(await Body(req)).Select(Decode<WtaEvent>).ToList();
    return Print($"gccloggerwta login={acc.Login} rows={rows.Count}: " + string.Join(" ", rows.Select(r => $"[{Time(r.udt)} {(r.IsOn ? "on" : "off")}]")),
        "OK", Results.Text("OK"));
});

app.MapFallback((HttpRequest req) => Print($"unknown {req.Method} {req.Path}", "404", Results.NotFound()));

app.Start();
Console.WriteLine("GccServer listening on " + OwnAddress());
Console.Out.Flush();
app.WaitForShutdown();

// ---- helpers ----

string OwnAddress() => app.Urls.First().TrimEnd('/');

Account Bearer(HttpRequest req)
{
    if (!AuthenticationHeaderValue.TryParse(req.Headers.Authorization, out var h) || h.Scheme != "Bearer" || h.Parameter == null)
        return null;
    lock (gate)
        return tokens.TryGetValue(h.Parameter, out var acc) ? acc : null;
}

static IResult Print(string what, string answer, IResult result)
{
    Console.WriteLine(what + " -> " + answer);
    Console.Out.Flush();
    return result;
}

static IResult Answer(string what, HttpCapsule capsule, string answer) =>
    Print(what, answer, Results.Bytes(Encode(capsule), "application/octet-stream"));

static async Task<byte[]> Body(HttpRequest req)
{
    using var ms = new MemoryStream();
    await req.Body.CopyToAsync(ms);
    return ms.ToArray();
}

static T Decode<T>(byte[] data) => Serializer.Deserialize<T>(new MemoryStream(data));

static byte[] Encode(object o)
{
    using var ms = new MemoryStream();
    Serializer.NonGeneric.Serialize(ms, o);
    return ms.ToArray();
}

static string Time(DateTime t) => t.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);

// Keeps a printed text on one line.
static string Q(string text) => (text ?? "").Replace("\r", "").Replace("\n", "\\n");

static string F(double v) => v.ToString("F6", CultureInfo.InvariantCulture);

static string Describe(PositionEvent r)
{
    var s = new StringBuilder($"{Time(r.udt)} {F(r.Lat)},{F(r.Lon)} {r.TroBusinessType} private={r.PrivatePosition}");
    s.Append(" bt=" + (string.IsNullOrEmpty(r.BluetoothDeviceName) ? "-" : r.BluetoothDeviceName));
    s.Append(" event=" + (string.IsNullOrEmpty(r.EventType) ? "-" : r.EventType));
    if (r.EventType == "GM_PersonalDevice.Event.CreateGeoArea" && r.Event != null)
    {
        var ga = Decode<GccGeoArea>(r.Event);
        s.Append($" name=\"{Q(ga.Name)}\" address=\"{Q(ga.Address)}\" type={ga.RoutePointType}");
        foreach (var z in ga.GeoAreaZones)
            s.Append($" zone={z.ZoneType}({F(z.TopLeftX)},{F(z.TopLeftY)})-({F(z.BottomRightX)},{F(z.BottomRightY)})");
    }
    else if (r.EventType == "GM_PersonalDevice.Event.RouteDescription" && r.Event != null)
        s.Append($" text=\"{Q(Decode<Event_RouteDescription>(r.Event).Text)}\"");
    return s.ToString();
}

class Account
{
    public string Login, Password, Plate, Company;
    public long TroId, TroSecondId;
}
