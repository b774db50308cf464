// FlowApi: the local replacement of the backend that the Flow.Maui app calls. An ASP.NET Core
// minimal API on 127.0.0.1 that serves every endpoint the app uses under api/v2/ (also under api/,
// with or without the trailing slash), the privacy page, the firmware zips and the pages behind
// e-mailed links. It keeps its state in memory and in state.json under its data folder; the content
// it owns (chat-session scripts, courses, videos, firmware list) is content.json beside it. E-mails
// are printed to the console with their links. Licence activation is always refused.
//
//   dotnet run --project stubs/FlowApi -- --port 5080 --data ./data/server   (or --urls http://127.0.0.1:5080)
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Force.Crc32;
using Microsoft.AspNetCore.WebUtilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
string? port = builder.Configuration["port"];
if (port != null || builder.Configuration["urls"] == null)
	builder.WebHost.UseUrls($"http://127.0.0.1:{port ?? "5080"}");

string dataFolder = Path.GetFullPath(builder.Configuration["data"] ?? "data/server");
Directory.CreateDirectory(dataFolder);
var api = new Api(Path.Combine(dataFolder, "state.json"), Files.Load<Content>(Path.Combine(AppContext.BaseDirectory, "content.json")));

var app = builder.Build();
app.Run(async context =>
{
	var request = context.Request;
	string body = await new StreamReader(request.Body).ReadToEndAsync();
	string baseUrl = $"{request.Scheme}://{request.Host}/";
	var input = new JObject();
	foreach (var (key, value) in request.Query) input[key] = value.ToString();
	JToken? json = null;
	if (request.ContentType?.StartsWith("application/x-www-form-urlencoded") == true)
		foreach (var (key, value) in QueryHelpers.ParseQuery(body)) input[key] = value.ToString();
	else if (body.Trim().Length > 0)
		try { json = JsonConvert.DeserializeObject<JToken>(body, Files.Settings); } catch (JsonException) { }
	if (json is JObject fields) input.Merge(fields);

	string[] path = (request.Path.Value ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries);
	string auth = request.Headers.Authorization.ToString();
	Reply reply;
	lock (api)
	{
		try { reply = api.Dispatch(request.Method, path, input, json, auth.StartsWith("Token ") ? auth[6..].Trim() : null, baseUrl); }
		catch (ApiError e) { reply = Reply.Json(new { error_code = e.Code, error_msg = e.Message, meta = e.Meta ?? new { } }, e.Status); }
		api.Save();
	}
	context.Response.StatusCode = reply.Status;
	context.Response.ContentType = reply.ContentType;
	await context.Response.Body.WriteAsync(reply.Body);
});
app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine($"FlowApi listening on {string.Join(", ", app.Urls)}, data in {dataFolder}"));
app.Run();

public record Reply(int Status, string ContentType, byte[] Body)
{
	public static Reply Json(object value, int status = 200) =>
		new(status, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value)));

	public static Reply Html(string title, string body, int status = 200) =>
		new(status, "text/html; charset=utf-8", Encoding.UTF8.GetBytes(
			$"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{WebUtility.HtmlEncode(title)}</title></head>" +
			$"<body><h1>{WebUtility.HtmlEncode(title)}</h1>{body}</body></html>"));
}

public class ApiError(int status, string code, string message, object? meta = null) : Exception(message)
{
	public int Status { get; } = status;
	public string Code { get; } = code;
	public object? Meta { get; } = meta;
}

public partial class Api
{
	// A 1x1 PNG served for every image URL the content names (course cards, icons, thumbnails).
	static readonly byte[] Png = Convert.FromBase64String(
		"iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==");

	readonly string statePath;
	readonly Content content;
	readonly State state;
	readonly Dictionary<string, byte[]> zips = new();
	string savedJson = "";

	public Api(string statePath, Content content)
	{
		this.statePath = statePath;
		this.content = content;
		state = Files.Load<State>(statePath);
		savedJson = JsonConvert.SerializeObject(state, Files.Settings);
	}

	public void Save()
	{
		string json = JsonConvert.SerializeObject(state, Files.Settings);
		if (json == savedJson) return;
		File.WriteAllText(statePath + ".tmp", json);
		File.Move(statePath + ".tmp", statePath, true);
		savedJson = json;
	}

