/*
 * Describes how one entity type maps to OData: its collection name, member-to-OData name pairs for
 * writable and read-only attributes and collections, and navigation bindings, which
 * MappingContractResolver reads to filter and rename JSON properties.
 */
using System;
using System.Collections.Generic;

namespace Talnerex.SEM.Synchronization.OData.Mappings
{
	public class Mapping
	{
		#region Properties
		/// <summary>
		/// The name of the collection in OData
		/// </summary>
		public string Collection { get; set; }

		public Dictionary<string, string> Attributes { get; set; }

        public Dictionary<string, string> ReadOnlyAttributes { get; set; }
        
		public bool IgnoreFilterOnAttributes { get; set; }

		public Dictionary<string, string> Collections { get; set; }

		public Dictionary<string, string> ReadOnlyCollections { get; set; }

		public List<Tuple<string, string, Type>> Associations { get; set; }

        public Dictionary<string, string> GenericAssociations { get; set; }
		#endregion
	}
}
