using Newtonsoft.Json.Linq;
using WFM.Common.Definitions.Process;
using WFM.Common.Definitions.Stages.Definitions;

namespace WFM.Sources.PROCESS
{
    /// <summary>
    /// The registered process name; callers start the process by this string, so renaming it breaks
    /// them.
    /// </summary>
    [ProcessAttribute("Obnenia.Items.Count")]

    public class ObneniaItemsCount : BaseTypedProcess<ObneniaItemsCountInitObject, ObneniaItemsCountContext, ObneniaItemsCountProcessResult>, IProcessScript
    {
        public ObneniaItemsCount(JToken initObject, JObject session) : base(initObject, session) { }
        public override string Layer => "obnenia";

        #region Stages

        /// <summary>
        /// Entry stage; goes straight to the read, with no input validation.
        /// </summary>
        public StartDefinition Start()
        {
            StartDefinition stage = new StartDefinition("Start");
            stage.GetNextStage = () => { return ItemsGet; };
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
            stage.GetData = (n) => SuccessResult(new { Items = this.Context.Count });
            return stage;
        }

        #endregion

        #region Crud

        public CRUDDefinition ItemsGet()
        {
            var stage = new CRUDDefinition("Читаем записи", "ObneniaItem", "GetAll");

            // Caps the GetAll read at 20 records; raising this also raises the largest count this
            // process can report.
            stage.GetData = (e) => { return new { Limit = 20 }; };
            stage.GetNextStage = () =>
            {
                // Count only reflects the records in the returned "Models" array, so with Limit 20
                // it is at most 20, not the total stored; a missing "Models" key throws here.
                Context.Count = ((JArray)this.Result["Models"]).Count;
                return Success;
            };
            return stage;
        }

        #endregion
    }
}
