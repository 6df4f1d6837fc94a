/*
 * Maps each SubBatchRowTypes value to its display label from AppResources, with None giving an
 * empty string. ReportItemReadings labels each row of a sub-batch block by casting the row index
 * to this enum.
 */
using TalriZa.Portable;
using System;

namespace TalriZa.Model
{
    public static class SubBatchRowTypesEnum
    {
        public static string GetName(SubBatchRowTypes subBatchRowType)
        {
            switch (subBatchRowType)
            {
                case SubBatchRowTypes.None:
                    return "";
                case SubBatchRowTypes.Mean:
                    return AppResources.Mean;
                case SubBatchRowTypes.Minimum:
                    return AppResources.Minimum;
                case SubBatchRowTypes.Maximum:
                    return AppResources.Maximum;
                case SubBatchRowTypes.Name:
                    return AppResources.Name;
                case SubBatchRowTypes.StandardDeviation:
                    return AppResources.StandardDeviation;
            }

            // This is reached only for a value matching none of the listed members, such as an
            // integer cast to the enum.
            throw new Exception("Invalid sub batch row type");
        }
    }
}
