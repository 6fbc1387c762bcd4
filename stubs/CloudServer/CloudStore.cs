// Stand-in of the app's cloud service (not the real one): the store behind the stand-in server.
// Accounts with salted PBKDF2 password hashes, bearer tokens and reset codes; tuners, vehicles,
// uploaded files with their comments, flash files, dealers, products, dongles, interface firmware,
// connect files and ECU definition files, telemetry posts. It lives in memory; a seed file
// (JSON, see sample/seed.json) fills the catalogue at start.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

public class CloudStore
{
    public class Account
    {
        public string Email, FullName, Salt, PasswordHash, ResetCode;
        public HashSet<string> Tokens = new HashSet<string>();
    }

    public class StoredFile
    {
        public int Id;
        public string Owner, Kind, Name, Description, Hash;
        public DateTime Created = DateTime.UtcNow;
        public Dictionary<string, string> Fields = new Dictionary<string, string>();
        public byte[] Content;
    }

    public class ConnectFile
    {
        public uint Id;
        public string List, FileName, FilePath;
        public DateTime LastModified;
        public byte[] Content;
    }

    public readonly object Lock = new object();
    public readonly Dictionary<string, Account> Accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
    public readonly Dictionary<int, JsonObject> Vehicles = new Dictionary<int, JsonObject>();
    public readonly List<StoredFile> Uploads = new List<StoredFile>();
    public readonly List<StoredFile> FlashFiles = new List<StoredFile>();
    public readonly List<string> Telemetry = new List<string>();
    public JsonArray Tuners = new JsonArray(), Dealers = new JsonArray(), Products = new JsonArray(), Dongles = new JsonArray(), ProductCodes = new JsonArray();
    public readonly Dictionary<int, byte[]> DealerLogos = new Dictionary<int, byte[]>();
    public readonly List<(string Type, string Version, byte[] Content)> Firmware = new List<(string, string, byte[])>();
    public readonly List<ConnectFile> Files = new List<ConnectFile>();
    int nextId = 1;

    public int NextId() => nextId++;

    // The seed: Tuners, Products, Dealers (Logo: an image file), Dongles, ProductCodes as the clients
    // read them; Firmware (Type, Version, File); Files (List, FileName, FilePath, File); FlashFiles
    // (Email, Name, File). File names are relative to the seed file.
    public void Seed(string path)
    {
        string folder = Path.GetDirectoryName(Path.GetFullPath(path));
        byte[] Read(JsonNode node) => File.ReadAllBytes(Path.Combine(folder, (string)node["File"]));
        JsonObject seed = JsonNode.Parse(File.ReadAllText(path)).AsObject();
        JsonArray Array(string name) => seed[name]?.AsArray() ?? new JsonArray();
        Tuners = Array("Tuners");
        Products = Array("Products");
        Dongles = Array("Dongles");
        ProductCodes = Array("ProductCodes");
        Dealers = Array("Dealers");
        foreach (JsonNode dealer in Dealers)
            if (dealer["Logo"] != null)
                DealerLogos[(int)dealer["Id"]] = File.ReadAllBytes(Path.Combine(folder, (string)dealer["Logo"]));
        foreach (JsonNode firmware in Array("Firmware"))
            Firmware.Add(((string)firmware["Type"], (string)firmware["Version"], Read(firmware)));
        foreach (JsonNode file in Array("Files"))
            Files.Add(new ConnectFile { Id = (uint)NextId(), List = (string)file["List"], FileName = (string)file["FileName"], FilePath = (string)file["FilePath"], LastModified = File.GetLastWriteTimeUtc(Path.Combine(folder, (string)file["File"])), Content = Read(file) });
        foreach (JsonNode flash in Array("FlashFiles"))
            AddFlashFile((string)flash["Email"], (string)flash["Name"], Read(flash));
    }

    public StoredFile AddFlashFile(string email, string name, byte[] content)
    {
        var file = new StoredFile { Id = NextId(), Owner = email, Kind = "flash", Name = name, Content = content, Hash = Sha256(content) };
        FlashFiles.Add(file);
        return file;
    }

    public static string Sha256(byte[] data) => Convert.ToHexString(SHA256.HashData(data)).ToLowerInvariant();

    public static string HashPassword(string password, string salt) =>
        Convert.ToBase64String(Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password), Convert.FromBase64String(salt), 100000, HashAlgorithmName.SHA256, 32));

    public static string NewSecret(int bytes) => Convert.ToBase64String(RandomNumberGenerator.GetBytes(bytes));

    public Account Create(string fullName, string email, string password)
    {
        var account = new Account { Email = email, FullName = fullName, Salt = NewSecret(16) };
        account.PasswordHash = HashPassword(password, account.Salt);
        Accounts[email] = account;
        return account;
    }

    public bool Verify(Account account, string password) =>
        account != null && password != null && CryptographicOperations.FixedTimeEquals(
            Encoding.ASCII.GetBytes(HashPassword(password, account.Salt)), Encoding.ASCII.GetBytes(account.PasswordHash));

    public void SetPassword(Account account, string password)
    {
        account.Salt = NewSecret(16);
        account.PasswordHash = HashPassword(password, account.Salt);
        account.ResetCode = null;
        account.Tokens.Clear();
    }

    public string IssueToken(Account account)
    {
        string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
        account.Tokens.Add(token);
        return token;
    }

    public Account ByToken(string token) =>
        token == null ? null : Accounts.Values.FirstOrDefault(a => a.Tokens.Contains(token));

    public static string ToJson(object value) => JsonSerializer.Serialize(value);
}
