/*
 * Declares the shapes for the process that returns a process type's init-object structure. The
 * input names the process type, the context holds a command array and a structure string, and the
 * result is empty.
 */
using Newtonsoft.Json.Linq;
using WFM.Common.Definitions.Process;
using WFM.Common.Definitions.Stages.Definitions;
using WFM.Script.Helpers;

namespace WFM.Sources.PROCESS;

public class SystemWFMProcessGetInitObjectStructureInitObject
{
    public string ProcessTypeName {get;set;}
}

public class SystemWFMProcessGetInitObjectStructureContext
{
    public JArray CommandDTO { get; set; }
    public string InitObjectStructure { get; set; }
}

public class SystemWFMProcessGetInitObjectStructureProcessResult
{}
