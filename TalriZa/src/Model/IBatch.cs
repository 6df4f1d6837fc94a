using System;

namespace TalriZa.Model
{
    /// <summary>
    /// Single item of the details section of the user interface
    /// </summary>
    public enum DetailRows : int
    {
        ProjectName = 100,
        BatchName = 101,
        ProjectPath = 102,
        GaugeType = 103,
        GaugePCBSerialNumber = 104,
        GaugeSerialNumber = 105,
        GaugeUserId = 106,
        BatchNameInGauge = 107,
        CreatedDate = 108,
        FirstReadingDate = 109,
        LastReadingDate = 110,
        ProjectLabelOne = 111,
        ProjectLabelTwo = 112,
        ProjectLabelThree = 113,
        BatchLabelOne = 114,
        BatchLabelTwo = 115,
        BatchLabelThree = 116,
        BatchLabelFour = 117,
        BatchLabelFive = 118,
        UpdateDate = 119,
        EndBatchInformation = 120,

        RuleCheckMethod = 201,
        ProbeType = 202,
        ProbeID = 203,
        CalibrationMethod = 204,
        Side0Type = 205,
        CalbrationDateSide0 = 206,
        ThickFoilSide0 = 207,
        ThinFoilSide0 = 208,
        Side1Type = 209,
        CalbrationDateSide1 = 210,
        ThickFoilSide1 = 211,
        ThinFoilSide1 = 212,
		Offset0 = 213,
		Offset1 = 214,

		CalibratedDate = 301,
        CertifiedDate = 302,
        LimitStandardName = 303,
        CalibrationTileSerial = 304,
        CalibrationTile20 = 305,
        CalibrationTile60 = 306,
        CalibrationTile85 = 307,

        SSPCLevel = 401,

        Offset = 501,

        DollySize = 601,
        PullTo = 602,
        Limit = 603,
        Layers = 604,
        HoldTime = 605,
        TargetRate = 606,
        SkirtType = 607,
        Cutter = 608,

        TransducerFrequency = 701,
        TransducerDiameter = 702,
        TransducerType = 703,
        TransducerDelayLine = 704,
        UltrasonicCalibrationDate  = 706,
        UltrasonicCalibrationMethod = 707,
        UltrasonicCalibrationVelocity = 708,
        UltrasonicCalibrationMaterial = 709,
        UltrasonicCalibrationPoint1 = 710,
        UltrasonicCalibrationPoint2 = 711,
	}

    /// <summary>
    /// Used to know how many properties are probably in the system for each batch type - the detail group
    /// </summary>
    public enum DetailsRangeHigh : int
    {
        Batch = 199,
        SingleColumnBatch = 299,
        AppearanceBatch = 399,
        SSPCBatch = 499,
        SurfaceCleanlinessBatch = 599,
        AdhesionBatch = 699,
		UltrasonicBatch = 799,
	}

    /// <summary>
    /// Used for referencing collection item properties rapidly
    /// </summary>
    public enum CollectItemProperties : int
    {
        X = 1,
        Y = 2,
        Width = 3,
        Height = 4,
        HorizontalAnchor = 5,
        VerticalAnchor = 6,
        Visible = 7,

        /// <summary>
        /// Kept far above the layout values so it cannot collide with them.
        /// </summary>
        Reading = 1000,
    }

    /// <summary>
    /// Simple flags for grid move direction
    /// </summary>
    public enum BatchGridDirections : int { Right, Down }

    /// <summary>
    /// Different states for the pass blob
    /// </summary>
    public enum BlobPassStates : int { None, Passed, Failed, Excluded }

    /// <summary>
    /// Reading flags - not all combos valid
    /// </summary>
    [System.Flags]
    public enum BatchReadingFlags : int { None = 0, IncludeInStats = 1, Edited = 2, GaugeExcluded = 4 }

    /// <summary>
    /// Used to draw lines on table cells
    /// </summary>
    [Flags]
    public enum Borders
    {
        None = 0,
        Left = 1,
        Right = 2,
        Top = 4,
        Bottom = 8,
        All = Left | Right | Top | Bottom
    }
}
