/*
 * Seeds scheduler jobs: PrepareData fills Context.Queue with job definitions, then JobNext takes
 * them one at a time and JobFind looks each up by group and name. A missing job goes to JobCreate.
 * An existing one goes to JobUpdate when InitObject.Overwrite is set, and is otherwise counted as
 * skipped. Every branch returns to JobNext, which ends the run in Success once the queue is empty,
 * reporting the Added, Updated and Skipped counters kept in the context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using WFM.Common;
using WFM.Common.Definitions.Process;
using WFM.Common.Definitions.Stages.Definitions;

namespace WFM.Sources.PROCESS
{
	/// <summary>Сидинг Postgres‑JOB задач в WFM Scheduler</summary>
	[Process("System.Scheduler.Jobs.Seed")]
	public class SystemSchedulerJobsSeed : BaseTypedProcess<SystemSchedulerJobsSeedInitObject, SystemSchedulerJobsSeedContext, SystemSchedulerJobsSeedProcessResult>, IProcessScript
	{
		public SystemSchedulerJobsSeed(JToken initObject, JObject session) : base(initObject, session) { }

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
					// Each entry is a whole job payload that JobCreate sends unchanged. The first
					// entry has no Trigger section and the second has one. JobNext walks every
					// entry in this array, so a new job only needs another object here.
					Context.Queue = JArray.FromObject(new object[]
					{
						new
						{
							Group = "system",
							Name = "Отправка письма",
							Command = new
							{
								Type = "process",
								Name = "System.Mail.Execute",
								Data = new { }
							},
							Source = new
							{
								MaxCount = 5,
								Delay = "00:02:00",
								Repeat = 2
							},
							Type = "fire-once",
							Suspended = true
						},
						new
						{
							Group = "system",
							Name = "Очистка приглашений",
							Command = new
							{
								Type = "process",
								Name = "System.Auth.Invitations.Cleanup",
								Data = new
								{
									OlderThanDays = 30
								}
							},
							Trigger = new
							{
								CronExpression="0 10 3 * * ?",
								TimeZoneId="Europe/Moscow"
							},
							Source = new
							{
								MaxCount = 3,
								Delay = "00:10:00",
								Repeat = 2
							},
							Type = "fire-once",
							Suspended = true
						},
					});
					return JobNext;
				}
			};
		}

		public TransformDefinition JobNext()
		{
			return new TransformDefinition("Следующее задание")
			{
				GetNextStage = () =>
				{
					// On an empty queue First is null, so the cast yields null and the check below
					// ends the run. The element is read before it is removed, so it is not lost.
					Context.Current = (JObject)Context.Queue.First!;

					Context.Queue.First?.Remove();

					if (Context.Current is null) return Success;

					return JobFind;
				}
			};
		}

		public CommandDefinition JobFind()
		{
			return new CommandDefinition("Ищем задание по группе и имени", "Scheduler.Job.Query")
			{
				GetData = stage => new
				{
					Group = (String)Context.Current["Group"]!,
					Name = (String)Context.Current["Name"]!,
					Take = 50
				},
				GetNextStage = () =>
				{
					// The query filters by group and name but can return up to 50 items, so the
					// exact Name match is repeated here. Only the first match is used.
					JToken? found = ((JArray)Result["Items"]!).FirstOrDefault(item => (String)item["Name"]! == (String)Context.Current["Name"]!);
					if (found is null) return JobCreate;
					// With Overwrite false an existing job is left untouched and only the Skipped
					// counter changes.
					if (InitObject.Overwrite is false) { Context.Skipped++; return JobNext; }
					// Kept in the context for JobUpdate, which reads it after this stage returns.
					Context.CurrentId = (Int64)found["JobId"]!;
					return JobUpdate;
				}
			};
		}

		public CommandDefinition JobCreate()
		{
			return new CommandDefinition("Создаём задание", "Scheduler.Job.Create")
			{
				GetData = stage => Context.Current,
				GetNextStage = () =>
				{
					Context.Added++;
					return JobNext;
				}
			};
		}

		public CommandDefinition JobUpdate()
		{
			return new CommandDefinition("Обновляем задание", "Scheduler.Job.Update")
			{
				GetData = stage =>
				{
					// Cloning keeps the JobId field out of Context.Current, so the update payload
					// is the seeded definition plus the id that JobFind found.
					var job = (JObject)Context.Current.DeepClone();
					job["JobId"] = Context.CurrentId;
					return job;
				},
				GetNextStage = () =>
				{
					Context.Updated++;
					return JobNext;
				}
			};
		}
	}

	public class SystemSchedulerJobsSeedInitObject
	{
        /// <summary>Разрешить перезапись существующих заданий</summary>
        public Boolean Overwrite { get; set; }
    }

	public class SystemSchedulerJobsSeedContext
	{
		public JArray Queue { get; set; } = [];

		/// <summary>
		/// Holds the job being processed, or null once JobNext finds the queue empty.
		/// </summary>
		public JObject Current { get; set; } = [];

        public Int64 CurrentId { get; set; }

        public Int64 Added { get; set; }

        public Int64 Updated { get; set; }

        public Int64 Skipped { get; set; }
    }

	public class SystemSchedulerJobsSeedProcessResult
	{

	}
}
