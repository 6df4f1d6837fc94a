/*
 * Holds the unit group for each kind of measurement the application shows, each created with a
 * metric default display unit. LoadUnitsFromSettings replaces the display unit of every group with
 * the unit type the settings service reports, creating each one with its parameterless
 * constructor. The relative temperature group is not read from settings; it is derived from the
 * temperature group afterwards. For that reason it must run after TemperatureUnits has its display
 * unit.
 */
using TalriZa.Services;
using System;

namespace TalriZa.Model
{
    public class SystemUnits
    {
        public void LoadUnitsFromSettings(ISettingsService settingsService)
        {
            // Each line passes the whole unit group to the settings service and gets back a Type,
            // which Activator instantiates. The "as BaseUnit" cast yields null instead of throwing
            // if the created object is not a BaseUnit.
            RHUnits.DisplayUnit = Activator.CreateInstance(settingsService.GetCurrentUnit(RHUnits)) as BaseUnit;
            ThicknessUnits.DisplayUnit = Activator.CreateInstance(settingsService.GetCurrentUnit(ThicknessUnits)) as BaseUnit;
            TemperatureUnits.DisplayUnit = Activator.CreateInstance(settingsService.GetCurrentUnit(TemperatureUnits)) as BaseUnit;
            SurfaceProfileUnits.DisplayUnit = Activator.CreateInstance(settingsService.GetCurrentUnit(SurfaceProfileUnits)) as BaseUnit;
            GlossUnits.DisplayUnit = Activator.CreateInstance(settingsService.GetCurrentUnit(GlossUnits)) as BaseUnit;
            ReflectanceUnits.DisplayUnit = Activator.CreateInstance(settingsService.GetCurrentUnit(ReflectanceUnits)) as BaseUnit;
            HazeUnits.DisplayUnit = Activator.CreateInstance(settingsService.GetCurrentUnit(HazeUnits)) as BaseUnit;
            DOIUnits.DisplayUnit = Activator.CreateInstance(settingsService.GetCurrentUnit(DOIUnits)) as BaseUnit;
            HazeLogUnits.DisplayUnit = Activator.CreateInstance(settingsService.GetCurrentUnit(HazeLogUnits)) as BaseUnit;
            RSpecUnits.DisplayUnit = Activator.CreateInstance(settingsService.GetCurrentUnit(RSpecUnits)) as BaseUnit;
            RIQUnits.DisplayUnit = Activator.CreateInstance(settingsService.GetCurrentUnit(RIQUnits)) as BaseUnit;
            MaterialThicknessUnits.DisplayUnit = Activator.CreateInstance(settingsService.GetCurrentUnit(MaterialThicknessUnits)) as BaseUnit;
            MaterialVelocityUnits.DisplayUnit = Activator.CreateInstance(settingsService.GetCurrentUnit(MaterialVelocityUnits)) as BaseUnit;
            SurfaceCleanlinessUnits.DisplayUnit = Activator.CreateInstance(settingsService.GetCurrentUnit(SurfaceCleanlinessUnits)) as BaseUnit;
            ConductivityUnits.DisplayUnit = Activator.CreateInstance(settingsService.GetCurrentUnit(ConductivityUnits)) as BaseUnit;
            AdhesionUnits.DisplayUnit = Activator.CreateInstance(settingsService.GetCurrentUnit(AdhesionUnits)) as BaseUnit;
            SHUnits.DisplayUnit = Activator.CreateInstance(settingsService.GetCurrentUnit(SHUnits)) as BaseUnit;
            ConcreteMoistureUnits.DisplayUnit = Activator.CreateInstance(settingsService.GetCurrentUnit(ConcreteMoistureUnits)) as BaseUnit;
            
            // This should be the default unit and related to temperaturre units
            RelativeTemperatureUnits.DisplayUnit = TemperatureUnits.GetRelativeDisplayUnit();
        }

        /// <summary>
        /// The initial defaults are relative Celsius and Celsius, which agree with each other until
        /// LoadUnitsFromSettings runs. If settings choose Fahrenheit, the relative group then
        /// switches to RelativeFahrenheitUnit.
        /// </summary>
        public RelativeTemperatureUnits RelativeTemperatureUnits { get; set; } = new RelativeTemperatureUnits(new RelativeCelsiusUnit());
        public SHUnits SHUnits { get; set; } = new SHUnits(new GrammsPerKilogramUnit());
        public SurfaceProfileUnits SurfaceProfileUnits { get; set; } = new SurfaceProfileUnits(new MicronUnit());
        public TemperatureUnits TemperatureUnits { get; set; } = new TemperatureUnits(new CelsiusUnit());
        public ThicknessUnits ThicknessUnits { get; set; } = new ThicknessUnits(new MicronUnit());
        public RHUnits RHUnits { get; set; } = new RHUnits(new RHUnit());
        public GlossUnits GlossUnits { get; set; } = new GlossUnits(new GlossUnit());
        public ReflectanceUnits ReflectanceUnits { get; set; } = new ReflectanceUnits(new ReflectanceUnit());
        public HazeUnits HazeUnits { get; set; } = new HazeUnits(new HazeUnit());
        public DOIUnits DOIUnits { get; set; } = new DOIUnits(new DOIUnit());
        public HazeLogUnits HazeLogUnits { get; set; } = new HazeLogUnits(new HazeLogUnit());
        public RSpecUnits RSpecUnits { get; set; } = new RSpecUnits(new RSpecUnit());
        public RIQUnits RIQUnits { get; set; } = new RIQUnits(new RIQUnit());
        public MaterialThicknessUnits MaterialThicknessUnits { get; set; } = new MaterialThicknessUnits(new MillimetreUnit());
        public MaterialVelocityUnits MaterialVelocityUnits { get; set; } = new MaterialVelocityUnits(new MetresPerSecondUnit());
        public SurfaceCleanlinessUnits SurfaceCleanlinessUnits { get; set; } = new SurfaceCleanlinessUnits(new MicrogramsPerCentimetreSquared());
        public ConductivityUnits ConductivityUnits { get; set; } = new ConductivityUnits(new MicroSiemensPerCentimetre());
        public AdhesionUnits AdhesionUnits { get; set; } = new AdhesionUnits(new MPAUnit());
        public ConcreteMoistureUnits ConcreteMoistureUnits { get; set; } = new ConcreteMoistureUnits(new ConcreteMoistureUnit());
    }
}
