// Stand-in of the app's cloud web API (not the real service): a small ASP.NET Core server on
// 127.0.0.1 with exactly the endpoints the app's clients call, doing the work on its own store
// (CloudStore). Usage: CloudServer [--urls http://127.0.0.1:PORT] [seed.json]  (default port 5080).
// The app joins most of its paths and field names from hidden strings; with the app's placeholder
// store (ResourceText_<id>, StringTable_<id>) that is what it sends, so the routes below are named
// by the same ids. A reset code is not mailed: the server prints it.
using System.Text.Json.Nodes;
using System.Xml.Linq;

var urls = args.Any(a => a.StartsWith("--urls")) ? args : args.Append("--urls=http://127.0.0.1:5080").ToArray();
var builder = WebApplication.CreateBuilder(urls);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.Services.ConfigureHttpJsonOptions(options => options.SerializerOptions.PropertyNamingPolicy = null);
var app = builder.Build();
var store = new CloudStore();
string seed = args.FirstOrDefault(a => !a.StartsWith("--") && a.EndsWith(".json"));
if (seed != null)
    store.Seed(seed);

string Rt(int id) => "/ResourceText_" + id;
// Generation A's cloud client joins its base address from three hidden strings; the last two follow
// the server's address.
string St(int id) => "/StringTable_21618StringTable_23284/StringTable_" + id;

IResult Error(int status, string error, string description) =>
    Results.Json(new { Error = error, Message = description, Description = description, StatusCode = status }, statusCode: status);

async Task<JsonObject> Body(HttpRequest request) =>
    (await JsonNode.ParseAsync(request.Body))?.AsObject() ?? new JsonObject();

// Generation B sends "Authorization: Bearer <token>"; generation A names the header and its prefix by hidden strings.
string BearerToken(HttpRequest request)
{
    string header = request.Headers.Authorization, hidden = request.Headers["StringTable_23474"];
    return header != null && header.StartsWith("Bearer ") ? header.Substring(7)
        : hidden != null && hidden.StartsWith("StringTable_23225") ? hidden.Substring("StringTable_23225".Length) : null;
}

CloudStore.Account Bearer(HttpRequest request) => store.ByToken(BearerToken(request));

IResult Unauthorized() => Error(401, "Unauthorized", "Log in again");

void Map(string method, IEnumerable<string> paths, Delegate handler)
{
    foreach (string path in paths)
        app.MapMethods(path, new[] { method }, handler);
}

// Accounts.
Map("POST", new[] { Rt(24331), St(24428) }, async (HttpRequest request) =>
{
    JsonObject body = await Body(request);
    string email = (string)body["Email"], password = (string)body["Password"];
    lock (store.Lock)
    {
        if (string.IsNullOrWhiteSpace(email) || !email.Contains('@'))
            return Error(400, "InvalidEmail", "Enter a valid e-mail address");
        if (string.IsNullOrEmpty(password) || password.Length < 6)
            return Error(400, "WeakPassword", "The password needs at least 6 characters");
        if (store.Accounts.ContainsKey(email))
            return Error(409, "AccountExists", "An account with this e-mail already exists");
        return Results.Json(new { BearerToken = store.IssueToken(store.Create((string)body["FullName"], email, password)) });
    }
});
Map("POST", new[] { Rt(24323), St(24113) }, async (HttpRequest request) =>
{
    JsonObject body = await Body(request);
    lock (store.Lock)
    {
        store.Accounts.TryGetValue((string)body["Email"] ?? "", out var account);
        if (!store.Verify(account, (string)body["Password"]))
            return Error(400, "InvalidCredentials", "Wrong e-mail or password");
        return Results.Json(new { BearerToken = store.IssueToken(account) });
    }
});
Map("POST", new[] { Rt(23793), St(24208) }, (HttpRequest request) =>
{
    lock (store.Lock)
    {
        var account = Bearer(request);
        if (account == null)
            return Unauthorized();
        account.Tokens.Remove(BearerToken(request));
        return Results.Json(new { });
    }
});
Map("DELETE", new[] { Rt(23782), St(24271) }, async (HttpRequest request) =>
{
    JsonObject body = await Body(request);
    lock (store.Lock)
    {
        var account = Bearer(request);
        if (account == null)
            return Unauthorized();
        if (!string.Equals(account.Email, (string)body["Email"], StringComparison.OrdinalIgnoreCase) || !store.Verify(account, (string)body["Password"]))
            return Error(400, "InvalidCredentials", "Wrong e-mail or password");
        store.Accounts.Remove(account.Email);
        return Results.Json(new { });
    }
});
Map("POST", new[] { Rt(23766), St(24099) }, (HttpRequest request) =>
{
    string email = request.Query["ResourceText_23736"].FirstOrDefault() ?? request.Query["StringTable_24168"].FirstOrDefault();
    lock (store.Lock)
    {
        if (!store.Accounts.TryGetValue(email ?? "", out var account))
            return Error(404, "UnknownEmail", "No account has this e-mail");
        account.ResetCode = Random.Shared.Next(100000, 1000000).ToString();
        Console.WriteLine($"reset code for {account.Email}: {account.ResetCode}");
        return Results.Json(new { });
    }
});
Map("PUT", new[] { Rt(23742), St(24234) }, async (HttpRequest request) =>
{
    JsonObject body = await Body(request);
    lock (store.Lock)
    {
        store.Accounts.TryGetValue((string)body["Email"] ?? "", out var account);
        if (account?.ResetCode == null || account.ResetCode != (string)body["ResetCode"])
            return Error(400, "InvalidResetCode", "The reset code is not valid");
        store.SetPassword(account, (string)body["NewPassword"]);
        return Results.Json(new { BearerToken = store.IssueToken(account) });
    }
});
Map("PUT", new[] { Rt(23734), St(24304) }, async (HttpRequest request) =>
{
    JsonObject body = await Body(request);
    lock (store.Lock)
    {
        store.Accounts.TryGetValue((string)body["Email"] ?? "", out var account);
        if (!store.Verify(account, (string)body["Password"]))
            return Error(400, "InvalidCredentials", "Wrong e-mail or password");
        store.SetPassword(account, (string)body["NewPassword"]);
        return Results.Json(new { BearerToken = store.IssueToken(account) });
    }
});

