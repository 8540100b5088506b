/*
 * Makes sure the mail templates the code relies on exist in MailTemplate. Missing templates are
 * added, and existing ones are updated only when Overwrite is set. PrepareData fills Context.Queue
 * with the template definitions. TemplateNext then takes them one at a time, passing each through
 * TemplateFind and on to TemplateAdd, TemplateUpdate or a skip, until the queue is empty. Added,
 * Updated and Skipped count the outcomes and form the success data, so with one queued template
 * exactly one of them ends at 1.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using WFM.Common.Definitions.Process;
using WFM.Common.Definitions.Stages.Definitions;
using WFM.Script.Helpers;

namespace WFM.Sources.PROCESS
{
	/// <summary>Сидинг шаблонов писем, которые использует код</summary>
	[Process("System.Mail.Templates.Seed")]
	public class SystemMailTemplatesSeed : BaseTypedProcess<SystemMailTemplatesSeedInitObject, SystemMailTemplatesSeedContext, SystemMailTemplatesSeedProcessResult>, IProcessScript
	{
		public SystemMailTemplatesSeed(JToken initObject, JObject session) : base(initObject, session) { }

		public override String Layer => "system";

		public StartDefinition Start()
		{
			return new StartDefinition("Start")
			{
				GetNextStage = () => PrepareData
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
				GetData = stage => SuccessResult(new { Context.Added, Context.Updated, Context.Skipped })
			};
		}

		public TransformDefinition PrepareData()
		{
			return new TransformDefinition("Подготовка данных")
			{
				GetNextStage = () =>
				{
					// auth.invite is the template System.Auth.Invite sends, with its Greeting, Url
					// and ExpiresAt.
					Context.Queue = JArray.FromObject(new object[]
					{
						new
						{
							// Name is the key TemplateFind looks up; Variables names the
							// placeholders that Html and Text use.
							Name = "auth.invite",
							Description = "Приглашение зарегистрироваться",
							Subject = "Приглашение в систему",
							Html = "<p>{{Greeting}}!</p><p>Вас пригласили в систему. Для регистрации перейдите по ссылке: <a href=\"{{Url}}\">{{Url}}</a></p><p>Ссылка действует до {{ExpiresAt}}.</p>",
							Text = "{{Greeting}}!\n\nВас пригласили в систему. Для регистрации перейдите по ссылке: {{Url}}\n\nСсылка действует до {{ExpiresAt}}.",
							Variables = "Greeting,Url,ExpiresAt"
						}
					});
					return TemplateNext;
				}
			};
		}

		public TransformDefinition TemplateNext()
		{
			return new TransformDefinition("Следующий шаблон")
			{
				GetNextStage = () =>
				{
					// An empty queue ends with Success; the item is read before it is removed.
					Context.Current = (JObject)Context.Queue.First!;

					// Removing the head is what moves the loop forward; without it TemplateNext
					// would take the same template every time.
					Context.Queue.First?.Remove();

					if (Context.Current is null) return Success;

					return TemplateFind;
				}
			};
		}

		public CRUDDefinition TemplateFind()
		{
			return new CRUDDefinition("Ищем шаблон по имени", "MailTemplate", "QueryFilterSingle")
			{
				GetData = stage => new
				{
					Filter = QB.Filter("And", QB.Condition("string", "Name", "Equal", (String)Context.Current["Name"]!))
				},
				GetNextStage = () =>
				{
					// A JSON null Model means no template has this Name, which leads to Add
					// whatever Overwrite says.
					if (Result["Model"]!.Type == JTokenType.Null) return TemplateAdd;
					// Without Overwrite an existing template is left as is and counted as skipped.
					if (InitObject.Overwrite is false) { Context.Skipped++; return TemplateNext; }
					// The found Id is kept so that TemplateUpdate targets the existing row.
					Context.CurrentId = (Int64)Result["Model"]!["Id"]!;
					return TemplateUpdate;
				}
			};
		}

		public CRUDDefinition TemplateAdd()
		{
			return new CRUDDefinition("Добавляем шаблон", "MailTemplate", "Add")
			{
				GetData = stage =>
				{
					// Works on a clone so that the added CreatedAt does not change
					// Context.Current; Add receives the whole object, not one wrapped under Model.
					var template = (JObject)Context.Current.DeepClone();
					template["CreatedAt"] = DateTime.UtcNow;
					return template;
				},
				GetNextStage = () =>
				{
					Context.Added++;
					return TemplateNext;
				}
			};
		}

		public CRUDDefinition TemplateUpdate()
		{
			return new CRUDDefinition("Обновляем шаблон", "MailTemplate", "Update")
			{
				GetData = stage =>
				{
					var template = (JObject)Context.Current.DeepClone();
					// Unlike Add, Update gets the template wrapped under Model, carrying the Id
					// found by TemplateFind and a UTC UpdatedAt.
					template["Id"] = Context.CurrentId;
					template["UpdatedAt"] = DateTime.UtcNow;
					return new { Model = template };
				},
				GetNextStage = () =>
				{
					Context.Updated++;
					return TemplateNext;
				}
			};
		}
	}

	public class SystemMailTemplatesSeedInitObject
	{
		/// <summary>Разрешить перезапись существующих шаблонов</summary>
		public Boolean Overwrite { get; set; }
	}

	public class SystemMailTemplatesSeedContext
	{
		/// <summary>
		/// Starts empty and is replaced by PrepareData.
		/// </summary>
		public JArray Queue { get; set; } = [];

		/// <summary>
		/// Replaced on each pass through TemplateNext, and null once the queue has run out.
		/// </summary>
		public JObject Current { get; set; } = [];

		public Int64 CurrentId { get; set; }

		/// <summary>
		/// The counters start at 0 on each run and only ever increase.
		/// </summary>
		public Int64 Added { get; set; }

		public Int64 Updated { get; set; }

		public Int64 Skipped { get; set; }
	}

	public class SystemMailTemplatesSeedProcessResult
	{

	}
}
