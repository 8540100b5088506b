/*
 * Maps ObneniaItemEntity rows to and from JSON objects through overrides of the base repository.
 * New rows take four fields from the model, updates change only the keys that are present, and
 * output includes only the requested properties.
 */
using System;
using System.Linq;
using CRUD.Core.Implementations;
using CRUD.Core.Implementations.Conditions;
using CRUD.Core.Definitions;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Npgsql;
using SAL.Abstractions;
using System.Linq.Expressions;
using Newtonsoft.Json.Linq;
using CRUD.Models.ObneniaItem;

namespace CRUD.Models.ObneniaItem
{
    public class ObneniaItemRepository : BaseCRUDDapperSimpleRepository<ObneniaItemEntity, long>
    {
        private readonly string _connection;

        /// <summary>
        /// The field rules come from ObneniaItemConfig, the same config the executor validates
        /// against.
        /// </summary>
        public ObneniaItemRepository(string connection) : base(ObneniaItemConfig.Value)
        {
            // The connection string is adjusted once here and then reused by both CreateConnection
            // and CreateContext.
            _connection = ConnectionStrings.WithErrorDetail(connection);
        }

        public override NpgsqlConnection CreateConnection()
        {
            // Returns a new connection on each call.
            return new(_connection);
        }

        public override DbContext CreateContext()
        {
            return new ObneniaItemContext(_connection);
        }

        /// <summary>
        /// Id is not set here; a missing Priority reads as 0, and a missing string or date reads as
        /// null.
        /// </summary>
        protected override ObneniaItemEntity CreateEntity(JObject model) => new ObneniaItemEntity()
        {
            Name = model.Value<string>("Name"),
			
            Comment = model.Value<string>("Comment"),
			
            Priority = model.Value<int>("Priority"),
			
            CreatedAt = model.Value<DateTime?>("CreatedAt")
        };

        protected override ObneniaItemEntity UpdateEntity(JObject model, ObneniaItemEntity entity)
        {
            // ContainsKey tells an absent key, which leaves the field unchanged, apart from a key
            // sent as null, which stores null for Name, Comment or CreatedAt.
            if (model.ContainsKey("Name"))
                entity.Name = model.Value<string>("Name");
            
            if (model.ContainsKey("Comment"))
                entity.Comment = model.Value<string>("Comment");
            
            if (model.ContainsKey("Priority"))
                entity.Priority = model.Value<int>("Priority");
            
            if (model.ContainsKey("CreatedAt"))
                entity.CreatedAt = model.Value<DateTime?>("CreatedAt");
            
            return entity;
        }

        protected override ObneniaItemEntity[] UpdateEntities(JObject[] models, ObneniaItemEntity[] entities)
        {
            foreach (var entity in entities)
            {
                // Each entity takes the first model whose Id equals its own, so later models with
                // the same Id are not applied.
                var model = models.FirstOrDefault(x => x.Value<long>("Id") == entity.Id);

                UpdateEntity(model, entity);
            }
            
            return entities;
        }

        protected override JObject ToModel(ObneniaItemEntity entity, string[] returnProperties)
        {
            var model = new JObject();

            // A null returnProperties includes every field; otherwise names must match exactly, so
            // ["Id","Name"] yields only those two keys.
            if (returnProperties?.Contains(nameof(ObneniaItemEntity.Id)) ?? true)
                model[nameof(ObneniaItemEntity.Id)] = entity.Id;

            if (returnProperties?.Contains(nameof(ObneniaItemEntity.Name)) ?? true)
                model[nameof(ObneniaItemEntity.Name)] = entity.Name;

            if (returnProperties?.Contains(nameof(ObneniaItemEntity.Comment)) ?? true)
                model[nameof(ObneniaItemEntity.Comment)] = entity.Comment;

            if (returnProperties?.Contains(nameof(ObneniaItemEntity.Priority)) ?? true)
                model[nameof(ObneniaItemEntity.Priority)] = entity.Priority;

            if (returnProperties?.Contains(nameof(ObneniaItemEntity.CreatedAt)) ?? true)
                model[nameof(ObneniaItemEntity.CreatedAt)] = entity.CreatedAt;

            return model;
        }
    }
}
