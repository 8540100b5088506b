using Newtonsoft.Json.Linq;

namespace WFM.Sources.PROCESS
{
    /// <summary>
    /// Input of one generic model action: the model's name, the action and its command data.
    /// </summary>
    public class SystemCRUDModelsActionInitObject
    {
        public string Model { get; set; }
        public string Action { get; set; }
        public JObject Data { get; set; }
    }

    /// <summary>
    /// Config is the model's own configuration, Result the answer of the action.
    /// </summary>
    public class SystemCRUDModelsActionContext
    {
        public JObject Config { get; set; }
        public JObject Result { get; set; }
    }

    public class SystemCRUDModelsActionProcessResult
    {
    }
}
