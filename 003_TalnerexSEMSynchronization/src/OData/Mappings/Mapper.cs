/*
 * Keeps one process-wide registry that holds a Mapping for each CLR type. Registering a type again
 * replaces its earlier mapping. A lookup for an unregistered type throws MappingException instead
 * of returning null.
 */
using System;
using System.Collections.Generic;
using Talnerex.SEM.Synchronization.Resources;

namespace Talnerex.SEM.Synchronization.OData.Mappings
{
	public static class Mapper
	{
        private static IDictionary<Type, Mapping> mappings = new Dictionary<Type, Mapping>();

        public static void RegisterType<T>(Mapping mapping)
		{
			// Removing first lets Add succeed on re-registration, where Add alone would throw on
			// the duplicate key.
			if (mappings.ContainsKey(typeof(T)))
			{
				mappings.Remove(typeof(T));
			}

			mappings.Add(typeof(T), mapping);
		}

        public static bool HasMapping(Type type)
        {
            return mappings.ContainsKey(type);
        }

        public static bool HasMapping<T>()
        {
            return HasMapping(typeof(T));
        }

        public static Mapping GetMapping(Type type)
		{
			if (!mappings.ContainsKey(type))
			{
				throw new MappingException(string.Format(Messages.MappingFailed, type.FullName));
			}

			return mappings[type];
		}

		public static Mapping GetMapping<T>()
		{
			return GetMapping(typeof(T));
		}
	}
}
