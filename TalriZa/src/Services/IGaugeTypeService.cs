/*
 * Registers gauge types and finds the first one that matches a device description and manufacturer
 * id.
 */
using System.Collections.Generic;

namespace TalriZa.Services
{
    public interface IGaugeTypeService
    {
        List<IGaugeType> GaugeTypes { get; }

        void RegisterGaugeType(IGaugeType gaugeType);
        IGaugeType FindFirstGaugeType(string description, uint manufacturerId);
    }
}
