/*
 * Calibration choices for thickness batches: eighteen methods, each tagged with a nameof-based
 * Description, and a two-member calibration type, Electromagnetic (0) and Ultrasonic (1).
 */
using TalriZa.Extensions;

namespace TalriZa.Model
{
    /// <summary>
    /// Thickness Batch Calibration Methods
    /// </summary>
    public enum ThicknessBatchCalibrationMethods
    {
        /// <summary>
        /// Values are implicit, None 0 through Factory 17, so only appending at the end keeps
        /// existing numbers.
        /// </summary>
        [Description(nameof(None))]
        None,
        [Description(nameof(Zero))]
        Zero,
        [Description(nameof(Smooth))]
        Smooth,
        [Description(nameof(TwoPoint))]
        TwoPoint,
        [Description(nameof(SSPC))]
        SSPC,
        [Description(nameof(ASTM))]
        ASTM,
        [Description(nameof(ISO))]
        ISO,
        [Description(nameof(ZeroOffset))]
        ZeroOffset,
        [Description(nameof(Swedish))]
        Swedish,
        [Description(nameof(SmoothAutoCalibration))]
        SmoothAutoCalibration,
        [Description(nameof(TwoPointAutoCalibration))]
        TwoPointAutoCalibration,
        [Description(nameof(Australian))]
        Australian,
        /// <summary>
        /// nameof makes each description equal to the identifier, so renaming a member such as SS
        /// also changes its text.
        /// </summary>
        [Description(nameof(SS))]
        SS,
        [Description(nameof(Rough))]
        Rough,
        [Description(nameof(OnePoint))]
        OnePoint,
        [Description(nameof(CoatingMaterial))]
        CoatingMaterial,
        [Description(nameof(Velocity))]
        Velocity,
        /// <summary>
        /// Factory is last at 17.
        /// </summary>
        [Description(nameof(Factory))]
        Factory,
    }

    /// <summary>
    /// Thickness Batch Calibration Type
    /// </summary>
    public enum ThicknessBatchCalibrationType
    {
        /// <summary>
        /// The electromagnetic
        /// </summary>
        Electromagnetic,
        /// <summary>
        /// The ultrasonic
        /// </summary>
        Ultrasonic,
    }
}
