/*
 * Holds gauge types in registration order. FindFirstGaugeType returns the earliest registered type
 * whose IsGauge accepts the description and manufacturer id, so order decides when several accept,
 * or null when none does.
 */
using System.Collections.Generic;
using TalriZa.Model;

namespace TalriZa.Services
{
    public class GaugeTypeService : IGaugeTypeService
    {
      private List<IGaugeType> _gaugeTypes = new ();

      public List<IGaugeType> GaugeTypes => _gaugeTypes;

      public void RegisterGaugeType(IGaugeType gaugeType)
      {
        _gaugeTypes.Add(gaugeType);
      }

      public IGaugeType FindFirstGaugeType(string description, uint manufacturerId)
      {
        foreach (var type in GaugeTypes)
        {
          if (type.IsGauge(description, manufacturerId))
            return type;
        }
        return null;
      }
    }
}