	public Reply Dispatch(string method, string[] path, JObject input, JToken? json, string? token, string baseUrl)
	{
		if (path is ["api", ..])
			return Route(method, path[(path is [_, "v2", ..] ? 2 : 1)..], input, json, token, baseUrl);

		switch (method, path)
		{
			case ("GET", ["app", "sign_up", "privacy", var lang]):
				var page = content.Privacy.GetValueOrDefault(Lang(lang)) ?? content.Privacy["en"];
				return Reply.Html(page.Title, page.Text);
			case ("GET", ["app", "confirm_email", var link]):
				if (!state.Links.TryGetValue(link, out var confirm) || !confirm.StartsWith("confirm:"))
					return Reply.Html("Link not valid", "<p>This link is not valid or was already used.</p>", 404);
				state.Links.Remove(link);
				var confirmed = state.Users.FirstOrDefault(u => u.Id == confirm[8..]);
				if (confirmed == null) return Reply.Html("Link not valid", "<p>This account no longer exists.</p>", 404);
				confirmed.EmailConfirmed = true;
				return Reply.Html("E-mail confirmed", $"<p>{WebUtility.HtmlEncode(confirmed.Email)} is confirmed. You can go back to the app.</p>");
			case (_, ["app", "reset_password", var link]):
				var resetUser = state.Links.TryGetValue(link, out var reset) && reset.StartsWith("reset:")
					? state.Users.FirstOrDefault(u => u.Id == reset[6..]) : null;
				if (resetUser == null) return Reply.Html("Link not valid", "<p>This link is not valid or was already used.</p>", 404);
				const string form = "<form method=\"post\"><input type=\"password\" name=\"password\" minlength=\"8\"> <button>Set password</button></form>";
				if (method == "GET") return Reply.Html("Choose a new password", form);
				string password = (string?)input["password"] ?? "";
				if (password.Length < 8) return Reply.Html("Choose a new password", "<p>The password needs at least 8 characters.</p>" + form, 400);
				resetUser.PasswordHash = Hash(password);
				state.Links.Remove(link);
				return Reply.Html("Password changed", "<p>Your new password is set. You can log in with it in the app.</p>");
			case ("GET", ["firmware", var file]) when file.EndsWith(".zip"):
				if (UserOf(token) == null) throw Unauthorized();
				var firmware = content.Firmware.FirstOrDefault(f => f.Version + ".zip" == file);
				return firmware == null ? throw NotFound() : new Reply(200, "application/zip", Zip(firmware));
			case ("GET", ["static", _]):
				return new Reply(200, "image/png", Png);
		}
		throw NotFound();
	}

	/// <summary>The DFU zip of a firmware release, made once from its version so its CRC32 stays the same.</summary>
	byte[] Zip(Firmware firmware)
	{
		if (zips.TryGetValue(firmware.Version, out var zip)) return zip;
		var stream = new MemoryStream();
		using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
		{
			var stamp = new DateTimeOffset(2020, 1, 1, 0, 0, 0, TimeSpan.Zero);
			var manifest = archive.CreateEntry("manifest.json");
			manifest.LastWriteTime = stamp;
			using (var writer = new StreamWriter(manifest.Open()))
				writer.Write(JsonConvert.SerializeObject(new { firmware.DeviceType, firmware.Version, firmware.VersionName, bin_file = "firmware.bin" }));
			var bin = archive.CreateEntry("firmware.bin");
			bin.LastWriteTime = stamp;
			using var binStream = bin.Open();
			// firmware.bin here is not a headset image, as a real firmware release would hold, but
			// 128 chained SHA-256 digests seeded with the version string (128 × 32 = 4096 bytes),
			// so the same version always gives the same bytes.
			byte[] block = Encoding.UTF8.GetBytes(firmware.Version);
			for (int i = 0; i < 128; i++)
				binStream.Write(block = SHA256.HashData(block));
		}
		return zips[firmware.Version] = stream.ToArray();
	}

	object FirmwareJson(Firmware f, string baseUrl) => new
	{
		required = f.Required,
		version = f.Version,
		version_name = f.VersionName,
		title = f.Title,
		description = f.Description,
		checksum = (long)Crc32Algorithm.Compute(Zip(f)),
		firmware_zip_url = $"{baseUrl}firmware/{f.Version}.zip",
	};

	static string Hash(string password)
	{
		byte[] salt = RandomNumberGenerator.GetBytes(16);
		return Convert.ToHexString(salt) + ":" + Convert.ToHexString(Rfc2898DeriveBytes.Pbkdf2(password, salt, 100_000, HashAlgorithmName.SHA256, 32));
	}

	static bool CheckHash(string password, string hash)
	{
		var parts = hash.Split(':');
		return parts.Length == 2 && CryptographicOperations.FixedTimeEquals(Convert.FromHexString(parts[1]),
			Rfc2898DeriveBytes.Pbkdf2(password, Convert.FromHexString(parts[0]), 100_000, HashAlgorithmName.SHA256, 32));
	}

	/// <summary>"en-US" and "en_US" give "en"; nothing gives "en".</summary>
	static string Lang(string? lang) => string.IsNullOrWhiteSpace(lang) ? "en" : lang.Split('-', '_')[0].ToLowerInvariant();

	User? UserOf(string? token) =>
		token != null && state.Tokens.TryGetValue(token, out var id) ? state.Users.FirstOrDefault(u => u.Id == id) : null;

	static ApiError Unauthorized() => new(401, "not-authenticated", "Missing or invalid token.");
	static ApiError NotFound() => new(404, "not-found", "Not found.");
	static ApiError Invalid(string key, string? code = null) =>
		new(400, "missing-invalid-value", $"Missing or invalid value: {key}.", new { value_key = key, error_code = code });
}