// Tuners and vehicles.
Map("GET", new[] { Rt(23726), St(23864) }, () => Results.Content(store.Tuners.ToJsonString(), "application/json"));
Map("POST", new[] { Rt(23707), St(23935) }, async (HttpRequest request) =>
{
    JsonObject body = await Body(request);
    lock (store.Lock)
    {
        var account = Bearer(request);
        if (account == null)
            return Unauthorized();
        if (!store.Tuners.Any(t => (int)t["Id"] == (int?)body["TunerId"]))
            return Error(400, "UnknownTuner", "No such tuner");
        if (string.IsNullOrWhiteSpace((string)body["Vin"]))
            return Error(400, "InvalidVin", "The vehicle has no VIN");
        int id = store.NextId();
        body["Owner"] = account.Email;
        store.Vehicles[id] = body;
        Console.WriteLine($"vehicle {id} from {account.Email}: {body.ToJsonString()}");
        return Results.Json(new { VehicleId = id });
    }
});

// Generation A's product codes (seed: Code, TunerId): the code's tuner, and the vehicle sent under it. The client
// maps the error names (hidden strings) to its exceptions; a code the seed does not hold is not found (22886).
JsonNode ProductCode(string code) => store.ProductCodes.FirstOrDefault(c => (string)c["Code"] == code);
app.MapGet("/StringTable_21618StringTable_23284/vehicledata/{code}", (HttpRequest request, string code) =>
{
    if (Bearer(request) == null)
        return Unauthorized();
    if (ProductCode(code) is not { } found)
        return Error(404, "StringTable_22886", "No such product code");
    JsonNode tuner = store.Tuners.FirstOrDefault(t => (int)t["Id"] == (int)found["TunerId"]);
    return Results.Json(new { Code = code, TunerId = (int)found["TunerId"], CompanyName = (string)tuner?["Company"], StatusCode = "Active", Redeemable = true });
});
app.MapPost("/StringTable_21618StringTable_23284/vehicledata/{code}", async (HttpRequest request, string code) =>
{
    JsonObject body = await Body(request);
    lock (store.Lock)
    {
        var account = Bearer(request);
        if (account == null)
            return Unauthorized();
        if (ProductCode(code) is not { } found)
            return Error(404, "StringTable_22886", "No such product code");
        found["Vehicle"] = body;
        Console.WriteLine($"vehicle for product code {code} from {account.Email}: {body.ToJsonString()}");
        return Results.Json(new { });
    }
});

// Uploaded files: every form field is kept by its name, the file and its comment with them; the
// hash the client sends, where it sends one, must be the file's.
void Upload(string path, string kind, string fileField, string hashField, string nameField, string commentField) =>
    Map("POST", new[] { path }, async (HttpRequest request) =>
    {
        var form = await request.ReadFormAsync();
        IFormFile file = form.Files[fileField];
        if (file == null)
            return Error(400, "NoFile", "No file was sent");
        var stream = new MemoryStream();
        await file.CopyToAsync(stream);
        var stored = new CloudStore.StoredFile { Kind = kind, Content = stream.ToArray(), Name = nameField == null ? file.FileName : (string)form[nameField], Description = commentField == null ? null : (string)form[commentField] };
        stored.Hash = CloudStore.Sha256(stored.Content);
        foreach (var field in form)
            stored.Fields[field.Key] = field.Value;
        // The app drops the separators of the hex pairs by a hidden string; with the placeholder they stay.
        if (hashField != null && stored.Hash != ((string)form[hashField])?.Replace("-", ""))
            return Error(400, "HashMismatch", "The file does not match its hash");
        lock (store.Lock)
        {
            var account = Bearer(request);
            if (account == null)
                return Unauthorized();
            stored.Id = store.NextId();
            stored.Owner = account.Email;
            store.Uploads.Add(stored);
        }
        Console.WriteLine($"{kind} file {stored.Id} from {stored.Owner}: {stored.Name}, {stored.Content.Length} bytes, comment: {stored.Description}");
        return Results.Json(new { });
    });
