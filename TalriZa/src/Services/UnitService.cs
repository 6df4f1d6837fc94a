/*
 * Builds a map from each unit type's report id to that type, once at construction, by scanning for
 * types marked with UnitInfoAttribute.
 */
using TalriZa.Helpers;
using TalriZa.Model;
using System;
using System.Collections.Generic;

namespace TalriZa.Services
{
    public class UnitService : IUnitService
    {
        public Dictionary<string, Type> UnitViaReportId { get; } = new Dictionary<string, Type>();

        public UnitService()
        {
            foreach (Type t in AttributeHelper.GetTypesWith<UnitInfoAttribute>(false))
            {
                string reportId = AttributeHelper.GetAttributeValue<UnitInfoAttribute, string>(t, x => x.ReportId);
                // Add throws when two unit types share a report id, so every report id must be
                // unique.
                UnitViaReportId.Add(reportId, t);
            }
        }
    }
}
