/*
 * Declares empty input and result types and a context that carries Identity and Protection objects
 * plus Env, Artifacts and Projects arrays.
 */
using Newtonsoft.Json.Linq;

namespace WFM.Sources.PROCESS;

public class SystemContourGetInfoInitObject { }

public class SystemContourGetInfoContext
{
    public JObject Identity { get; set; }
    public JObject Protection { get; set; }
    public JArray Env { get; set; }
    public JArray Artifacts { get; set; }
    public JArray Projects { get; set; }
}
public class SystemContourGetInfoProcessResult { }
