/*
 * Defines plain data holders for an API upsert: an init object with a method's name, handler, JSON
 * command and result shapes, save flags, catalog and roles; a context holding JSON catalog and
 * role files plus role arrays; and an empty result type.
 */
using Newtonsoft.Json.Linq;

namespace WFM.Sources.PROCESS
{
   public class SystemWFMAPIUpsertInitObject
    {
         public string MethodName { get; set; }
         public string Description { get; set; }
         public string HandlerType { get; set; }
         /// <summary>
         /// These are untyped JSON arrays, so this class does not check the shape of their
         /// elements.
         /// </summary>
         public JArray CommandDTO { get; set; }
         public JArray ResultDTO { get; set; }
         public bool SaveCompleted { get; set; }
         public bool SaveManual { get; set; }
         public string Catalog { get; set; }
         public string[] Roles { get; set; }
    }

   public class SystemWFMAPIUpsertContext
    {
         public string ProcessLayer { get; set; }
         public JObject FrontHandler  { get; set; }

        // Catalog files
        public JObject CatalogFile { get; set; }


        // Roles
     
        public JArray RoleQueue { get; set; }
        public string CurrentRole { get; set; }
        public JObject RoleFile { get; set; }



        public JArray NewRoles { get; set; }
        public JArray RemoveRoles { get; set; }
        public JArray Drafts  { get; set; }

    }

   public class SystemWFMAPIUpsertProcessResult
    {
       
    }

}
