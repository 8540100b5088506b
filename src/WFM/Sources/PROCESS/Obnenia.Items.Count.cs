/*
 * Counts the stored ObneniaItem records with one CRUD read. Start hands control to ItemsGet, which
 * calls GetAll with empty data. ItemsGet writes the length of the reply into Context.Count before
 * moving on to Success. Success reads that shared field and reports it as the output.
 */
using Newtonsoft.Json.Linq;
using WFM.Common.Definitions.Process;
using WFM.Common.Definitions.Stages.Definitions;

namespace WFM.Sources.PROCESS
{
    [ProcessAttribute("Obnenia.Items.Count")]

    public class ObneniaItemsCount : BaseTypedProcess<ObneniaItemsCountInitObject, ObneniaItemsCountContext, ObneniaItemsCountProcessResult>, IProcessScript
    {
        public ObneniaItemsCount(JToken initObject, JObject session) : base(initObject, session) { }
        public override string Layer => "obnenia";

        #region Stages

        public StartDefinition Start()
        {
            StartDefinition stage = new StartDefinition("Start");
            // The lambda returns the ItemsGet method itself rather than calling it, so the engine
            // builds the next stage when it needs it.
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
            // The count is reported under the key Items, so a reply holding three models ends as
            // Items = 3.
            stage.GetData = (n) => SuccessResult(new { Items = this.Context.Count });
            return stage;
        }

        #endregion

        #region Crud

        public CRUDDefinition ItemsGet()
        {
            var stage = new CRUDDefinition("Читаем записи", "ObneniaItem", "GetAll");

            // No Limit, so GetAll reads every stored record.
            stage.GetData = (e) => { return new { }; };
            stage.GetNextStage = () =>
            {
                // Count is the length of the returned "Models" array, every stored record; a
                // missing "Models" key throws here.
                Context.Count = ((JArray)this.Result["Models"]).Count;
                return Success;
            };
            return stage;
        }

        #endregion
    }
}
