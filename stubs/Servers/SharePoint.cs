// Stands in for SharePoint Online REST on the sites named in seed.json: Files/add into a document library (the bytes are
// kept in a folder) and the MERGE of the file's list item fields (kept beside the file as JSON).
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace TradeCensus.Servers;

public sealed class SharePoint
{
	/// <summary>Site URL -> titles of its document libraries.</summary>
	readonly Dictionary<string, string[]> sites;
	readonly string folder;

	public SharePoint(JsonObject seed, string folder)
	{
		this.sites = seed.ToDictionary(s => s.Key.TrimEnd('/'), s => s.Value.AsArray().Select(t => (string)t).ToArray(), StringComparer.OrdinalIgnoreCase);
		this.folder = folder;
	}

	public bool Serves(string host) => this.sites.Keys.Any(s => new Uri(s).Host == host);

	/// <summary>Where the file at a server-relative URL of <paramref name="host"/> is kept.</summary>
	public string LocalPath(string host, string serverRelativeUrl) => Path.Combine(this.folder, host, serverRelativeUrl.TrimStart('/'));

	static HttpError Error(int status, string message) => new HttpError(Response.Json(status, new JsonObject
	{
		["error"] = new JsonObject { ["code"] = "-2130575338, Microsoft.SharePoint.SPException", ["message"] = new JsonObject { ["lang"] = "en-US", ["value"] = message } }
	}, "application/json;odata=verbose;charset=utf-8"));

	public Response Handle(Request request)
	{
		// Any non-empty bearer is accepted; the token is not validated as SharePoint Online
		// validates it.
		if (request.Bearer == null)
		{
			var challenge = Error(401, "Access denied.").Response;
			challenge.Headers["WWW-Authenticate"] = $"Bearer realm=\"tradecensus\", client_id=\"00000003-0000-0ff1-ce00-000000000000\", authorization_uri=\"https://login.microsoftonline.com/common/oauth2/authorize\", resource_id=\"{request.BaseUrl}\"";
			return challenge;
		}

		var path = request.Path;
		var api = path.IndexOf("/_api/", StringComparison.OrdinalIgnoreCase);
		var site = api < 0 ? null : request.BaseUrl + path[..api];
		if (site == null || !this.sites.TryGetValue(site, out var libraries))
		{
			throw Error(404, $"The site at '{request.BaseUrl}{path}' does not exist.");
		}

		var call = path[(api + "/_api/".Length)..];
		var add = Regex.Match(call, @"^web/lists/getByTitle\('((?:[^']|'')*)'\)/RootFolder/Files/add\(url='((?:[^']|'')*)',overwrite=(true|false)\)$", RegexOptions.IgnoreCase);
		if (request.Method == "POST" && add.Success)
		{
			var title = add.Groups[1].Value.Replace("''", "'");
			var name = add.Groups[2].Value.Replace("''", "'");
			if (!libraries.Contains(title, StringComparer.OrdinalIgnoreCase))
			{
				throw Error(404, $"List '{title}' does not exist at site with URL '{site}'.");
			}

			var serverRelativeUrl = $"{path[..api]}/{title}/{name}";
			var file = this.LocalPath(request.Host, serverRelativeUrl);
			if (File.Exists(file) && add.Groups[3].Value == "false")
			{
				throw Error(400, $"A file with the name {serverRelativeUrl} already exists.");
			}

			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllBytes(file, request.Body);
			var uri = request.BaseUrl + $"/_api/Web/GetFileByServerRelativePath(decodedurl='{serverRelativeUrl}')";
			return Response.Json(200, new JsonObject
			{
				["d"] = new JsonObject
				{
					["__metadata"] = new JsonObject { ["id"] = uri, ["uri"] = uri, ["type"] = "SP.File" },
					["Exists"] = true,
					["Length"] = request.Body.Length.ToString(),
					["Name"] = name,
					["ServerRelativeUrl"] = serverRelativeUrl,
					["TimeLastModified"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ")
				}
			}, "application/json;odata=verbose;charset=utf-8");
		}

		var item = Regex.Match(call, @"^web/GetFileByServerRelativePath\(DecodedUrl='((?:[^']|'')*)'\)/ListItemAllFields$", RegexOptions.IgnoreCase);
		if (request.Method == "POST" && item.Success && request.Headers.GetValueOrDefault("X-HTTP-Method") == "MERGE")
		{
			var file = this.LocalPath(request.Host, item.Groups[1].Value.Replace("''", "'"));
			if (!File.Exists(file))
			{
				throw Error(404, "File Not Found.");
			}

			// The body is JSON, its strings single-quoted as the verbose format allows; one that does not parse is refused.
			var fields = File.Exists(file + ".metadata.json") ? JsonNode.Parse(File.ReadAllText(file + ".metadata.json")).AsObject() : new JsonObject();
			JObject body;
			try
			{
				body = JObject.Parse(Encoding.UTF8.GetString(request.Body));
			}
			catch (JsonReaderException e)
			{
				throw Error(400, e.Message);
			}

			foreach (var field in body.Properties().Where(p => p.Name != "__metadata"))
			{
				// Every field value is stored as a string, so numbers and booleans sent in the
				// MERGE come back as text, unlike SharePoint's typed list fields.
				fields[field.Name] = (string)field.Value;
			}

			File.WriteAllText(file + ".metadata.json", fields.ToJsonString());
			return new Response { Status = 204 };
		}

		// Only Files/add and the MERGE of ListItemAllFields are served; every other SharePoint
		// REST call, including reading a file back, answers 400.
		throw Error(400, $"The request '{request.Method} {call}' is not supported.");
	}
}
