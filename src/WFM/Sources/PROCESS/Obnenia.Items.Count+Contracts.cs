/*
 * Init, context and result types for Obnenia.Items.Count. The init and result types declare no
 * members, and the context holds one int Count.
 */
using Newtonsoft.Json.Linq;
using WFM.Common.Definitions.Process;
using WFM.Common.Definitions.Stages;
using WFM.Common.Definitions.Stages.Definitions;

namespace WFM.Sources.PROCESS {
    public class ObneniaItemsCountInitObject {
    }

    public class ObneniaItemsCountContext {
        public int Count { get; set; }
    }

    public class ObneniaItemsCountProcessResult {
    }

}
