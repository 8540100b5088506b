/*
 * A named tree node that holds process views and child catalogs. Both lists start empty and, being
 * get-only, are never reassigned.
 */
using System.Collections.Generic;
using WFM.Common.Models;



namespace WFM.Sources.MODEL
{
    public class Catalog
    {
        public List<ProcessView> Contents { get; } = new List<ProcessView>();

        public List<Catalog> Catalogs { get; } = new List<Catalog>();

        public string Name { get; init; }
    }
}
