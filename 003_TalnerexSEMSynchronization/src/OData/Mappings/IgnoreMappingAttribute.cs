/*
 * Marks a type whose JSON properties MappingContractResolver leaves unmapped.
 */
using System;

namespace Talnerex.SEM.Synchronization.OData.Mappings
{
    public sealed class IgnoreMappingAttribute : Attribute
    {
    }
}
