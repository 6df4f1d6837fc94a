using TalriZa.Extensions;
using System;
using System.Linq;

namespace TalriZa.Model
{
    /// <summary>
    /// Enum of readings/second
    /// </summary>
    public enum AdhesionBatchReadingRate : byte { Off, One, Two, Five, Ten, Twenty }

    /// <summary>
    /// Enum of layer names
    /// </summary>
    public enum AdhesionBatchLayers : byte
	{
        [Description ( "Off" )]
        Off,

		[Description ( "Zero" )]
		Zero,

		[Description ( "One" )]
		One,

		[Description ( "Two" )]
		Two,

		[Description ( "Three" )]
		Three,

		[Description ( "Four" )]
		Four,

		[Description ( "Five" )]
		Five,
	}

    /// <summary>
    /// Enum of pull to types
    /// </summary>
	public enum AdhesionBatchCohesiveLayer : byte { None, A, B, C, D, E, F, Y }

    /// <summary>
    /// Enum of pull to types
    /// </summary>
	public enum AdhesionBatchAdhesiveLayer : byte { None, AB, BC, CD, DE, EF, Y, YZ }

    /// <summary>
    /// Enum of dolly sizes
    /// </summary>
	public enum AdhesionBatchDollySize : byte { [Description ( "DollySize10mm" )]  Size10MM,
                                                [Description ( "DollySize14Point2mm" )] Size14Point2MM,
                                                [Description ( "DollySize20mm" )]  Size20MM,
                                                [Description ( "DollySize50mm" )]  Size50MM }

    /// <summary>
    /// Enum of skirt types
    /// </summary>  
public enum AdhesionBatchSkirtType : byte { [Description ( "SkirtTypeThin14Point2MM" )]  Thin14Point2MM,
                                            [Description ( "SkirtTypeThin20MM" )] Thin20MM,
                                            [Description ( "SkirtTypeStandard20MM" )]  Standard20MM,
                                            [Description ( "SkirtTypeStandard50MM" )]  Standard50MM }

    /// <summary>
    /// Enum for cutter names
    /// </summary>
    public enum AdhesionBatchCutter : byte { [Description("None")] None, [Description ( "Dolly" )] Dolly, [Description("Knife")] Knife }

    /// <summary>
    /// Enum for layer 0 types
    /// </summary>
    public enum AdhesionBatchLayer0 : byte { 
        AdhesiveNone, 
        AdhesiveAB, AdhesiveBC, AdhesiveCD, AdhesiveDE, AdhesiveEF, AdhesiveY, AdhesiveYZ, 
        CohesiveNone, 
        CohesiveA, CohesiveB, CohesiveC, CohesiveD, CohesiveE, CohesiveF, CohesiveY 
    }

    /// <summary>
    /// Enum for layer 1 types
    /// </summary>
    public enum AdhesionBatchLayer1 : byte
    {
        CohesiveNone,
        CohesiveA, CohesiveB, CohesiveC, CohesiveD, CohesiveE, CohesiveF, CohesiveY,
        AdhesiveNone,
        AdhesiveAB, AdhesiveBC, AdhesiveCD, AdhesiveDE, AdhesiveEF, AdhesiveY, AdhesiveYZ
    }


    /// <summary>
    /// Enum for layer interpretations types
    /// </summary>
    public enum AdhesionLayerType : int { None, Adhesive, Cohesive}

    /// <summary>
    /// This struct is used to map data from the gauge data buffer
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
    public struct AdhesionData
    {
        public AdhesionBatchReadingRate ReadingRate;
        public AdhesionBatchLayer0 Layer0;
        public AdhesionBatchLayer1 Layer1;
        /// <summary>
        /// Holds two 4-bit percentages; with 0x52, layer 0 is 0x52 &amp; 0x0F = 2 and layer 1 is
        /// (0x52 &amp; 0xF0) &gt;&gt; 4 = 5.
        /// </summary>
        public byte FailurePercent;

        /// <summary>
        /// Constants take no space in the struct, so they do not change the layout.
        /// </summary>
        public const int Layer0PercentMask = 0x0F;
        public const int Layer1PercentMask = 0xF0;

        public const int Layer0Shift = 0;
        public const int Layer1Shift = 4;

        public ushort ReadingResult;

        public SafeMarshalFloat Pressure;
        public ushort Duration;
        public ushort PlotCount;
        public uint ImageSize;
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
    public struct AdhesionDataWithValues
    {
        public AdhesionData Data;
        public TalriZa.Model.SafeMarshalFloat[] PlotData;
        public byte[] ImageData;
    }
}
