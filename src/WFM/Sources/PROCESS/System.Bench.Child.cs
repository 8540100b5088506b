/*
 * Runs as a sub-process that reads one BenchRecord by the Id it receives. It writes the record
 * back with Touched raised by one and UpdatedAt set to the current time. The stages go Start,
 * RecordGet, RecordUpdate, Success, and an error in either CRUD stage jumps to Failed. The new
 * count is carried from the read to the update in Context.Touched and is returned as the result's
 * Touched.
 */
using System;
using Newtonsoft.Json.Linq;
using WFM.Common.Definitions.Process;
using WFM.Common.Definitions.Stages.Definitions;

namespace WFM.Sources.PROCESS
{
    /// <summary>
    /// Reads a bench record and counts one more touch on it.
    /// </summary>
    [Process("System.Bench.Child")]
    public class SystemBenchChild : BaseTypedProcess<SystemBenchChildInitObject, SystemBenchChildContext, SystemBenchChildProcessResult>, IProcessScript
    {
        public SystemBenchChild(JToken initObject, JObject session) : base(initObject, session) { }
        public override string Layer => "system";

        public StartDefinition Start()
        {
            StartDefinition stage = new StartDefinition("Start");
            stage.GetNextStage = () => { return RecordGet; };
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
            // The returned Touched is the value that was written, so System.Bench.Flow takes it
            // from here without reading the record again.
            stage.GetData = (n) => SuccessResult(new { Touched = this.Context.Touched });
            return stage;
        }

        public CRUDDefinition RecordGet()
        {
            var stage = new CRUDDefinition("Читаем запись", "BenchRecord", "Get");

            stage.GetData = (n) => new { this.InitObject.Id };
            stage.GetNextStage = () =>
            {
                // The Get answer must carry Model.Touched for this cast. For example, a stored 0
                // becomes 1 here, and 1 is what RecordUpdate sends.
                this.Context.Touched = (int)this.Result["Model"]["Touched"] + 1;
                return RecordUpdate;
            };
            stage.GetNextErrorStage = () => { return Failed; };
            return stage;
        }

        public CRUDDefinition RecordUpdate()
        {
            var stage = new CRUDDefinition("Обновляем запись", "BenchRecord", "Update");

            // Only Id, Touched and a UTC UpdatedAt are sent under Model.
            stage.GetData = (n) => new
            {
                Model = new
                {
                    this.InitObject.Id,
                    this.Context.Touched,
                    UpdatedAt = DateTime.UtcNow
                }
            };
            stage.GetNextStage = () => { return Success; };
            stage.GetNextErrorStage = () => { return Failed; };
            return stage;
        }
    }
}
