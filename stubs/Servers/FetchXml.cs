// Stands in for the CRM Web API's FetchXML queries (GET set?fetchXml=...): attributes, nested and/or filters,
// conditions, link-entity joins with aliases, order, and pages with a paging cookie and morerecords.
using System.Text.Json.Nodes;
using System.Xml.Linq;

namespace TradeCensus.Servers;

public sealed partial class Crm
{
	JsonObject Fetch(Request request, string set, string fetchXml)
	{
		var fetch = XElement.Parse(fetchXml);
		var entity = fetch.Element("entity");
		var logical = (string)entity.Attribute("name");
		if (logical != Logical(set))
		{
			throw Error(400, "0x80040203", $"The entity name '{logical}' does not match the entity set '{set}'.");
		}

		var rows = new List<(JsonObject Record, JsonObject Row)>();
		foreach (var record in this.Set(set))
		{
			var row = new JsonObject();
			if (this.Matches(record, entity, logical, null, row))
			{
				row[logical + "id"] ??= record[logical + "id"]?.DeepClone();
				rows.Add((record, row));
			}
		}

		IOrderedEnumerable<(JsonObject Record, JsonObject Row)> ordered = null;
		// Only order elements directly under entity are applied; order elements inside a
		// link-entity, which FetchXML allows, are ignored here.
		foreach (var order in entity.Elements("order"))
		{
			var attribute = (string)order.Attribute("attribute");
			Func<(JsonObject Record, JsonObject Row), JsonNode> by = r => Value(r.Record, attribute, logical);
			var descending = (string)order.Attribute("descending") == "true";
			ordered = ordered == null
				? (descending ? rows.OrderByDescending(by, Order) : rows.OrderBy(by, Order))
				: (descending ? ordered.ThenByDescending(by, Order) : ordered.ThenBy(by, Order));
		}

		var all = (ordered ?? (IEnumerable<(JsonObject Record, JsonObject Row)>)rows).ToList();
		// Paging rests only on the count and page attributes; a paging-cookie attribute on the
		// fetch element is never read, while the Web API uses that cookie to find where the next
		// page starts.
		var count = (int?)fetch.Attribute("count") ?? this.PageSize;
		var page = (int?)fetch.Attribute("page") ?? 1;
		var rowsOfPage = all.Skip((page - 1) * count).Take(count).ToList();
		var more = all.Count > page * count;
		var result = new JsonObject
		{
			["@odata.context"] = request.BaseUrl + ApiRoot + "$metadata#" + set,
			["value"] = new JsonArray(rowsOfPage.Select(r => (JsonNode)r.Row).ToArray())
		};

		// The annotations come only when asked for with Prefer: odata.include-annotations, as on the real service.
		var prefer = request.Headers.GetValueOrDefault("Prefer", "");
		if (prefer.Contains("odata.include-annotations") && (prefer.Contains("*") || prefer.Contains("Microsoft.Dynamics.CRM.morerecords")))
		{
			result["@Microsoft.Dynamics.CRM.morerecords"] = more;
		}

		if (more && rowsOfPage.Count > 0 && prefer.Contains("odata.include-annotations") && (prefer.Contains("*") || prefer.Contains("Microsoft.Dynamics.CRM.fetchxmlpagingcookie")))
		{
			var key = logical + "id";
			var inner = $"<cookie page=\"{page}\"><{key} last=\"{{{rowsOfPage.Last().Record[key]}}}\" first=\"{{{rowsOfPage[0].Record[key]}}}\" /></cookie>";
			result["@Microsoft.Dynamics.CRM.fetchxmlpagingcookie"] =
				$"<cookie pagenumber=\"{page + 1}\" pagingcookie=\"{Uri.EscapeDataString(Uri.EscapeDataString(inner))}\" istracking=\"False\" />";
		}

		return result;
	}

	/// <summary>Whether <paramref name="record"/> passes the filters and inner joins of <paramref name="element"/> (entity or
	/// link-entity); fills <paramref name="row"/> with its attributes (named alias.attribute inside a link-entity).</summary>
	bool Matches(JsonObject record, XElement element, string logical, string alias, JsonObject row)
	{
		if (!element.Elements("filter").All(f => this.Passes(record, f, logical)))
		{
			return false;
		}

		foreach (var link in element.Elements("link-entity"))
		{
			var linkLogical = (string)link.Attribute("name");
			var linkAlias = (string)link.Attribute("alias") ?? linkLogical;
			var to = Value(record, (string)link.Attribute("to"), logical);
			var linkRow = new JsonObject();
			// Only the first linked record that matches is joined, so each base record gives at
			// most one row; the Web API returns one row per matching linked record when an inner
			// join follows a one-to-many relationship.
			var linked = to == null ? null : this.Set(SetOf(linkLogical)).FirstOrDefault(candidate =>
				Compare(Value(candidate, (string)link.Attribute("from"), linkLogical), Text(to)) == 0
				&& this.Matches(candidate, link, linkLogical, linkAlias, linkRow = new JsonObject()));
			if (linked == null)
			{
				if ((string)link.Attribute("link-type") != "outer")
				{
					return false;
				}

				continue;
			}

			foreach (var property in linkRow.ToList())
			{
				linkRow.Remove(property.Key);
				row[property.Key] = property.Value;
			}
		}

		foreach (var attribute in element.Elements("attribute").Select(a => (string)a.Attribute("name")))
		{
			var name = PropertyName(record, attribute, logical);
			if (name != null && record[name] != null)
			{
				row[alias == null ? name : alias + "." + attribute] = record[name].DeepClone();
			}
		}

		if (element.Element("all-attributes") != null)
		{
			foreach (var property in record.Where(p => p.Value is not JsonArray))
			{
				row[alias == null ? property.Key : alias + "." + property.Key] = property.Value?.DeepClone();
			}
		}

		return true;
	}

	bool Passes(JsonObject record, XElement filter, string logical)
	{
		var results = filter.Elements().Select(e => e.Name.LocalName == "filter"
			? this.Passes(record, e, logical)
			: Test((string)e.Attribute("operator"), Value(record, (string)e.Attribute("attribute"), logical),
				e.Attribute("value") != null ? new[] { (string)e.Attribute("value") } : e.Elements("value").Select(v => v.Value).ToList()));
		return (string)filter.Attribute("type") == "or" ? results.Any(r => r) : results.All(r => r);
	}

	/// <summary>The Web API property of an attribute: itself, _attribute_value for a lookup, or attribute1 when the attribute
	/// has its entity's name (the Web API adds the 1, e.g. ava_question on ava_question is ava_question1).</summary>
	static string PropertyName(JsonObject record, string attribute, string logical) =>
		record.ContainsKey(attribute) ? attribute
		: record.ContainsKey("_" + attribute + "_value") ? "_" + attribute + "_value"
		: attribute == logical && record.ContainsKey(attribute + "1") ? attribute + "1"
		: null;

	static JsonNode Value(JsonObject record, string attribute, string logical) =>
		PropertyName(record, attribute, logical) is string name ? record[name] : null;

	static readonly Comparer<JsonNode> Order = Comparer<JsonNode>.Create((a, b) => a == null ? (b == null ? 0 : -1) : b == null ? 1 : Compare(a, Text(b)) ?? 0);
}
