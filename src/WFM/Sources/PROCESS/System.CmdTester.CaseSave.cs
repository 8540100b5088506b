/*
 * Saves a debug case for a command, keyed by the pair CommandName and Name. Start checks the
 * required inputs, SchemaValidate sends the case to Observer.Adapters.CommandValidate, CaseGet
 * looks for an existing record with that key, and then CaseAdd or CaseUpdate writes it. Success
 * returns CaseId, Created and AdapterType. The stages share state through Context: AdapterType is
 * set after validation, and CaseId is set by CaseGet or CaseAdd. Every rejection or command error
 * ends in Failed, which returns the Error set by the stage that rejected it.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using SAL.Abstractions;
using WFM.Common.Definitions.Process;
using WFM.Common.Definitions.Stages.Definitions;
using WFM.Script.Helpers;

namespace WFM.Sources.PROCESS;

/// <summary>
/// Case is stored as compact JSON text. Front is optional and is written as false when omitted.
/// </summary>
public class SystemCmdTesterCaseSaveInitObject
{
    public string CommandName { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public JObject Case { get; set; }
    public bool? Front { get; set; }
}

/// <summary>
/// Created stays false on the update path, because only CaseAdd sets it.
/// </summary>
public class SystemCmdTesterCaseSaveContext
{
    public long CaseId { get; set; }
    public bool Created { get; set; }
    public string AdapterType { get; set; }
}

public class SystemCmdTesterCaseSaveProcessResult { }

// system.CmdTester.CaseSave: сохраняет кейс отладки команды в БД. Адаптер типизирован по CommandName: схема
// кейса берётся из реестра живых адаптеров (Observer.Adapters.CommandValidate) — неизвестная команда или кейс,
// не прошедший схему, отказывают сохранением.
[Process("System.CmdTester.CaseSave")]
public class SystemCmdTesterCaseSave : BaseTypedProcess<SystemCmdTesterCaseSaveInitObject, SystemCmdTesterCaseSaveContext, SystemCmdTesterCaseSaveProcessResult>, IProcessScript
{
    /// <inheritdoc />
    public SystemCmdTesterCaseSave( JToken initObject, JObject session )
        : base( initObject, session ) { }

    /// <inheritdoc />
    public override string Layer => "system";

    public StartDefinition Start() =>
        new StartDefinition( "Start" )
        {
            GetNextStage = () =>
            {
                // A whitespace-only CommandName or Name counts as missing. Description and Front
                // are not checked.
                if ( string.IsNullOrWhiteSpace( InitObject.CommandName ) || string.IsNullOrWhiteSpace( InitObject.Name ) || InitObject.Case is null )
                {
                    Error = SALError.Create( "CaseInvalid", "System.CmdTester.CaseSave: нужны CommandName, Name и Case" );
                    return Failed;
                }

                return SchemaValidate;
            }
        };

    /// <summary>
    /// End-стадия: возвращает ошибку процесса.
    /// </summary>
    public EndDefinition Failed() =>
        new EndDefinition( "Failed" )
        {
            GetData = stage => FailedResult( Error )
        };

    /// <summary>
    /// End-стадия: возвращает результат успешного сохранения.
    /// </summary>
    public EndDefinition Success() =>
        new EndDefinition( "Success" )
        {
            GetData = stage => SuccessResult( new
            {
                CaseId = Context.CaseId, Created = Context.Created, AdapterType = Context.AdapterType
            } )
        };

    // Схема кейса — из живого настроенного адаптера команды: команда реестра проходит валидацию тем адаптером,
    // который её исполняет. Неизвестная команда — ошибка, и кейс не сохраняется вовсе.
    public CommandDefinition SchemaValidate() =>
        new CommandDefinition( "Проверяем кейс по схеме команды", "Observer.Adapters.CommandValidate" )
        {
            GetData = stage => new
            {
                CommandName = InitObject.CommandName, Case = InitObject.Case, Front = InitObject.Front
            },
            GetNextStage = () =>
            {
                // AdapterType is read before the Valid check, so it is recorded even for a
                // rejected case, although Failed does not return it.
                Context.AdapterType = ( string )Result[ "AdapterType" ];
                if ( !( bool )Result[ "Valid" ] )
                {
                    // The Errors array is joined with "; ", so errors ["a", "b"] become the text
                    // "a; b" after the case name and command.
                    Error = SALError.Create("CaseInvalid",
                        $"Кейс «{InitObject.Name}» не проходит схему команды {InitObject.CommandName}: {string.Join("; ", ((System.Collections.Generic.IEnumerable<JToken>)Result["Errors"]).Select(e => (string)e))}");
                    return Failed;
                }
                return CaseGet;
            },
            GetNextErrorStage = () =>
            {
                // Whatever error the validate command raised is reported as CommandNotFound, with
                // the original error code kept in parentheses.
                Error = SALError.Create( "CommandNotFound", $"Команда {InitObject.CommandName} не найдена в реестре живых адаптеров ({Error.Code})" );
                return Failed;
            }
        };

    public CRUDDefinition CaseGet() =>
        new CRUDDefinition( "Ищем кейс по команде и имени", "CmdTesterCase", "QueryFilterSingle" )
        {
            GetData = stage => new
            {
                OnlyModel = true,
                Filter = QB.Filter( "And",
                    QB.Condition( "string", "CommandName", "Equal", InitObject.CommandName ),
                    QB.Condition( "string", "Name", "Equal", InitObject.Name ) )
            },
            GetNextStage = () =>
            {
                // A null Model means no record has this CommandName and Name. The case is then
                // added; otherwise the found Id is kept for the update.
                var token = Result[ "Model" ];
                if ( token.Type == JTokenType.Null )
                {
                    return CaseAdd;
                }

                Context.CaseId = token.ToObject<CRUD.Models.CmdTesterCase.CmdTesterCaseEntity>().Id;
                return CaseUpdate;
            }
        };

    public CRUDDefinition CaseAdd() =>
        new CRUDDefinition( "Добавляем кейс", "CmdTesterCase", "Add" )
        {
            GetData = stage => new
            {
                CommandName = InitObject.CommandName,
                Name = InitObject.Name,
                Description = InitObject.Description,
                Front = InitObject.Front ?? false,
                Case = InitObject.Case.ToString( Newtonsoft.Json.Formatting.None )
            },
            GetNextStage = () =>
            {
                // The new record's Id comes from the Model returned by Add.
                Context.CaseId = Result[ "Model" ].ToObject<CRUD.Models.CmdTesterCase.CmdTesterCaseEntity>().Id;
                Context.Created = true;
                return Success;
            }
        };

    public CRUDDefinition CaseUpdate() =>
        new CRUDDefinition( "Обновляем кейс", "CmdTesterCase", "Update" )
        {
            GetData = stage =>
            {
                stage.NullHandling = true;
                // The update sends no CommandName or Name, because they are the lookup key and do
                // not change.
                return new
                {
                    Model = new
                    {
                        Id = Context.CaseId,
                        Description = InitObject.Description,
                        Front = InitObject.Front ?? false,
                        Case = InitObject.Case.ToString( Newtonsoft.Json.Formatting.None )
                    }
                };
            },
            GetNextStage = () => Success
        };
}
