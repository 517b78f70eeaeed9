// Stands in for Dynamics CRM: the regional discovery services (Instances) and the organization's Web API v8.0,
// a generic OData store over JSON records kept in memory (seeded from seed.json, written by POST/PATCH/DELETE).
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace TradeCensus.Servers;

/// <summary>The organization's data and its discovery and Web API endpoints.</summary>
public sealed partial class Crm
{
	const string ApiRoot = "/api/data/v8.0/";
	readonly JsonObject organization;
	readonly Dictionary<string, List<JsonObject>> sets = new Dictionary<string, List<JsonObject>>();

	public Crm(JsonObject seed)
	{
		this.organization = seed["organization"].AsObject();
		this.ApiHost = new Uri((string)this.organization["ApiUrl"]).Host;
		var now = Now();
		foreach (var set in seed["sets"].AsObject())
		{
			this.sets[set.Key] = set.Value.AsArray().Select(r => r.DeepClone().AsObject()).ToList();
			foreach (var record in this.sets[set.Key])
			{
				record["createdon"] ??= now;
				record["modifiedon"] ??= now;
			}
		}
	}

	public string ApiHost { get; }

	/// <summary>Rows per page when a query sets none (the real service uses 5000).</summary>
	public int PageSize { get; set; } = 5000;

	/// <summary>The records of an entity set (live list).</summary>
	public List<JsonObject> Set(string name) => this.sets.TryGetValue(name, out var records) ? records : throw Error(404, "0x80060888", $"Resource not found for the segment '{name}'.");

	/// <summary>Entity sets are plural logical names: leads/lead, hsem_tradecensusterritories/hsem_tradecensusterritory.</summary>
	static string Logical(string set) => set.EndsWith("ies") ? set[..^3] + "y" : set[..^1];

	static string SetOf(string logical) => logical.EndsWith("y") ? logical[..^1] + "ies" : logical + "s";

