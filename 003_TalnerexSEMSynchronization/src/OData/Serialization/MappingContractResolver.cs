/*
 * Filters and renames the JSON properties of mapped types for Json.NET, using the Mapping that
 * Mapper holds for each type. Types marked with IgnoreMappingAttribute keep the default
 * properties. For any other type, only the members named in its mapping are emitted, under their
 * OData names. Attributes and read-only collections are included in both modes, read-only
 * attributes only when isOperation is false, and writable collections and both association kinds
 * only when it is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Talnerex.SEM.Synchronization.OData.Mappings;
using Talnerex.SEM.Synchronization.Resources;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Talnerex.SEM.Synchronization.OData.Serialization
{
	public sealed class MappingContractResolver : DefaultContractResolver
    {
        /// <summary>
        /// False selects the read-only attribute set, and true selects writable collections,
        /// associations and generic associations.
        /// </summary>
        private readonly bool isOperation;

        public MappingContractResolver(bool isOperation = false)
        {
            this.isOperation = isOperation;
        }
        
		protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
		{
			// Every member the type's serialization mode allows is a candidate; the mapping below
			// keeps only the mapped ones.
			var properties = base.CreateProperties(type, memberSerialization);
            
            // Check if the object should be ignored
            if (type.GetTypeInfo().GetCustomAttribute<IgnoreMappingAttribute>() != null)
            {
                // The return comes before the GetMapping call, so ignored types need no
                // registration and keep Json.NET's default names.
                return properties;
            }
			
            // Throws MappingException for any other type not registered with Mapper, including
            // nested object types Json.NET reaches while serializing.
            var mapping = Mapper.GetMapping(type);

            var mappedProperties = new List<JsonProperty>();
            
            // Attributes
            if (mapping.ReadOnlyAttributes != null && !this.isOperation)
            {
                foreach (var attribute in mapping.ReadOnlyAttributes)
                {
                    // Keys are CLR member names matched against UnderlyingName, and a key with no
                    // matching property is skipped.
                    var property = properties.FirstOrDefault(p => p.UnderlyingName == attribute.Key);
                    if (property != null)
                    {
                        property.PropertyName = attribute.Value;
                        mappedProperties.Add(property);                        
                    }
                }
            }

            if (mapping.Attributes != null)
            {
                foreach (var attribute in mapping.Attributes)
                {
                    var property = properties.FirstOrDefault(p => p.UnderlyingName == attribute.Key);
                    if (property != null)
                    {
                        property.PropertyName = attribute.Value;
                        mappedProperties.Add(property);
                    }
                }
            }
            
            // Collections
            if (mapping.ReadOnlyCollections != null)
            {
                foreach (var collection in mapping.ReadOnlyCollections)
                {
                    var property = properties.FirstOrDefault(p => p.UnderlyingName == collection.Key);
                    if (property != null)
                    {
                        property.PropertyName = collection.Value;

                        // Unlike the attribute loops, collection and association entries first
                        // drop any earlier entry for the same member, so the last matching section
                        // wins. For example, a member listed in both Attributes and
                        // ReadOnlyCollections ends up once, under its collection name.
                        var oldMappedProperty = mappedProperties.FirstOrDefault(p => p.UnderlyingName == collection.Key);
                        if (oldMappedProperty != null)
                        {
                            mappedProperties.Remove(oldMappedProperty);
                        }

                        mappedProperties.Add(property);  
                    }
                }
            }

            // Writable collections are added only in operation mode and after the read-only
            // collections, so they override a read-only name for the same member.
            if (mapping.Collections != null && this.isOperation)
            {
                foreach (var collection in mapping.Collections)
                {
                    var property = properties.FirstOrDefault(p => p.UnderlyingName == collection.Key);
                    if (property != null)
                    {
                        property.PropertyName = collection.Value;

                        var oldMappedProperty = mappedProperties.FirstOrDefault(p => p.UnderlyingName == collection.Key);
                        if (oldMappedProperty != null)
                        {
                            mappedProperties.Remove(oldMappedProperty);
                        }

                        mappedProperties.Add(property);
                    }
                }
            }
            
            // Associations
            if (mapping.Associations != null && this.isOperation)
            {
                foreach (var association in mapping.Associations)
                {
                    var property = properties.FirstOrDefault(p => p.UnderlyingName == association.Item1);
                    if (property != null)
                    {
                        // Item1 is the member name, Item2 the OData navigation name, and Item3 the
                        // related CLR type whose mapped collection forms the binding path.
                        var associationMapping = Mapper.GetMapping(association.Item3);
                        if (associationMapping == null)
                        {
                            throw new MappingException(
                                string.Format(Messages.MappingFailed, association.Item3.FullName));
                        }

                        property.PropertyName =
                            string.Format("{0}@odata.bind", association.Item2);

                        // AssociationConverter.WriteJson casts the value to Guid, so the member
                        // must hold a Guid, and Guid.Empty is written as null.
                        property.Converter = new AssociationConverter(associationMapping.Collection);

                        var oldMappedProperty = mappedProperties.FirstOrDefault(p => p.UnderlyingName == association.Item1);
                        if (oldMappedProperty != null)
                        {
                            mappedProperties.Remove(oldMappedProperty);
                        }

                        mappedProperties.Add(property);
                    } 
                }
            }

            // Generic Associations
            if (mapping.GenericAssociations != null && this.isOperation)
            {
                foreach (var association in mapping.GenericAssociations)
                {
                    // The property is renamed to "<Value>@odata.bind" and given
                    // GenericAssociationConverter, which takes the target collection from the
                    // value's runtime type instead of a fixed one.
                    var property = GetGenericAssociationProperty(properties, association);

                    if (property != null)
                    {
                        var oldMappedProperty = mappedProperties.FirstOrDefault(p => p.UnderlyingName == association.Key);
                        if (oldMappedProperty != null)
                        {
                            mappedProperties.Remove(oldMappedProperty);
                        }

                        mappedProperties.Add(property);
                    }
                }
            }

			// Members absent from every section that applies are dropped, so they are neither
			// written nor populated on read.
			return mappedProperties;
		}

        /// <summary>
        /// Follows the association branch for generic associations: an empty key throws, and a key
        /// with no matching property returns null so the caller skips it.
        /// </summary>
        private static JsonProperty GetGenericAssociationProperty(IList<JsonProperty> properties, KeyValuePair<string, string> association)
        {
            if (properties == null)
            {
                throw new ArgumentNullException("properties");
            }

            if (string.IsNullOrEmpty(association.Key))
            {
                throw new ArgumentNullException("association");
            }

            var property = properties.FirstOrDefault(p => p.UnderlyingName == association.Key);
            if (property == null)
            {
                return null;
            }

            property.PropertyName = string.Format("{0}@odata.bind", association.Value);
            property.Converter = new GenericAssociationConverter();

            return property;
        }
    }
}
