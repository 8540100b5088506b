/*
 * Runs a CRUD paging query for a model named in the input. Control goes Start → Config → QueryPage
 * → Success, and a QueryPage error goes to Failed. Config asks the CRUD layer for the model's
 * configuration and keeps it in Context.Config. QueryPage reads the property list and key name
 * from that configuration to build limit, offset, sort and filter options for a QueryFilter
 * request. Its response is stored in Context.Result and returned by Success. Config must run
 * before QueryPage, because QueryPage reads Context.Config without checking it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SAL.Abstractions;
using SAL.Schema;
using WFM.Common.Definitions.Process;
using WFM.Common.Definitions.Stages.Definitions;
using WFM.Sources;
using WFM.Sources.PROCESS;

namespace WFM.Sources.PROCESS
{
	[Process("System.CRUD.Models.QueryPage")]
	public class SystemCRUDModelsQueryPage : BaseTypedProcess<SystemCRUDModelsQueryPageInitObject, SystemCRUDModelsQueryPageContext, SystemCRUDModelsQueryPageProcessResult>, IProcessScript
	{
		public SystemCRUDModelsQueryPage(JToken initObject, JObject session)
            : base(initObject, session)
		{
		    
		}

		public override string Layer => "system";

		public StartDefinition Start()
		{
            var stage = new StartDefinition( "Start");

		    // Start always goes to Config first, because QueryPage depends on the configuration
		    // that Config stores.
		    stage.GetNextStage = () => Config;
		    
		    return stage;
		}

		public EndDefinition Failed()
		{
            var stage = new EndDefinition( "Failed");

		    // Returns whatever Error holds when the run reaches this end stage.
		    stage.GetData = stage => FailedResult(Error);

		    return stage;
		}

		public EndDefinition Success()
		{
            var stage = new EndDefinition( "Success");

		    stage.GetData = stage => SuccessResult(Context.Result);

		    return stage;
		}


		public CRUDDefinition Config( )
		{
			var stage = new CRUDDefinition( "Config");

			stage.GetData = stage =>
			{
                stage.Model = InitObject.Model;
                stage.Action = "Config";

                // The payload is empty because the model and action travel on the stage itself.
                return new { };
			};

            stage.GetNextStage = () => {

                // Keeps this stage's CRUD response so QueryPage can read its "Properties" and
                // "KeyName" entries.
                Context.Config = Result.ToObject<JObject>();

                return QueryPage;
            };

            return stage;
		}

		public CRUDDefinition QueryPage( )
		{
			var stage = new CRUDDefinition( "QueryPage");

			stage.GetData = stage =>
			{
                stage.Model = InitObject.Model;
                stage.Action = "QueryFilter";

                // When the caller gives no paging, the query returns 25 rows starting at offset 0.
                int    limit   = InitObject.Limit  ?? 25;
                int    offset  = InitObject.Offset ?? 0;
                string search  = InitObject.Search;
                string sortCol = InitObject.SortCol;
                string sortDir = InitObject.SortDir;

                var properties = Context.Config["Properties"].ToObject<PropertyConfig[]>();
                // SortCol is used only when it exactly matches a configured property name, and the
                // match is case-sensitive. Otherwise the sort falls back to the key column, so a
                // SortCol of "name" against a property "Name" sorts by KeyName.
                var sortable   = properties.Any(p => p.Name == sortCol);

                string sortField = sortable ? sortCol : (string)Context.Config[ "KeyName"];
                // Any value other than "desc" in any casing, including null, sorts ascending.
                bool   desc      = string.Equals(sortDir, "desc", StringComparison.OrdinalIgnoreCase);

                var conditions = new List<JObject>();
                if ( InitObject.Filter != null ) {
                    // Enums in the caller's filter are serialized as their names rather than
                    // numbers.
                    conditions.Add(JObject.FromObject(
                        InitObject.Filter,
                        JsonSerializer.Create(new JsonSerializerSettings {
                            Converters = { new Newtonsoft.Json.Converters.StringEnumConverter() }
                        })
                    ));
                }

                // The search text is applied as a Like condition on every property of type
                // "string", and those conditions are OR-combined. If the model has no string
                // properties, the search is silently ignored.
                if (!string.IsNullOrWhiteSpace(search)) {
                    var stringProps = properties.Where(p => p.Type == "string").ToArray();
                    if (stringProps.Length > 0) {
                        var like = stringProps.Select(p => Script.Helpers.QB
                            .Condition(Script.Helpers.PropertyTypes.String, p.Name, CRUD.Core.Implementations.Conditions.CompareOperator.Like, search))
                            .ToArray();
                        conditions.Add(Script.Helpers.QB.Filter(CRUD.Core.Implementations.Conditions.ConditionOperator.Or, like));
                    }
                }

                // With both a Filter and a search, the two conditions are wrapped in an And group.
                // A single condition is used directly, and with none the request gets no Filter
                // key at all.
                JObject filter = conditions.Count switch {
                    0 => null,
                    1 => conditions[0],
                    _ => new JObject { ["Operator"] =  "And", ["Conditions"] = new JArray(conditions) }
                };

                JObject orderBy = Script.Helpers.QB.OrderBy(sortField, desc);

                var options = new JObject {
                    ["Limit"] = limit,
                    ["Offset"] = offset,
                    ["OrderBy"] = orderBy
                };

                if (filter != null)
                {
                    options["Filter"] = filter;
                }

                return options;
			};

            stage.GetNextStage = () => {
                
                // The response must be a JSON object, or this cast throws.
                Context.Result = (JObject)Result;

                return Success;
            };
            
            // Errors from the query request route to Failed.
            stage.GetNextErrorStage = () => Failed;

            return stage;
		}


    }
}
