/*
 * Maps a report id string to the unit type it names.
 */
using System;
using System.Collections.Generic;

namespace TalriZa.Services
{
    public interface IUnitService
    {
        Dictionary<string, Type> UnitViaReportId { get; }
    }
}
