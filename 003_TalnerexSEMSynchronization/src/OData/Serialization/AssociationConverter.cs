/*
 * Converts a Guid reference to and from an OData binding path. Writing produces
 * "/<collection>(<id>)" from the collection given at construction, and Guid.Empty is written as
 * null. Reading takes the first hyphenated GUID from the string value.
 */
using System;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace Talnerex.SEM.Synchronization.OData.Serialization
{
	public sealed class AssociationConverter : JsonConverter
	{
        private readonly string collection;

        public AssociationConverter(string collection)
		{
			this.collection = collection;
		}

		public string Collection
		{
			get
			{
				return this.collection;
			}
		}

		public override bool CanConvert(Type objectType)
		{
			return true;
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			// A null value reads as Guid.Empty, not null.
			if (reader.Value == null)
			{
				return System.Guid.Empty;
			}

			// The pattern matches a GUID anywhere in the string, so "/items(<id>)" reads back as
			// that id. A string with no GUID makes new Guid throw FormatException.
			var idRegex = new Regex("[0-9A-Fa-f]{8}[-]{1}([0-9A-Fa-f]{4}[-]{1}){3}[0-9A-Fa-f]{12}");

			var match = idRegex.Match((string)reader.Value);

			return new System.Guid(match.Value);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			// Null check
			if ((System.Guid)value == System.Guid.Empty)
			{
				writer.WriteNull();

				return;
			}

			var instance = string.Format("/{0}{1}", this.Collection, ((System.Guid)value).ToString("P"));

			writer.WriteValue(instance);
		}
	}
}
