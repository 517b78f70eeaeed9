// Stands in for the external survey API (api/TradeCensus): RetrieveConfigSets (the organizations open to external
// enumerators) and RetrieveToken (a CRM token for the organization's service account plus the external user's record).
using System.Text.Json.Nodes;

namespace TradeCensus.Servers;

public sealed class SurveyApi
{
	readonly JsonObject seed;
	readonly Crm crm;

	public SurveyApi(JsonObject seed, Crm crm)
	{
		this.seed = seed;
		this.crm = crm;
	}

	/// <summary>Errors come as a flat object with a Message, which ExternalUserService reads.</summary>
	static HttpError Error(int status, string message) => new HttpError(Response.Json(status, new JsonObject { ["Message"] = message }, "application/json; charset=utf-8"));

	public Response Handle(Request request)
	{
		if (request.Bearer == null)
		{
			throw Error(401, "Authorization has been denied for this request.");
		}

		var external = this.crm.Set("hsem_externalusers").FirstOrDefault(u => string.Equals((string)u["hsem_enumeratorid"], request.Bearer, StringComparison.OrdinalIgnoreCase))
			?? throw Error(403, $"'{request.Bearer}' is not registered as an external enumerator.");
		var configSets = this.seed["configSets"].AsArray();
		switch (request.Method + " " + request.Path.TrimEnd('/'))
		{
			case "GET /api/TradeCensus/RetrieveConfigSets":
				return Response.Json(200, configSets.DeepClone(), "application/json; charset=utf-8");
			case "GET /api/TradeCensus/RetrieveToken":
				var query = request.Query;
				var businessUnit = query.GetValueOrDefault("businessUnitId");
				if (string.IsNullOrEmpty(query.GetValueOrDefault("organizationUrl")) || !configSets.Any(c => string.Equals((string)c["CRMBusinessUnitId"], businessUnit, StringComparison.OrdinalIgnoreCase)))
				{
					throw Error(400, $"No configuration set for business unit '{businessUnit}'.");
				}

				var id = (string)external["hsem_externaluserid"];
				var accomplishment = this.crm.Set("ava_accomplishments").FirstOrDefault(a => (string)a["_ava_externaluser_value"] == id);
				return Response.Json(200, new JsonObject
				{
					["Token"] = (string)this.seed["serviceAccount"],
					["ExternalUser"] = new JsonObject
					{
						["Id"] = id,
						["CreatedOn"] = external["createdon"]?.DeepClone(),
						["ModifiedOn"] = external["modifiedon"]?.DeepClone(),
						["EnumeratorId"] = external["hsem_enumeratorid"]?.DeepClone(),
						["FirstName"] = external["hsem_firstname"]?.DeepClone(),
						["LastName"] = external["hsem_lastname"]?.DeepClone(),
						["ManagerId"] = external["_hsem_managerid_value"]?.DeepClone(),
						["TradeCensusTerritoryId"] = external["_hsem_tradecensusterritoryid_value"]?.DeepClone(),
						["AccomplishmentId"] = accomplishment?["ava_accomplishmentid"]?.DeepClone(),
						["TradeCensusRole"] = external["hsem_tradecensusrole"]?.DeepClone()
					}
				}, "application/json; charset=utf-8");
			default:
				throw Error(404, $"No HTTP resource was found that matches the request URI '{request.BaseUrl}{request.Path}'.");
		}
	}
}
