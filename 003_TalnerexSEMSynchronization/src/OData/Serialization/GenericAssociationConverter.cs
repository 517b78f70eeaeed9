/*
 * Writes any mapped entity as an OData binding path "/<Collection>(<id>)". The collection comes
 * from the value's runtime type and the id from IEntity, and a null value is written as null.
 * Reading always yields null.
 */
using System;
using Newtonsoft.Json;
using Talnerex.SEM.Synchronization.OData.Mappings;

namespace Talnerex.SEM.Synchronization.OData.Serialization
{
	public sealed class GenericAssociationConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return true;
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			return null;
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			// Null check
			if (value == null)
			{
				writer.WriteNull();
				return;
			}

			// Gather mapping
			var mapping = Mapper.GetMapping(value.GetType());
			if (mapping == null)
			{
				throw new MappingException(
					string.Format(Resources.Messages.MappingFailed, value.GetType().FullName));
			}

			// Determine the id
			var entity = value as IEntity;
			// Only values that implement IEntity have an id for the path, so any other value
			// throws InvalidOperationException.
			if (entity == null)
			{
				throw new InvalidOperationException();
			}

			// Create the URI
			var uri = string.Format("/{0}{1}", mapping.Collection, entity.Id.ToString("P"));

			writer.WriteValue(uri);
		}
	}
}