Upload(Rt(23699), "rom", "ResourceText_23699", "ResourceText_23662", "ResourceText_23658", "ResourceText_23634");
Upload(Rt(24042), "tune", "ResourceText_24034", "ResourceText_24062", "ResourceText_24026", "ResourceText_23552");
Upload(Rt(24000), "log", "ResourceText_23988", "ResourceText_23992", "ResourceText_24012", "ResourceText_24022");
Upload(St(23973), "rom", "StringTable_23973", null, "StringTable_23565", "StringTable_23955");
Upload(St(16821), "log", "StringTable_16813", "StringTable_16710", "StringTable_16805", "StringTable_16429");
Upload(St(16636), "dtc", "StringTable_18353", "StringTable_18065", "StringTable_18071", "StringTable_16613");

// The account's flash files (from its tuner: the seed's FlashFiles of its e-mail) and their content.
Map("GET", new[] { Rt(23624) }, (HttpRequest request) =>
{
    lock (store.Lock)
    {
        var account = Bearer(request);
        if (account == null)
            return Unauthorized();
        return Results.Json(store.FlashFiles.Where(f => string.Equals(f.Owner, account.Email, StringComparison.OrdinalIgnoreCase))
            .Select(f => new { f.Id, Created = f.Created.ToString("o"), f.Name, f.Hash }));
    }
});
// The client fills the file's id into a path segment named by a hidden string; with the placeholder
// store its path holds no such segment, so the id does not reach the server.
Map("GET", new[] { Rt(23609) + "/{id?}" }, (HttpRequest request) =>
{
    lock (store.Lock)
    {
        var account = Bearer(request);
        if (account == null)
            return Unauthorized();
        var file = int.TryParse(request.RouteValues["id"]?.ToString(), out int id) ? store.FlashFiles.FirstOrDefault(f => f.Id == id && f.Owner == account.Email) : null;
        return file == null ? Error(404, "NotFound", "The request names no flash file of this account") : Results.Bytes(file.Content);
    }
});

// Generation A's list of the account's flash files, and one file's content by its id and hash.
Map("GET", new[] { St(17042) }, (HttpRequest request) =>
{
    lock (store.Lock)
    {
        var account = Bearer(request);
        if (account == null)
            return Unauthorized();
        return Results.Json(store.FlashFiles.Where(f => string.Equals(f.Owner, account.Email, StringComparison.OrdinalIgnoreCase))
            .Select(f => new { f.Id, Created = f.Created.ToString("o"), f.Hash, EcuType = "Engine", Filename = f.Name }));
    }
});
Map("GET", new[] { St(19018) }, (HttpRequest request) =>
{
    lock (store.Lock)
    {
        var account = Bearer(request);
        if (account == null)
            return Unauthorized();
        var file = store.FlashFiles.FirstOrDefault(f => f.Id.ToString() == request.Query["StringTable_19099"] && f.Hash == request.Query["StringTable_19095"] && f.Owner == account.Email);
        return file == null ? Error(404, "NotFound", "No such flash file") : Results.Bytes(file.Content);
    }
});

// Telemetry: the body is kept as sent.
Map("POST", new[] { "/v1/tracking", "/StringTable_21618StringTable_24395" }, async (HttpRequest request) =>
{
    string body = await new StreamReader(request.Body).ReadToEndAsync();
    lock (store.Lock)
        store.Telemetry.Add(body);
    Console.WriteLine($"telemetry: {body}");
    return Results.Json(new { });
});

// Dealer locator (XML): dealers, products, dongles, a dealer's logo.
XElement Text(string name, JsonNode node) => node == null ? null : new XElement(name, node.ToString());
XElement ProductXml(JsonNode p) => new XElement("Product", new XAttribute("id", (int)p["Id"]),
    Text("Title", p["Title"]), Text("Make", p["Make"]), Text("ProductUrl", p["ProductUrl"]), Text("ImageUrl", p["ImageUrl"]), Text("Description", p["Description"]));
