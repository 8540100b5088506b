/*
 * Declares the type arguments for a typed process: an init object with no properties, a context of
 * JSON arrays, process views, catalogs and two string maps, and an empty result type.
 */
using System.Collections.Generic;
using WFM.Common.Definitions.Stages;
using WFM.Common.Definitions.Stages.Definitions;
using WFM.Common.Definitions.Process;
using SAL.Flow;
using SAL.Flow.Implementations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WFM.Common.Models;
using WFM.Sources.MODEL;

namespace WFM.Sources.PROCESS
{
    public class SystemWFMProcessGetTreeInitObject
    {
        public SystemWFMProcessGetTreeInitObject()
        {
        }
    }

    public class SystemWFMProcessGetTreeContext
    {
        /// <summary>
        /// These three lists are kept as raw JArray values, so the shape of their items is not
        /// checked here.
        /// </summary>
        public JArray FPHList { get; set; }
        public JArray BPHList { get; set; }
        public JArray PermissionList { get; set; }
        public ProcessView[] ProcessModels { get; set; }
        public Catalog[] Catalogs { get; set; }
        /// <summary>
        /// No instance is created for either map, so both stay null until something assigns them.
        /// </summary>
        public Dictionary<string, string> ActionColors { get; set; }
        public Dictionary<string, string> LayersByType { get; set; }
    }

    public class SystemWFMProcessGetTreeProcessResult
    {
    }
}