	static string Now() => DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);

	/// <summary>The error body CrmExceptionFactory reads.</summary>
	public static HttpError Error(int status, string code, string message) => new HttpError(Response.Json(status, new JsonObject
	{
		["error"] = new JsonObject
		{
			["code"] = code,
			["message"] = message,
			["innererror"] = new JsonObject { ["message"] = message, ["type"] = "Microsoft.Crm.CrmException", ["stacktrace"] = "" }
		}
	}));

	/// <summary>The 401 a request without a token gets; the challenge names the sign-in authority and this resource.</summary>
	public static Response Challenge(Request request)
	{
		var response = Error(401, "0x80072560", "HTTP Error 401 - Unauthorized: Access is denied").Response;
		response.Headers["WWW-Authenticate"] = $"Bearer authorization_uri=\"https://login.microsoftonline.com/common/oauth2/authorize\", resource_id=\"{request.BaseUrl}\"";
		return response;
	}

	/// <summary>The systemuser whose domainname is the bearer token's account, or null.</summary>
	public JsonObject UserOf(string account) =>
		this.Set("systemusers").FirstOrDefault(u => string.Equals((string)u["domainname"], account, StringComparison.OrdinalIgnoreCase));

	/// <summary>GET Instances on disco.crm[N].dynamics.com: the organization when it lives in that region and the caller is one of its users.</summary>
	public Response Discovery(Request request)
	{
		if (request.Bearer == null)
		{
			return Challenge(request);
		}

		if (request.Method != "GET" || !request.Path.TrimEnd('/').Equals("/api/discovery/v8.0/Instances", StringComparison.OrdinalIgnoreCase))
		{
			throw Error(404, "0x80060888", $"Resource not found for the segment '{request.Path}'.");
		}

		var region = request.Host.Split('.')[1];
		var organizations = new JsonArray();
		if (new Uri((string)this.organization["Url"]).Host.Split('.')[1] == region && this.UserOf(request.Bearer) != null)
		{
			organizations.Add(this.organization.DeepClone());
		}

		return Response.Json(200, new JsonObject { ["@odata.context"] = request.BaseUrl + "/api/discovery/v8.0/$metadata#Instances", ["value"] = organizations });
	}

	/// <summary>The organization's Web API: WhoAmI, entity sets with $filter/$select/$top and nextLink, fetchXml, single records with $expand, POST, PATCH, DELETE.</summary>
	public Response WebApi(Request request)
	{
		if (request.Bearer == null)
		{
			return Challenge(request);
		}

		var caller = this.UserOf(request.Bearer) ?? throw Error(403, "0x80072560", "The user is not a member of the organization.");
		if ((caller["systemuserroles_association"] as JsonArray)?.Count is null or 0)
		{
			throw Error(500, "0x80040225", $"SecLib::RetrievePrivilegeForUser failed - no roles are assigned to user. Returned hr = -2147209463, User: {caller["systemuserid"]}");
		}

		var path = request.Path;
		if (!path.StartsWith(ApiRoot, StringComparison.OrdinalIgnoreCase))
		{
			throw Error(404, "0x80060888", $"Resource not found for the segment '{path}'.");
		}

		var segments = path[ApiRoot.Length..].Split('/', StringSplitOptions.RemoveEmptyEntries);
		if (segments.Length == 0)
		{
			return Response.Json(200, new JsonObject { ["value"] = new JsonArray(this.sets.Keys.Select(k => (JsonNode)new JsonObject { ["name"] = k, ["kind"] = "EntitySet", ["url"] = k }).ToArray()) });
		}

		var resource = Regex.Match(segments[0], @"^(\w+)(?:\((.*)\))?$");
		var name = resource.Groups[1].Value;
		if (segments.Length > 1 || !resource.Success)
		{
			throw Error(404, "0x80060888", $"Resource not found for the segment '{segments.Last()}'.");
		}

		if (name == "WhoAmI" && request.Method == "GET")
		{
			return Response.Json(200, new JsonObject
			{
				["@odata.context"] = request.BaseUrl + ApiRoot + "$metadata#Microsoft.Dynamics.CRM.WhoAmIResponse",
				["BusinessUnitId"] = caller["_businessunitid_value"]?.DeepClone(),
				["UserId"] = caller["systemuserid"]?.DeepClone(),
				["OrganizationId"] = this.organization["Id"]?.DeepClone()
			});
		}

		this.Set(name);
		if (!resource.Groups[2].Success)
		{
			return request.Method switch
			{
				"GET" when request.Query.TryGetValue("fetchXml", out var fetchXml) => Response.Json(200, this.Fetch(request, name, fetchXml)),
				"GET" => Response.Json(200, this.Query(request, name)),
				"POST" => this.Created(request, name, this.Create(name, request.Json)),
				_ => throw Error(405, "0x80060888", $"The HTTP method '{request.Method}' is not allowed on '{name}'.")
			};
		}

		var id = Guid.TryParse(resource.Groups[2].Value, out var g) ? g : throw Error(400, "0x80060888", $"Bad key '{resource.Groups[2].Value}'.");
		switch (request.Method)
		{
			case "GET":
				var record = this.Find(name, id) ?? throw NotFound(name, id);
				var result = this.Shape(record, request.Query.GetValueOrDefault("$select"), Logical(name) + "id");
				result["@odata.context"] = request.BaseUrl + ApiRoot + "$metadata#" + name + "/$entity";
				foreach (var expand in request.Query.GetValueOrDefault("$expand", "").Split(',', StringSplitOptions.RemoveEmptyEntries))
				{
					result[expand] = this.Expand(record, expand.Trim());
				}

				return Response.Json(200, result);
			case "PATCH":
				this.Upsert(name, id, request.Json);
				return new Response { Status = 204 };
			case "DELETE":
				var doomed = this.Find(name, id) ?? throw NotFound(name, id);
				this.sets[name].Remove(doomed);
				return new Response { Status = 204 };
			default:
				throw Error(405, "0x80060888", $"The HTTP method '{request.Method}' is not allowed on '{name}({id})'.");
		}
	}

	static HttpError NotFound(string set, Guid id) => Error(404, "0x80040217", $"{Logical(set)} With Id = {id} Does Not Exist");

	JsonObject Find(string set, Guid id) => this.Set(set).FirstOrDefault(r => Compare(r[Logical(set) + "id"], id.ToString()) == 0);

	/// <summary>A record found by id in whichever set holds it (lookups and associations name only the id).</summary>
	JsonObject FindAnywhere(JsonNode id) => this.sets.Keys.Select(s => Guid.TryParse(Text(id), out var g) ? this.Find(s, g) : null).FirstOrDefault(r => r != null);

	/// <summary>A copy for output: navigation collections (arrays of ids) left out, $select applied (the key always stays).</summary>
	JsonObject Shape(JsonObject record, string select, string key = null)
	{
		var names = select?.Split(',').Select(s => s.Trim()).ToHashSet();
		var copy = new JsonObject();
		foreach (var property in record)
		{
			if (property.Value is not JsonArray && (names == null || names.Contains(property.Key) || property.Key == key))
			{
				copy[property.Key] = property.Value?.DeepClone();
			}
		}

		return copy;
	}

	/// <summary>$expand of a lookup (_name_value gives one record) or of an association (an array of ids gives the list).</summary>
	JsonNode Expand(JsonObject record, string navigation)
	{
		if (record[navigation] is JsonArray ids)
		{
			return new JsonArray(ids.Select(this.FindAnywhere).Where(r => r != null).Select(r => (JsonNode)this.Shape(r, null)).ToArray());
		}

		if (record.ContainsKey("_" + navigation + "_value"))
		{
			var target = this.FindAnywhere(record["_" + navigation + "_value"]);
			return target == null ? null : this.Shape(target, null);
		}

		throw Error(400, "0x80060888", $"Could not find a property named '{navigation}'.");
	}

	/// <summary>GET set: $filter, $select, $top; pages of Prefer odata.maxpagesize (or PageSize) rows linked by @odata.nextLink with $skiptoken.</summary>
	JsonObject Query(Request request, string set)
	{
		var query = request.Query;
		var filter = query.TryGetValue("$filter", out var text) ? new Filter(text).Parse() : r => true;
		IEnumerable<JsonObject> rows = this.Set(set).Where(filter);
		if (query.TryGetValue("$top", out var top))
		{
			rows = rows.Take(int.Parse(top));
		}

		var size = Regex.Match(request.Headers.GetValueOrDefault("Prefer", ""), @"odata\.maxpagesize=(\d+)") is { Success: true } m ? int.Parse(m.Groups[1].Value) : this.PageSize;
		var skip = query.TryGetValue("$skiptoken", out var token) ? int.Parse(token) : 0;
		var all = rows.ToList();
		var result = new JsonObject
		{
			["@odata.context"] = request.BaseUrl + ApiRoot + "$metadata#" + set,
			["value"] = new JsonArray(all.Skip(skip).Take(size).Select(r => (JsonNode)this.Shape(r, query.GetValueOrDefault("$select"), Logical(set) + "id")).ToArray())
		};
		if (all.Count > skip + size)
		{
			var rest = string.Join("&", request.Target.Split('?', 2).Skip(1).SelectMany(q => q.Split('&')).Where(p => !p.StartsWith("$skiptoken=")));
			result["@odata.nextLink"] = $"{request.BaseUrl}{request.Target.Split('?')[0]}?{rest}{(rest.Length > 0 ? "&" : "")}$skiptoken={skip + size}";
		}

		return result;
	}

	Response Created(Request request, string set, Guid id)
	{
		var response = new Response { Status = 204 };
		response.Headers["OData-EntityId"] = $"{request.BaseUrl}{ApiRoot}{set}({id})";
		return response;
	}

	/// <summary>POST: a new record with the body's id (or a new one), lookups from @odata.bind, and deep insert of related
	/// records (a relationship named parent_child); 412 when the id exists. All or nothing.</summary>
	public Guid Create(string set, JsonObject body)
	{
		var created = new List<(string, JsonObject)>();
		try
		{
			return this.Create(set, body, null, created);
		}
		catch
		{
			created.ForEach(c => this.sets[c.Item1].Remove(c.Item2));
			throw;
		}
	}

	Guid Create(string set, JsonObject body, (string, string)? parent, List<(string, JsonObject)> created)
	{
		var logical = Logical(set);
		var key = logical + "id";
		var id = body[key] != null ? Guid.Parse(Text(body[key])) : Guid.NewGuid();
		if (this.Find(set, id) != null)
		{
			throw Error(412, "0x80040237", "A record with matching key values already exists.");
		}

		var record = new JsonObject { [key] = id.ToString(), ["statecode"] = 0, ["statuscode"] = 1 };
		var children = this.Apply(record, body);
		if (parent != null)
		{
			record[parent.Value.Item1] = parent.Value.Item2;
		}

		record["createdon"] = Now();
		record["modifiedon"] = Now();
		this.Set(set).Add(record);
		created.Add((set, record));
		foreach (var relationship in children)
		{
			var child = relationship.Key.StartsWith(logical + "_") ? SetOf(relationship.Key[(logical.Length + 1)..]) : null;
			if (child == null || !this.sets.ContainsKey(child))
			{
				throw Error(400, "0x80060888", $"Could not find a property named '{relationship.Key}' on type 'Microsoft.Dynamics.CRM.{logical}'.");
			}

			foreach (var item in relationship.Value)
			{
				this.Create(child, item.AsObject(), ("_" + key + "_value", id.ToString()), created);
			}
		}

		return id;
	}

	/// <summary>PATCH without If-Match: updates the record, or creates it with that id.</summary>
	public void Upsert(string set, Guid id, JsonObject body)
	{
		var record = this.Find(set, id);
		if (record == null)
		{
			body[Logical(set) + "id"] = id.ToString();
			this.Create(set, body);
			return;
		}

		if (this.Apply(record, body).Any())
		{
			throw Error(400, "0x80060888", "Deep insert is not supported in an update.");
		}

		record["modifiedon"] = Now();
	}

	/// <summary>Copies attributes, turns "nav@odata.bind": "/set(id)" into _nav_value (the record must exist), returns collections for deep insert.</summary>
	Dictionary<string, JsonArray> Apply(JsonObject record, JsonObject body)
	{
		var children = new Dictionary<string, JsonArray>();
		foreach (var property in body)
		{
			if (property.Key.EndsWith("@odata.bind"))
			{
				var target = Regex.Match(Text(property.Value) ?? "", @"(\w+)\(\{?([0-9a-fA-F-]{36})\}?\)$");
				if (!target.Success || !this.sets.ContainsKey(target.Groups[1].Value))
				{
					throw Error(400, "0x80060888", $"Bad reference '{property.Value}' for '{property.Key}'.");
				}

				var id = Guid.Parse(target.Groups[2].Value);
				_ = this.Find(target.Groups[1].Value, id) ?? throw NotFound(target.Groups[1].Value, id);
				record["_" + property.Key[..^"@odata.bind".Length] + "_value"] = id.ToString();
			}
			else if (property.Value is JsonArray items)
			{
				children[property.Key] = items;
			}
			else if (!property.Key.Contains('@'))
			{
				record[property.Key] = property.Value?.DeepClone();
			}
		}

		return children;
	}

	/// <summary>A JSON value as the text conditions compare with.</summary>
	static string Text(JsonNode value) => value == null ? null : value.GetValueKind() == JsonValueKind.String ? (string)value : value.ToJsonString();

	/// <summary>Compares a stored value with a literal: as Guids, numbers, booleans or dates when both read so, else as text ignoring case. Null when either is null.</summary>
	static int? Compare(JsonNode value, string literal)
	{
		if (value == null || literal == null)
		{
			return null;
		}

		var kind = value.GetValueKind();
		var text = Text(value);
		if (kind is JsonValueKind.True or JsonValueKind.False)
		{
			return ((bool)value).CompareTo(literal == "1" || literal.Equals("true", StringComparison.OrdinalIgnoreCase));
		}

		if (kind == JsonValueKind.Number && decimal.TryParse(literal, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
		{
			return ((decimal)value).CompareTo(number);
		}

		if (Guid.TryParse(text, out var left) && Guid.TryParse(literal, out var right))
		{
			return left.CompareTo(right);
		}

		if (Regex.IsMatch(text, @"^\d{4}-\d\d-\d\d") && DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var leftDate)
			&& DateTimeOffset.TryParse(literal, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var rightDate))
		{
			return leftDate.CompareTo(rightDate);
		}

		return string.Compare(text, literal, StringComparison.OrdinalIgnoreCase);
	}

	static bool Test(string op, JsonNode value, IList<string> literals) => op switch
	{
		"eq" => Compare(value, literals[0]) == 0,
		"ne" or "neq" => Compare(value, literals[0]) is int c && c != 0,
		"gt" => Compare(value, literals[0]) > 0,
		"ge" => Compare(value, literals[0]) >= 0,
		"lt" => Compare(value, literals[0]) < 0,
		"le" => Compare(value, literals[0]) <= 0,
		"null" => value == null,
		"not-null" => value != null,
		"in" => literals.Any(l => Compare(value, l) == 0),
		"not-in" => value != null && !literals.Any(l => Compare(value, l) == 0),
		_ => throw Error(400, "0x80041103", $"The condition operator '{op}' is not supported.")
	};

	/// <summary>An OData $filter: comparisons (eq ne gt ge lt le) of a property with a literal, and, or, not, parentheses.</summary>
	sealed class Filter
	{
		readonly List<string> tokens;
		int next;

		public Filter(string text) => this.tokens = Regex.Matches(text, @"'(?:[^']|'')*'|[()]|[^\s()]+").Select(m => m.Value).ToList();

		string Peek => this.next < this.tokens.Count ? this.tokens[this.next] : null;

		string Take() => this.next < this.tokens.Count ? this.tokens[this.next++] : throw Error(400, "0x80060888", "Syntax error at the end of $filter.");

		public Func<JsonObject, bool> Parse()
		{
			var expression = this.Or();
			return this.Peek == null ? expression : throw Error(400, "0x80060888", $"Syntax error at '{this.Peek}' in $filter.");
		}

		Func<JsonObject, bool> Or()
		{
			var left = this.And();
			while (this.Peek == "or")
			{
				this.Take();
				var (a, b) = (left, this.And());
				left = r => a(r) || b(r);
			}

			return left;
		}

		Func<JsonObject, bool> And()
		{
			var left = this.Unary();
			while (this.Peek == "and")
			{
				this.Take();
				var (a, b) = (left, this.Unary());
				left = r => a(r) && b(r);
			}

			return left;
		}

		Func<JsonObject, bool> Unary()
		{
			var token = this.Take();
			if (token == "not")
			{
				var operand = this.Unary();
				return r => !operand(r);
			}

			if (token == "(")
			{
				var inner = this.Or();
				return this.Take() == ")" ? inner : throw Error(400, "0x80060888", "')' expected in $filter.");
			}

			var op = this.Take();
			var literal = this.Take();
			literal = literal == "null" ? null : literal.StartsWith('\'') ? literal[1..^1].Replace("''", "'") : literal;
			if (literal == null)
			{
				return op == "eq" ? r => r[token] == null : r => r[token] != null;
			}

			return r => Test(op, r[token], new[] { literal });
		}
	}
}
