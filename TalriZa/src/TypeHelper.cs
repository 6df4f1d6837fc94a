using System;

namespace TalriZa
{
    public static class TypeHelper
    {
        /// <summary>
        /// Maps a stored type name to a type in TalriZa.Model. Type.GetType returns null when no
        /// such type is found.
        /// </summary>
        public static Type GetType(string id)
        {
            // The old ProfileBatch name maps to SurfaceProfileBatch, not to a ProfileBatch model
            // type.
            id = id.Replace("TalriZa.Data.BatchData.ProfileBatch", "TalriZa.Model.SurfaceProfileBatch");
            if(!id.StartsWith("TalriZa.Model.", StringComparison.InvariantCulture))
            {
                string[] parts = id.Split('.');
                if (parts.Length > 0)
                {
                    // Only the last name segment is kept. For example, "A.B.Foo" becomes
                    // "TalriZa.Model.Foo".
                    id = "TalriZa.Model." + parts[parts.Length-1];
                }
            }

            return Type.GetType(id);
        }

        /// <summary>
        /// Inverse of GetType: gives the namespaced name written to storage for a model type.
        /// </summary>
        public static string GetFullName(Type type)
        {
            // Specific names come first, because the general "TalriZa.Model." replacement last
            // would otherwise map them to TalriZa.Data.BatchData.
            return type.FullName.Replace("TalriZa.Model.SurfaceProfileBatch", "TalriZa.Data.BatchData.ProfileBatch")
                .Replace("TalriZa.Model.CollectItemReading", "TalriZa.Collecting.Items.CollectItemReading")
                .Replace("TalriZa.Model.VerticalAnchors", "TalriZa.Collecting.Items.VerticalAnchors")
                .Replace("TalriZa.Model.HorizontalAnchors", "TalriZa.Collecting.Items.HorizontalAnchors")
                .Replace("TalriZa.Model.CollectState", "TalriZa.Collecting.CollectState")
                .Replace("TalriZa.Model.TalriZaImage", "TalriZa.Reporting.TalriZaImage")
                .Replace("TalriZa.Model.TalriZaBitmapImage", "TalriZa.Reporting.TalriZaBitmapImage")
                .Replace("TalriZa.Model.TalriZaPDFImage", "TalriZa.Reporting.TalriZaPDFImage")
                .Replace("TalriZa.Model.", "TalriZa.Data.BatchData.");
        }
    }
}
