/*
 * Gathers everything linked to one API method named by InitObject.MethodName: its command and
 * result DTOs, the permission-to-role links, the roles themselves and the catalogs that the result
 * DTO refers to. The stages run as a fixed chain, each storing the Items array of its command in
 * the shared context, and Success returns that whole context. The order matters because Roles
 * filters on names taken from PermissionRoles, and Catalogs filters on the Catalog fields of
 * ResultDTO, so each must run after the stage that fills its input.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using WFM.Common;
using WFM.Common.Definitions.Process;
using WFM.Common.Definitions.Stages.Definitions;

namespace WFM.Sources.PROCESS
{
	/// <summary>Поиск данных методу API, прав доступа, ролей, каталогов.</summary>
	[Process("System.WFM.API.GetRelatedData")]
	public class SystemWFMAPIGetRelatedData : BaseTypedProcess<SystemWFMAPIGetRelatedDataInitObject, SystemWFMAPIGetRelatedDataContext, SystemWFMAPIGetRelatedDataProcessResult>, IProcessScript
	{
		public SystemWFMAPIGetRelatedData(JToken initObject, JObject session) : base(initObject, session) { }

		public override String Layer => "system";

		public StartDefinition Start()
		{
			return new StartDefinition("Start")
			{
				GetNextStage = () => CommandDTO
			};
		}

		public EndDefinition Failed()
		{
			return new EndDefinition("Failed")
			{
				GetData = stage => FailedResult(this.Error)
			};
		}

		public EndDefinition Success()
		{
			return new EndDefinition("Success")
			{
				GetData = stage => SuccessResult(Context)
			};
		}

		public CommandDefinition CommandDTO()
		{
			return new CommandDefinition("Получаем DTO для команды", "System.API.Command.DTO.Persisted")
			{
				GetData = stage => new { InitObject.MethodName },
				GetNextStage = () =>
				{
					// PrepareData later embeds this array as the payload data.
					Context.CommandDTO = (JArray)Result["Items"]!;
					return ResultDTO;
				}
			};
		}

		public CommandDefinition ResultDTO()
		{
			// Uses the same command as CommandDTO but queries by Name with a ".result" suffix, so
			// for MethodName "Orders.Get" the name is "Orders.Get.result".
			return new CommandDefinition("Получаем DTO для результата", "System.API.Command.DTO.Persisted")
			{
				GetData = stage => new { Name = $"{InitObject.MethodName}.result" },
				GetNextStage = () =>
				{
					Context.ResultDTO = (JArray)Result["Items"]!;
					return PermissionRoles;
				}
			};
		}

		public CommandDefinition PermissionRoles()
		{
			return new CommandDefinition("Ищем связи прав доступа и ролей", "System.API.Command.Permission.Role.Persisted")
			{
				GetData = stage => new { InitObject.MethodName },
				GetNextStage = () =>
				{
					Context.PermissionRoles = (JArray)Result["Items"]!;
					return Roles;
				}
			};
		}

		public CommandDefinition Roles()
		{
			// Asks for roles whose Role.Name is $in the list of RoleName values collected from
			// PermissionRoles. An empty PermissionRoles gives an empty name list.
			return new CommandDefinition("Ищем роли", "System.Role.Persisted")
			{
				GetData = stage => new 
				{ 
					Filter = new
					{
						Field = "Role.Name",
						Operator = "$in",
						Value = new
						{
							Field = new JArray(Context.PermissionRoles.Select(j => j["RoleName"])),
							Source = "${.$Root.ids}"
						}
					}
				},
				GetNextStage = () =>
				{
					// Kept only for the final result, since no later stage reads it.
					Context.Roles = (JArray)Result["Items"]!;
					return Catalogs;
				}
			};
		}

		public CommandDefinition Catalogs()
		{
			// Uses the same $in filter shape as Roles, here over the Catalog field of each
			// ResultDTO entry.
			return new CommandDefinition("Ищем каталоги", "System.Catalog.Persisted")
			{
				GetData = stage => new
				{
					Filter = new
					{
						Field = "Catalog.Name",
						Operator = "$in",
						Value = new
						{
							Field = new JArray(Context.ResultDTO.Select(j => j["Catalog"])),
							Source = "${.$Root.ids}"
						}
					}
				},
				GetNextStage = () => 
				{
					// This is the last lookup. PrepareData then builds FrontHandler from
					// InitObject and CommandDTO alone.
					Context.Catalogs = (JArray)Result["Items"]!;
					return PrepareData;
				}
			};
		}

		public TransformDefinition PrepareData()
		{
			return new TransformDefinition("Подготовка данных")
			{
				GetNextStage = () =>
				{
					// Built last, after all lookups. For MethodName "A.B" the method becomes "POST
					// /command/A.B", sent through /api/command with waiting false and the command's
					// DTO as its data.
					Context.FrontHandler = JObject.FromObject(new
					{
						Method = $"POST /command/{InitObject.MethodName}",
						Api = "/api/command",
						Description = "-",
						Payload = new
						{
							command = InitObject.MethodName,
							data = Context.CommandDTO,
							waiting = false
						},
						Encryption = new
						{
							response = false
						}
					});
					return Success;
				}
			};
		}
	}

	public class SystemWFMAPIGetRelatedDataInitObject
	{
		public String MethodName { get; set; }
	}

	public class SystemWFMAPIGetRelatedDataContext
	{
		public JArray CommandDTO { get; set; }

		public JArray ResultDTO { get; set; }

		public JArray PermissionRoles { get; set; }

		public JArray Roles { get; set; }

		public JArray Catalogs { get; set; }

		public String Catalog { get; set; }

		public JObject FrontHandler { get; set; }
	}

	public class SystemWFMAPIGetRelatedDataProcessResult
	{

	}
}
