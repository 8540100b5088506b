using System;
using CRUD.Core.Definitions;
using Microsoft.EntityFrameworkCore;
using SAL.Abstractions;

namespace CRUD.Models.ObneniaItem
{
    /// <summary>
    /// Row of the obnenia_items table; the Id is the key used by every Get, Update and Delete
    /// command.
    /// </summary>
    public class ObneniaItemEntity : IEntity<long>
    {
        public long Id { get; set; }
        public string Name { get; set; } = default!;
        public string Comment { get; set; } = default!;
        public int Priority { get; set; } = default!;
        public DateTime? CreatedAt { get; set; } = default!;
    }
}
