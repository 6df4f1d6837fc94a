/*
 * Maps types to names for BinaryFormatter. On write it stamps every type with one fixed assembly
 * identity and a full name from TypeHelper; on read it ignores the assembly name.
 */
#region Using Directives

using System;

using System.Runtime.Serialization;

#endregion



namespace TalriZa.Helpers
{
    public class TalriZaSerializationBinder : SerializationBinder
    {
        #region Methods

        public override void BindToName(Type serializedType, out string assemblyName, out string typeName)
        {
            string assemblyAndVersion = "TalriZaApp, Version=2.0.61.4009, Culture=neutral, PublicKeyToken=null";

            assemblyName = assemblyAndVersion;

            typeName = TypeHelper.GetFullName(serializedType);
        }

        public override Type BindToType(string assemblyName, string typeName)
        {
            // Resolution depends only on the type name.
            Type type = TypeHelper.GetType(typeName);

            return type;
        }

        #endregion
    }
}