XElement DealerXml(JsonNode d)
{
    JsonNode a = d["Address"] ?? new JsonObject();
    return new XElement("Dealer", new XAttribute("id", (int)d["Id"]),
        Text("Name", d["Name"]), Text("ParentId", d["ParentId"] ?? 0), Text("ParentName", d["ParentName"]),
        new XElement("Address", new[] { "Latitude", "Longitude", "Line1", "Line2", "City", "County", "Postcode", "CountryCode", "CountryName" }.Select(n => Text(n, a[n]))),
        Text("CustomerTypeCode", d["CustomerTypeCode"]), Text("CustomerType", d["CustomerType"]), Text("PhoneNumber", d["PhoneNumber"]),
        Text("EmailAddress", d["EmailAddress"]), Text("Website", d["Website"]),
        new XElement("Products", store.Products.Where(p => (d["Products"]?.AsArray() ?? new JsonArray()).Any(id => (int)id == (int)p["Id"])).Select(ProductXml)),
        new XElement("HasLogo", store.DealerLogos.ContainsKey((int)d["Id"]) ? "true" : "false"));
}
IResult Xml(XElement root) => Results.Content(root.ToString(), "text/xml; charset=utf-8");
// Generation B's dealer client asks the server's root; generation A's joins its base address from hidden
// strings and puts the resource right after it.
foreach (string prefix in new[] { "/", "/StringTable_21618StringTable_16485" })
{
    app.MapGet(prefix + "dealers", () => Xml(new XElement("Dealers", store.Dealers.Select(DealerXml))));
    app.MapGet(prefix + "products", () => Xml(new XElement("Products", store.Products.Select(ProductXml))));
    // Both clients ask dealers/{n} for one dealer and for the dealers of product n: a product id gives
    // that product's dealers, a dealer id the dealer (the seed keeps the two kinds of id apart).
    app.MapGet(prefix + "dealers/{id:int}", (int id) =>
    {
        if (store.Products.Any(p => (int)p["Id"] == id))
            return Xml(new XElement("Dealers", store.Dealers.Where(d => (d["Products"]?.AsArray() ?? new JsonArray()).Any(p => (int)p == id)).Select(DealerXml)));
        JsonNode dealer = store.Dealers.FirstOrDefault(d => (int)d["Id"] == id);
        return dealer == null ? Results.NotFound() : Xml(DealerXml(dealer));
    });
    app.MapGet(prefix + "dealers/{id:int}/avatarImage", (int id) =>
        store.DealerLogos.TryGetValue(id, out byte[] logo) ? Results.Bytes(logo, "image/png") : Results.NotFound());
    app.MapGet(prefix + "dongles/{serial}", (string serial) =>
    {
        JsonNode dongle = store.Dongles.FirstOrDefault(d => d["Id"].ToString() == serial);
        return dongle == null ? Results.NotFound() : Xml(new XElement("Dongle", new XAttribute("id", serial),
            Text("TypeCode", dongle["TypeCode"]), Text("TypeName", dongle["TypeName"]), new XElement("Assigned", dongle["DealerId"] != null ? "true" : "false"), Text("DealerId", dongle["DealerId"] ?? 0)));
    });
}

// Interface firmware: the version of each type, and a type's image.
app.MapGet("/vehicles/ecus", () => Xml(new XElement("Files", store.Firmware.Select(f => new XElement("File", new XAttribute("type", f.Type), new XElement("Version", f.Version))))));
app.MapGet("/vehicles/ecus/{name}", (string name, string type) =>
{
    var firmware = store.Firmware.Where(f => f.Type == type).ToList();
    return firmware.Count == 0 ? Results.NotFound() : Results.Bytes(firmware[^1].Content);
});

// Connect files and ECU definitions: a list by name, one file's details, its content.
XElement FileXml(CloudStore.ConnectFile f) => new XElement("EcuConnectFile", new XAttribute("id", f.Id),
    new XElement("FileName", f.FileName), new XElement("FilePath", f.FilePath), new XElement("FileSize", f.Content.Length),
    new XElement("LastModifiedDate", f.LastModified.ToString("o")), new XElement("Sha256Hash", CloudStore.Sha256(f.Content)));
foreach (string prefix in new[] { "/", "/StringTable_21618StringTable_16730" })
{
    app.MapGet(prefix + "files", (string path) => Xml(new XElement("EcuConnectFiles", store.Files.Where(f => f.List == path).Select(FileXml))));
    app.MapGet(prefix + "files/{id}", (uint id) => store.Files.FirstOrDefault(f => f.Id == id) is { } f ? Xml(FileXml(f)) : Results.NotFound());
    app.MapGet(prefix + "files/{id}/content", (uint id) => store.Files.FirstOrDefault(f => f.Id == id) is { } f ? Results.Bytes(f.Content) : Results.NotFound());
}

app.Run();
