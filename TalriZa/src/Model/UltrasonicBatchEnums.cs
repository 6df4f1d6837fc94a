/*
 * Enumerations for ultrasonic batch setup: calibration method, material, and five transducer
 * traits (accessory, damping, element, resolution, temperature). All members take implicit values
 * from 0 upward in declaration order, so inserting or reordering changes the numbers of later
 * members. The calibration and material enums carry a Description attribute on each member, mostly
 * built with nameof so the text follows the identifier on rename; the five transducer enums have
 * none.
 */
using TalriZa.Extensions;

namespace TalriZa.Model
{
    /// <summary>
    /// Ultrasonic Batch Calibration Methods
    /// </summary>
    public enum UltrasonicBatchCalibrationMethods
    {
        /// <summary>
        /// ZeroSet is 0; the eight calibration methods run 0 to 7, ending at Factory.
        /// </summary>
        [Description(nameof(ZeroSet))]
        ZeroSet,
        [Description(nameof(ZeroSetRemote))]
        ZeroSetRemote,
        [Description(nameof(Velocity))]
        Velocity,
        [Description(nameof(Material))]
        Material,
        [Description(nameof(SinglePoint))]
        SinglePoint,
        [Description(nameof(TwoPoint))]
        TwoPoint,
        /// <summary>
        /// Unlike its neighbours, this Description is the literal "Thickness" rather than nameof,
        /// so the text differs from the member name ReferenceThickness and does not change if the
        /// member is renamed.
        /// </summary>
        [Description("Thickness")]
        ReferenceThickness,
        [Description(nameof(Factory))]
        Factory,
    }

    /// <summary>
    /// Ultrasonic Batch Materials
    /// </summary>
    public enum UltrasonicBatchMaterials
    {
        /// <summary>
        /// Materials run from IronSoft at 0 to Water at 38, thirty-nine members in all.
        /// </summary>
        [Description(nameof(IronSoft))]
        IronSoft,
        [Description(nameof(IronCast))]
        IronCast,
        [Description(nameof(Aluminium7075))]
        Aluminium7075,
        [Description(nameof(Titanium))]
        Titanium,
        [Description(nameof(Magnesium))]
        Magnesium,
        [Description(nameof(Nickel))]
        Nickel,
        [Description(nameof(Tungsten))]
        Tungsten,
        [Description(nameof(Copper))]
        Copper,
        [Description(nameof(Zinc))]
        Zinc,
        [Description(nameof(Silver))]
        Silver,
        [Description(nameof(Tin))]
        Tin,
        [Description(nameof(Platinum))]
        Platinum,
        [Description(nameof(Gold))]
        Gold,
        [Description(nameof(Cadmium))]
        Cadmium,
        [Description(nameof(Bismuth))]
        Bismuth,
        [Description(nameof(Lead))]
        Lead,
        [Description(nameof(Stellite))]
        Stellite,
        [Description(nameof(Steel1018))]
        Steel1018,
        [Description(nameof(Steel4340))]
        Steel4340,
        [Description(nameof(Inconel))]
        Inconel,
        [Description(nameof(StainlessSteel))]
        StainlessSteel,
        [Description(nameof(Constantan))]
        Constantan,
        [Description(nameof(GermanSilver))]
        GermanSilver,
        [Description(nameof(BrassNaval))]
        BrassNaval,
        [Description(nameof(GlassQuartz))]
        GlassQuartz,
        [Description(nameof(GlassCrown))]
        GlassCrown,
        [Description(nameof(GlassFlint))]
        GlassFlint,
        [Description(nameof(Porcelain))]
        Porcelain,
        [Description(nameof(Plexiglas))]
        Plexiglas,
        [Description(nameof(GlassFibre))]
        GlassFibre,
        [Description(nameof(Nylon))]
        Nylon,
        [Description(nameof(EpoxyResin))]
        EpoxyResin,
        [Description(nameof(Polystyrene))]
        Polystyrene,
        [Description(nameof(PVC))]
        PVC,
        [Description(nameof(RubberButyl))]
        RubberButyl,
        [Description(nameof(RubberNatural))]
        RubberNatural,
        [Description(nameof(Polyurethane))]
        Polyurethane,
        [Description(nameof(Teflon))]
        Teflon,
        /// <summary>
        /// Water is last, value 38; new materials appended after it keep existing values unchanged.
        /// </summary>
        [Description(nameof(Water))]
        Water,
    }

    /// <summary>
    /// Ultrasonic Batch Transducer Type Accessory
    /// </summary>
    public enum UltrasonicBatchTransducerTypeAccessory
    {
        /// <summary>
        /// Nothing is the zero value and so the default for an unset field of this type.
        /// </summary>
        Nothing,
        Xdcr,
        Adapter,
        Microdot,
    }

    /// <summary>
    /// Ultrasonic Batch Transducer Type Damping
    /// </summary>
    public enum UltrasonicBatchTransducerTypeDamping
    {
        /// <summary>
        /// Standard is 0 here and again in the resolution and temperature enums; these are separate
        /// types, so the equal numbers do not make them interchangeable without a cast.
        /// </summary>
        Standard,
        HighlyDamped,
        CoatingThickness,
    }

    /// <summary>
    /// Ultrasonic Batch Transducer Type Element
    /// </summary>
    public enum UltrasonicBatchTransducerTypeElement
    {
        Single,
        Dual,
    }

    /// <summary>
    /// Ultrasonic Batch Transducer Type Resolution
    /// </summary>
    public enum UltrasonicBatchTransducerTypeResolution
    {
        Standard,
        ExtraResolution,
    }

    /// <summary>
    /// Ultrasonic Batch Transducer Type Temperature
    /// </summary>
    public enum UltrasonicBatchTransducerTypeTemperature
    {
        Standard,
        HighTemperature,
    }
}
