/*
 * Adds a BenchRecord from Tag, Seq and Payload with Touched at 0. It then runs System.Bench.Child
 * on the new Id and returns that Id together with the child's count. The stages go Start,
 * RecordAdd, Touch, Success, and a failed add or a failed child leads to Failed. Context keeps the
 * Id from the add for the sub-process and the Touched value the child returns, so a successful run
 * reports Touched as 1.
 */
using System;
using Newtonsoft.Json.Linq;
using WFM.Common.Definitions.Process;
using WFM.Common.Definitions.Stages.Definitions;

namespace WFM.Sources.PROCESS
{
    /// <summary>
    /// These fields are copied into the new record as they are.
    /// </summary>
    public class SystemBenchFlowInitObject
    {
        public string Tag { get; set; }
        public long Seq { get; set; }
        public string Payload { get; set; }
    }

    /// <summary>
    /// Filled as the stages run: Id after RecordAdd and Touched after Touch.
    /// </summary>
    public class SystemBenchFlowContext
    {
        public long Id { get; set; }
        public int Touched { get; set; }
    }

    public class SystemBenchFlowProcessResult
    {
    }

    /// <summary>
    /// Stores a bench record, then lets System.Bench.Child touch it once.
    /// </summary>
    [Process("System.Bench.Flow")]
    public class SystemBenchFlow : BaseTypedProcess<SystemBenchFlowInitObject, SystemBenchFlowContext, SystemBenchFlowProcessResult>, IProcessScript
    {
        public SystemBenchFlow(JToken initObject, JObject session) : base(initObject, session) { }
        public override string Layer => "system";

        public StartDefinition Start()
        {
            StartDefinition stage = new StartDefinition("Start");
            stage.GetNextStage = () => { return RecordAdd; };
            return stage;
        }

        public EndDefinition Failed()
        {
            EndDefinition stage = new EndDefinition("Failed");
            stage.GetData = (n) => FailedResult(this.Error);
            return stage;
        }

        public EndDefinition Success()
        {
            EndDefinition stage = new EndDefinition("Success");
            stage.GetData = (n) => SuccessResult(new
            {
                Id = this.Context.Id,
                Touched = this.Context.Touched
            });
            return stage;
        }

        public CRUDDefinition RecordAdd()
        {
            var stage = new CRUDDefinition("Добавляем запись", "BenchRecord", "Add");

            // Touched starts at 0, so the child's single increment leaves 1. CreatedAt is taken in
            // UTC when this stage builds its data.
            stage.GetData = (n) => new
            {
                this.InitObject.Tag,
                this.InitObject.Seq,
                this.InitObject.Payload,
                Touched = 0,
                CreatedAt = DateTime.UtcNow
            };
            stage.GetNextStage = () =>
            {
                // The Add answer carries the stored row under Model, and its generated Id is what
                // the child stage passes on.
                this.Context.Id = (long)this.Result["Model"]["Id"];
                return Touch;
            };
            // A second record with the same Tag and Seq fails on the unique index and ends here.
            stage.GetNextErrorStage = () => { return Failed; };
            return stage;
        }

        public SubDefinition Touch()
        {
            var stage = new SubDefinition("Отмечаем запись", typeof(SystemBenchChild));

            // Sends only the Id, which the child reads as InitObject.Id.
            stage.GetData = (n) => new { this.Context.Id };
            stage.GetNextStage = () =>
            {
                // Here Result is the child's success data, so Touched is read from its top level
                // rather than from under Model.
                this.Context.Touched = (int)this.Result["Touched"];
                return Success;
            };
            stage.GetNextErrorStage = () => { return Failed; };
            return stage;
        }
    }
}
