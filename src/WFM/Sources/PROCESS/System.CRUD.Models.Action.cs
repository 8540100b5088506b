/*
 * Runs one CRUD action on a named model as a chain of stages. Start leads to Config, which fetches
 * the model's configuration through a CRUD call with action "Config" and keeps it in
 * Context.Config. Проверкаaction then checks the requested action against the configured Handlers
 * and the model Type, and Валидация checks the request data against the configured Properties and
 * key. CRUD then sends Model, Action and Data to carry out the action. A failed check sets Error
 * and moves to Failed, while a completed CRUD call stores its JObject in Context.Result and ends
 * in Success. Both checking stages read the stored configuration, so Config must run first.
 */
using Autofac;
using SAL.Abstractions;
using SAL.Schema;
using WFM.Script.Helpers;
using Newtonsoft.Json.Linq;
using WFM.Common;
using System;
using WFM.Common.Definitions.Stages.Definitions;
using WFM.Common.Definitions.Process;
using System.Linq;
using System.Net.Mail;

namespace WFM.Sources.PROCESS
{
/// <summary>
/// Each stage's GetNextStage returns a factory for the next stage rather than the stage itself, so
/// the following definition is built only when that factory is called.
/// </summary>
[Process("System.CRUD.Models.Action")]
public class SystemCRUDModelsAction
: BaseTypedProcess<
SystemCRUDModelsActionInitObject
, SystemCRUDModelsActionContext
, SystemCRUDModelsActionProcessResult
>
, IProcessScript
{
public SystemCRUDModelsAction(JToken initObject, JObject session) : base(initObject, session) { }

public override string Layer { get { return "system"; } }
public StartDefinition Start()
{
    return new StartDefinition("Start")
    {
        GetNextStage = () => () => Config()
    };
}

public EndDefinition Failed()
{
    return new EndDefinition("Failed")
    {
        GetData = stage => FailedResult(Error)
    };
}

public EndDefinition Success()
{
    return new EndDefinition("Success")
    {
        GetData = stage => SuccessResult(Context.Result)
    };
}

    public CRUDDefinition Config()
    {
        return new CRUDDefinition("Получаем конфиг CRUD модели")
        {
            GetData = stage =>
            {
                // The configuration request needs only the model name and the fixed action
                // "Config", so the stage sends an empty object as its data.
                stage.Model = InitObject.Model;
                stage.Action = "Config";
                return new {};
            },
            GetNextStage = () =>
            {
                // Result is read here, after the stage has run, and is converted to a JObject.
                // Проверкаaction and Валидация both read fields from it: Name, Type, Handlers,
                // Properties, KeyName, KeyType and Identity.
                Context.Config = Result.ToObject<JObject>();
                return () => Проверкаaction();
            },
            GetNextErrorStage = () => () => Failed()
         };
    }

    public TransformDefinition Проверкаaction ()
    {
        // Actions fall into three groups. Ordinary actions only need to appear in Handlers.
        // History and activity actions also need a Type other than "Simple". "Config" passes
        // straight to validation, and any other action fails as UnknownAction.
        return new TransformDefinition("Проверкаaction")
        {
            GetNextStage = () =>
            {
                string action = InitObject.Action;
                string name = (string)Context.Config["Name"];
                string type = (string)Context.Config["Type"];
                string[] handlers = Context.Config["Handlers"].ToObject<string[]>();
                switch (action)
                {
                    case "Delete":
                    case "GetAll":
                    case "Update":
                    case "Add":
                    case "Get":
                    case "AddList":
                    case "GetList":
                    case "DeleteAll":
                    case "DeleteList":
                    case "UpdateList":
                    case "Query":
                    case "QueryFilter":
                    case "QueryFilterFirst":
                    case "QueryFilterSingle":
                        // The jump to case "Config" is the shared exit to Валидация. The match
                        // against Handlers is an exact, case-sensitive string comparison.
                        if(handlers.Any(x => x == action))
                            goto case "Config";
                        Error = SALError.Create("HandlerNotConfigured", $"For '{name}' handler '{action}' not configured");
                        return () => Failed();
                    case "GetHistory":
                    case "ChangeActivity":
                    case "ChangeActivityList":
                    case "GetHistories":
                        // Type is checked before Handlers. For example, GetHistory on a model of
                        // Type "Simple" fails with HandlerNotSupported even when Handlers lists
                        // GetHistory.
                        if(type == "Simple")
                        {
                            Error = SALError.Create("HandlerNotSupported", $"Type '{type}' don't have '{action}' handler");
                            return () => Failed();
                        }
                        if(handlers.Any(x => x == action))
                            goto case "Config";
                        Error = SALError.Create("HandlerNotConfigured", $"For '{name}' handler '{action}' not configured");                   
                        return () => Failed();
                    case "Config": return () => Валидация();
                    default:
                        Error = SALError.Create("UnknownAction", "Unknown action - '" + action + "'");
                        return () => Failed();
                }
                
            }
        };
    }

    public TransformDefinition Валидация ()
    {
        // Each case adds its checks to one Validator and then jumps to the shared Config label.
        // There, any collected errors become Error through GetDto and lead to Failed; otherwise
        // CRUD runs. Checks within a case accumulate, so several problems can be reported
        // together.
        return new TransformDefinition("Валидация")
        {
            GetNextStage = () =>
            {
                string action = InitObject.Action;
                JObject data = InitObject.Data;
                JObject config = Context.Config;
                PropertyConfig[] props = Context.Config["Properties"].ToObject<PropertyConfig[]>();
                var handlers = Context.Config["Handlers"];
                var idCol = (string)Context.Config["KeyName"];
                var idType = (string)Context.Config["KeyType"];
                var val = new Validator();
                switch (action)
                {
                    case "Add": 
                        ValidateProps(val, data, props);
                        // When Identity is true, Add skips the key column. Otherwise the key
                        // value, converted according to KeyType, is passed to ValidateIsEmpty.
                        if(config.Value<bool>("Identity")) goto case "Config";
                            val.ValidateIsEmpty(idCol, GetValue(idType, data[idCol]));
                        goto case "Config"; 
                    case "AddList":
                    {
                        var ind = 0;
                        val.ValidateIsEmpty("Models", data["Models"]);
                        // If Models failed its check, the case stops here, so the loop below never
                        // runs over a missing Models value.
                        if(val.HasError()) goto case "Config";
                        foreach(var item in data["Models"]) 
                        {
                            // The running index prefixes the error names. For example, if the
                            // second model lacks a required "Title", the error is reported as
                            // "[1].Title".
                            ValidateProps(val, item, props, ind.ToString());
                            if(!config.Value<bool>("Identity"))
                                val.ValidateIsEmpty($"[{ind}].{idCol}", GetValue(idType, item[idCol]));
                            ind++;
                        }
                        goto case "Config";
                    }
                    case "Delete": 
                        val.ValidateIsEmpty(idCol, GetValue(idType, data[idCol]));
                        goto case "Config"; 
                    case "DeleteList": 
                        val.ValidateIsEmpty("Ids", data.Value<object>("Ids"));
                        goto case "Config"; 
                    case "Get": 
                        val.ValidateIsEmpty(idCol, GetValue(idType, data[idCol]));
                        goto case "Config"; 
                    case "GetList": 
                        val.ValidateIsEmpty("Ids", data.Value<object>("Ids"));
                        goto case "Config"; 
                    case "Query": 
                        val.ValidateIsEmpty("Query", data.Value<string>("Query"));
                        goto case "Config"; 
                    case "Update":
                        val.ValidateIsEmpty("Model", data.Value<object>("Model"));
                        // This guard keeps ValidateProps from reading data["Model"] after Model
                        // has already failed its check.
                        if(val.HasError()) goto case "Config";
                        ValidateProps(val, data["Model"], props);
                        val.ValidateIsEmpty(idCol, GetValue(idType, data["Model"].Value<object>(idCol)));
                        goto case "Config"; 
                    case "UpdateList": 
                    {
                        var ind = 0;
                        val.ValidateIsEmpty("Models", data.Value<object>("Models"));
                        if(val.HasError()) goto case "Config";
                        foreach(var item in data["Models"]) 
                        {
                            ValidateProps(val, item, props, ind.ToString());
                            val.ValidateIsEmpty($"[{ind}].{idCol}", GetValue(idType, item.Value<object>(idCol)));
                            ind++;
                        }
                        goto case "Config";
                    }
                    case "ChangeActivity": 
                        val.ValidateIsEmpty(idCol, GetValue(idType, data[idCol]));
                        goto case "Config"; 
                    case "ChangeActivityList": 
                        val.ValidateIsEmpty("Ids", data.Value<object>("Ids"));
                        goto case "Config"; 
                    case "GetHistory": 
                        val.ValidateIsEmpty(idCol, GetValue(idType, data[idCol]));
                        // Date is always converted as DateTime, whatever KeyType is.
                        val.ValidateIsEmpty("Date", GetValue("DateTime", data["Date"]));
                        goto case "Config"; 
                    case "GetHistories":
                        val.ValidateIsEmpty(idCol, GetValue(idType, data[idCol]));
                        goto case "Config"; 
                    // These actions need no checks on the data, so they come straight to the final
                    // error test.
                    case "Config": 
                    case "GetAll": 
                    case "DeleteAll": 
                    case "QueryFilter": 
                    case "QueryFilterFirst": 
                    case "QueryFilterSingle": 
                        if(val.HasError()) {
                            Error = val.GetDto();
                            return () => Failed();
                        }
                        return () => CRUD();
                }
                // This line is reached only by an action that none of the cases above lists.
                return () => Failed();
            }
        };
    }

    public CRUDDefinition CRUD ()
    {
        return new CRUDDefinition("CRUD", "Auth", "ChangeActivity")
        {
            GetData = (CRUDData stage) =>
            {
                stage.Model = InitObject.Model;
                stage.Action = InitObject.Action;
                // The request Data is handed to the CRUD call unchanged, once validation has
                // passed.
                return InitObject.Data;
            },
            GetNextStage = () =>
            {
                // The direct cast requires the CRUD result to be a JObject or null.
                Context.Result = (JObject)Result;
                return () => Success();
            },
            GetNextErrorStage = () => () => Failed(),
        };
    }


#region SYSTEM AREA Алгоритм

/// <summary>
/// Maps a type name from the configuration (KeyType or a property's Type) to a conversion. Plain
/// and nullable names share one target, so both "int" and "int?" convert to int?. A name not listed
/// here throws an Exception with an empty message.
/// </summary>
internal static object GetValue (string type, object value) 
{
    switch (type)
    {
        case "string": return GetValue<string>(value);
        case "int": return GetValue<int?>(value);
        case "int?": return GetValue<int?>(value);
        case "decimal": return GetValue<decimal?>(value);
        case "decimal?": return GetValue<decimal?>(value);
        case "long": return GetValue<long?>(value);
        case "long?": return GetValue<long?>(value);
        case "DateTime": return GetValue<DateTime?>(value);
        case "DateTime?": return GetValue<DateTime?>(value);
        case "bool": return GetValue<bool?>(value);
        case "bool?": return GetValue<bool?>(value);
        case "JObject": return GetValue<JObject>(value);
        case "JArray": return GetValue<JArray>(value);
        default: throw new Exception("");
    }
}

/// <summary>
/// Builds the name under which an error is reported. For example, ind "0" and name "Title" give
/// "[0].Title", and a null ind returns the bare name.
/// </summary>
internal static string Prefix (string ind, string name)
{
    if(ind != null) return "[" + ind + "]." + name;
    return name;
}

/// <summary>
/// A null input returns null without any conversion. Any other value goes through
/// Convert.ChangeType, so a value that cannot be converted throws instead of producing a validation
/// error.
/// </summary>
internal static object GetValue<T> (object value)
{
    if(value != null)
        return (T)Convert.ChangeType(value, typeof(T));

    return null;
}

/// <summary>
/// Only properties marked IsRequired are checked. Each value is looked up by the property's Name
/// and converted with its Type before it is passed to ValidateIsEmpty.
/// </summary>
internal static void ValidateProps (
    Validator val, JToken model, PropertyConfig[] props, string ind = null) {
    foreach(var prop in props) {
        if(prop.IsRequired)
            val.ValidateIsEmpty(Prefix(ind, prop.Name), GetValue(prop.Type, model[prop.Name]));
    }
}
#endregion
}

/// <summary>
/// Input for a paged query: Limit and Offset are nullable, Search, SortCol and SortDir are plain
/// strings, and Filter holds a condition group.
/// </summary>
public class SystemCRUDModelsQueryPageInitObject 
{ 
	public string Model { get; set; }
	public int? Limit { get; set; }
	public int? Offset { get; set; }
	public string Search { get; set; }
	public string SortCol { get; set; }
	public string SortDir { get; set; }
	public CRUD.Core.Implementations.Conditions.ConditionGroup Filter { get; set; }
}

/// <summary>
/// Holds a model configuration and a result as JObjects, in the same shape as the context this
/// process uses.
/// </summary>
public class SystemCRUDModelsQueryPageContext 
{ 
	public JObject Config { get; set; }
	public JObject Result { get; set; }
}

public class SystemCRUDModelsQueryPageProcessResult 
{ 
}
}
