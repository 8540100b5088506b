using Newtonsoft.Json.Linq;

namespace WFM.Sources.PROCESS
{
    public class SystemWFMAPIRemoveInitObject
    {
        public string MethodName { get; set; }
    }

    /// <summary>
    /// The FPH artifact's type name, the handler record, the catalog and role queues worked through
    /// one at a time, and the report lists returned by Success.
    /// </summary>
    public class SystemWFMAPIRemoveContext
    {
        public string TypeName { get; set; }
        public bool FphDraft { get; set; }
        public JObject FrontHandler { get; set; }
        public bool RecordDeleted { get; set; }

        public JArray CatalogQueue { get; set; }
        public string CurrentCatalog { get; set; }
        public JObject CatalogFile { get; set; }
        public string Catalog { get; set; }

        public JArray RoleQueue { get; set; }
        public string CurrentRole { get; set; }
        public JObject RoleFile { get; set; }

        public JArray Roles { get; set; }
        public JArray Drafts { get; set; }
        public JArray DraftsDropped { get; set; }
    }

    public class SystemWFMAPIRemoveProcessResult
    {
    }
}
