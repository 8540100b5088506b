/*
 * Defines the Obnenia.Items.Add process in the obnenia layer. Start moves straight to ItemAdd,
 * which sends Name, Note (as Comment) and the current UTC time to Add on the ObneniaItem model.
 * ItemAdd then reads the new Id from Result into Context.ItemId and ends in Success. An error
 * stage goes to Failed instead, which returns Error.
 */
using System;
using Newtonsoft.Json.Linq;
using WFM.Common.Definitions.Process;
using WFM.Common.Definitions.Stages;
using WFM.Common.Definitions.Stages.Definitions;

namespace WFM.Sources.PROCESS {
    public class ObneniaItemsAddInitObject {
        public string Name { get; set; }
        public string Note { get; set; }
    }

    public class ObneniaItemsAddContext {
        public long ItemId { get; set; }
    }

    public class ObneniaItemsAddProcessResult {
    }

    [Process("Obnenia.Items.Add")]
    public class ObneniaItemsAdd : BaseTypedProcess<ObneniaItemsAddInitObject, ObneniaItemsAddContext, ObneniaItemsAddProcessResult>, IProcessScript {
        public ObneniaItemsAdd(JToken initObject, JObject session) : base(initObject, session) {}
        public override string Layer => "obnenia";

        public StartDefinition Start() {
            var dfn = new StartDefinition("Start");

            dfn.GetNextStage = () => ItemAdd;

            return dfn;
        }

        public EndDefinition Failed() {
            var dfn = new EndDefinition("Failed");

            dfn.GetData = stage => FailedResult(Error);

            return dfn;
        }

        public EndDefinition Success() {
            var dfn = new EndDefinition("Success");

            // Success reads Context.ItemId, which only ItemAdd's GetNextStage sets. The result is
            // an object with that single ItemId.
            dfn.GetData = stage => SuccessResult(new {
                ItemId = Context.ItemId
            });

            return dfn;
        }

        public CRUDDefinition ItemAdd() {
            var dfn = new CRUDDefinition("Добавляем запись", "ObneniaItem", "Add");

            dfn.GetData = stage =>
            {
                // NullHandling is set on the stage each time the data is built, before the object
                // is returned.
                stage.NullHandling = true;
                return new {
                    Name = InitObject.Name,
                    Comment = InitObject.Note,
                    CreatedAt = DateTime.UtcNow
                };
            };

            dfn.GetNextStage = () =>
            {
                // Result["Model"]["Id"] must be present and convert to long. If Model is absent,
                // indexing the null token throws before Success is chosen.
                Context.ItemId = (long)Result["Model"]["Id"];

                return Success;
            };

            dfn.GetNextErrorStage = () => Failed;

            return dfn;
        }

    }
}
