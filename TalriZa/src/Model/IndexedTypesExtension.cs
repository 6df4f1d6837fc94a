/*
 * Lets an IndexedType value return the IndexedFileAttribute attached to its enum member, through
 * EnumExtensions.GetAttribute.
 */
using TalriZa.Extensions;
using System.Xml.Serialization;

namespace TalriZa.Model
{
    public static class IndexedTypesExtension
    {
        public static IndexedFileAttribute GetInfo(this IndexedType enumerationValue)
        {
            return EnumExtensions.GetAttribute<IndexedFileAttribute>(enumerationValue);
        }
    }
}
