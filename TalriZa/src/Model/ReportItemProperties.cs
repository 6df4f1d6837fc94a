namespace TalriZa.Model
{
    public enum ReportItemProperties
    {
        /// <summary>
        /// The x
        /// </summary>
        X = 1,
        /// <summary>
        /// The y
        /// </summary>
        Y = 2,
        /// <summary>
        /// The width
        /// </summary>
        Width = 3,
        /// <summary>
        /// The height
        /// </summary>
        Height = 4,
        /// <summary>
        /// The horizontal anchor
        /// </summary>
        HorizontalAnchor = 5,
        /// <summary>
        /// The vertical anchor
        /// </summary>
        VerticalAnchor = 6,
        /// <summary>
        /// The visible
        /// </summary>
        Visible = 7,

        /// <summary>
        /// The box line borders
        /// </summary>
        BoxLineBorders = 1001,
        /// <summary>
        /// The box line color
        /// </summary>
        BoxLineColor = 1002,
        /// <summary>
        /// The box line width
        /// </summary>
        BoxLineWidth = 1003,
        /// <summary>
        /// The box fill enabled
        /// </summary>
        BoxFillEnabled = 1004,
        /// <summary>
        /// The box fill color
        /// </summary>
        BoxFillColor = 1005,

        /// <summary>
        /// The RTF text
        /// </summary>
        RTFText = 2001,
        /// <summary>
        /// The RTF alignment h
        /// </summary>
        RTFAlignmentH = 2002,
        /// <summary>
        /// The RTF alignment v
        /// </summary>
        RTFAlignmentV = 2003,

        /// <summary>
        /// The image image signature
        /// </summary>
        ImageImageSignature = 3001,
        /// <summary>
        /// The image alignment h
        /// </summary>
        ImageAlignmentH = 3002,
        /// <summary>
        /// The image alignment v
        /// </summary>
        ImageAlignmentV = 3003,

        /// <summary>
        /// The individuals batch index
        /// </summary>
        IndividualsBatchIndex = 4001,
        /// <summary>
        /// The individuals batch column
        /// </summary>
        IndividualsBatchColumn = 4002,
        /// <summary>
        /// The individuals statistic lines
        /// </summary>
        IndividualsStatisticLines = 4003,
        /// <summary>
        /// The individuals title
        /// </summary>
        IndividualsTitle = 4004,
        /// <summary>
        /// The individuals row index format
        /// </summary>
        IndividualsRowIndexFormat = 4005,
        /// <summary>
        /// The individuals line colors
        /// </summary>
        IndividualsLineColors = 4006,
        /// <summary>
        /// The individuals hide legend
        /// </summary>
        IndividualsHideLegend = 4007,
        /// <summary>
        /// The individuals hide chart
        /// </summary>
        IndividualsHideChart = 4008,
        /// <summary>
        /// The individuals show range
        /// </summary>
        IndividualsShowRange = 4009,

        /// <summary>
        /// The histogram batch index
        /// </summary>
        HistogramBatchIndex = 5001,
        /// <summary>
        /// The histogram batch column
        /// </summary>
        HistogramBatchColumn = 5002,
        /// <summary>
        /// The histogram statistic lines
        /// </summary>
        HistogramStatisticLines = 5003,
        /// <summary>
        /// The histogram title
        /// </summary>
        HistogramTitle = 5004,

        /// <summary>
        /// The readings batch index
        /// </summary>
        ReadingsBatchIndex = 6001,
        /// <summary>
        /// The readings batch columns
        /// </summary>
        ReadingsBatchColumns = 6002,
        /// <summary>
        /// The readings rows
        /// </summary>
        ReadingsRows = 6003,
        /// <summary>
        /// The readings columns
        /// </summary>
        ReadingsColumns = 6004,
        /// <summary>
        /// The readings start row
        /// </summary>
        ReadingsStartRow = 6005,
        /// <summary>
        /// The readings show date time
        /// </summary>
        ReadingsShowDateTime = 6006,
        /// <summary>
        /// The readings comment rows
        /// </summary>
        ReadingsCommentRows = 6007,
        /// <summary>
        /// The readings vertical header
        /// </summary>
        ReadingsVerticalHeader = 6008,
        /// <summary>
        /// The readings show information
        /// </summary>
        ReadingsShowInfo = 6009,
        /// <summary>
        /// The readings show type
        /// </summary>
        ReadingsShowType = 6010,

        /// <summary>
        /// The text text
        /// </summary>
        TextText = 7001,
        /// <summary>
        /// The text alignment
        /// </summary>
        TextAlignment = 7002,
        /// <summary>
        /// The text line alignment
        /// </summary>
        TextLineAlignment = 7003,
        /// <summary>
        /// The text font style
        /// </summary>
        TextFontStyle = 7004,
        /// <summary>
        /// The text font size
        /// </summary>
        TextFontSize = 7005,
        /// <summary>
        /// The text font color
        /// </summary>
        TextFontColor = 7006,
        /// <summary>
        /// The text font name
        /// </summary>
        TextFontName = 7007,
        /// <summary>
        /// The text word wrap
        /// </summary>
        TextWordWrap = 7008,

        /// <summary>
        /// The link encoded link
        /// </summary>
        LinkEncodedLink = 8001,
        /// <summary>
        /// The link show header
        /// </summary>
        LinkShowHeader = 8002,
        /// <summary>
        /// The link font size
        /// </summary>
        LinkFontSize = 8003,
        /// <summary>
        /// The link font color
        /// </summary>
        LinkFontColor = 8004,
        /// <summary>
        /// The link font name
        /// </summary>
        LinkFontName = 8005,
        /// <summary>
        /// The link show units
        /// </summary>
        LinkShowUnits = 8006,
        /// <summary>
        /// The link unit
        /// </summary>
        LinkUnit = 8007,
        /// <summary>
        /// The link show value
        /// </summary>
        LinkShowValue = 8008,
        /// <summary>
        /// The link show limit
        /// </summary>
        LinkShowLimit = 8009,

        /// <summary>
        /// The grid rows
        /// </summary>
        GridRows = 9001,
        /// <summary>
        /// The grid columns
        /// </summary>
        GridColumns = 9002,
        /// <summary>
        /// The grid cells
        /// </summary>
        GridCells = 9003,
        /// <summary>
        /// The grid title
        /// </summary>
        GridTitle = 9004,
        /// <summary>
        /// The grid font size
        /// </summary>
        GridFontSize = 9005,
        /// <summary>
        /// The grid font name
        /// </summary>
        GridFontName = 9006,
        /// <summary>
        /// The grid font color
        /// </summary>
        GridFontColor = 9007,
        /// <summary>
        /// The grid line color
        /// </summary>
        GridLineColor = 9008,
        /// <summary>
        /// The grid fill color
        /// </summary>
        GridFillColor = 9009,
        /// <summary>
        /// The grid draw line
        /// </summary>
        GridDrawLine = 9010,
        /// <summary>
        /// The grid draw fill
        /// </summary>
        GridDrawFill = 9011,
        /// <summary>
        /// The grid hide empty rows
        /// </summary>
        GridHideEmptyRows = 9012,
        /// <summary>
        /// The grid designer state
        /// </summary>
        GridDesignerState = 9013,
        /// <summary>
        /// The grid initial batch
        /// </summary>
        GridInitialBatch = 9014,
        /// <summary>
        /// The grid initial column
        /// </summary>
        GridInitialColumn = 9015,
        /// <summary>
        /// The grid initial tag
        /// </summary>
        GridInitialTag = 9016,
        /// <summary>
        /// The header ratio
        /// </summary>
        GridHeaderRatio = 9017,
        /// <summary>
        /// The gap between columns
        /// </summary>
        GridGapBetweenColumns = 9018,

        /// <summary>
        /// The text box field name
        /// </summary>
        TextBoxFieldName = 10001,
        /// <summary>
        /// The text box font style
        /// </summary>
        TextBoxFontStyle = 10002,
        /// <summary>
        /// The text box font size
        /// </summary>
        TextBoxFontSize = 10003,
        /// <summary>
        /// The text box font color
        /// </summary>
        TextBoxFontColor = 10004,
        /// <summary>
        /// The text box font name
        /// </summary>
        TextBoxFontName = 10005,
        /// <summary>
        /// The text box hint
        /// </summary>
        TextBoxHint = 10006,
        /// <summary>
        /// The text box format
        /// </summary>
        TextBoxFormat = 10007,
        /// <summary>
        /// The text box decimal points
        /// </summary>
        TextBoxDecimalPoints = 10008,
        /// <summary>
        /// The text box options
        /// </summary>
        TextBoxOptions = 10009,
        /// <summary>
        /// The text box initial
        /// </summary>
        TextBoxInitial = 10010,

        /// <summary>
        /// The check box field name
        /// </summary>
        CheckBoxFieldName = 11001,
        /// <summary>
        /// The check box hint
        /// </summary>
        CheckBoxHint = 11002,
        /// <summary>
        /// The check box color
        /// </summary>
        CheckBoxColor = 11003,
        /// <summary>
        /// The check box initial
        /// </summary>
        CheckBoxInitial = 11004,

        /// <summary>
        /// The radio button field name
        /// </summary>
        RadioButtonFieldName = 12001,
        /// <summary>
        /// The radio button hint
        /// </summary>
        RadioButtonHint = 12002,
        /// <summary>
        /// The radio button color
        /// </summary>
        RadioButtonColor = 12003,
        /// <summary>
        /// The radio button value
        /// </summary>
        RadioButtonValue = 12004,
        /// <summary>
        /// The radio button initial
        /// </summary>
        RadioButtonInitial = 12005,

        /// <summary>
        /// The changeable image field name
        /// </summary>
        ChangeableImageFieldName = 13001,
        /// <summary>
        /// The changeable image image hint
        /// </summary>
        ChangeableImageImageHint = 1300,
        /// <summary>
        /// The changeable image alignment h
        /// </summary>
        ChangeableImageAlignmentH = 13003,
        /// <summary>
        /// The changeable image alignment v
        /// </summary>
        ChangeableImageAlignmentV = 13004,

        /// <summary>
        /// The calculation link encoded link
        /// </summary>
        CalculationLinkEncodedLink = 14001,
        /// <summary>
        /// The calculation link font size
        /// </summary>
        CalculationLinkFontSize = 14002,
        /// <summary>
        /// The calculation link font color
        /// </summary>
        CalculationLinkFontColor = 14003,
        /// <summary>
        /// The calculation link font name
        /// </summary>
        CalculationLinkFontName = 14004,
        /// <summary>
        /// The calculation link show units
        /// </summary>
        CalculationLinkShowUnits = 14005,
        /// <summary>
        /// The calculation link designer state
        /// </summary>
        CalculationLinkDesignerState = 14006,

        /// <summary>
        /// The collect batch index
        /// </summary>
        CollectBatchIndex = 15001,
        /// <summary>
        /// The collect collect index
        /// </summary>
        CollectCollectIndex = 15002,
        /// <summary>
        /// The collect collect type
        /// </summary>
        CollectCollectType = 15003,
        /// <summary>
        /// The collect header
        /// </summary>
        CollectHeader = 15004,

        /// <summary>
        /// The photos batch index
        /// </summary>
        PhotosBatchIndex = 16001,
        /// <summary>
        /// The photos rows
        /// </summary>
        PhotosRows = 16002,

        /// <summary>
        /// The overview batch index
        /// </summary>
        OverviewBatchIndex = 17001,
        /// <summary>
        /// The overview batch column
        /// </summary>
        OverviewBatchColumn = 17002,
        /// <summary>
        /// The overview statistic lines
        /// </summary>
        OverviewStatisticLines = 17003,
        /// <summary>
        /// The overview title
        /// </summary>
        OverviewTitle = 17004,

        /// <summary>
        /// The NDT readings batch index
        /// </summary>
        NDTReadingsBatchIndex = 18001,
        /// <summary>
        /// The NDT readings columns
        /// </summary>
        NDTReadingsColumns = 18002,
        /// <summary>
        /// The NDT readings rows
        /// </summary>
        NDTReadingsRows = 18003,
        /// <summary>
        /// The NDT layer to use
        /// </summary>
        NDTReadingsLayer = 18004,
        /// <summary>
        /// The NDT show limit colors
        /// </summary>
        NDTShowLimitColors = 18005,

        /// <summary>
        /// The cumulative batch index
        /// </summary>
        CumulativeBatchIndex = 19001,
        /// <summary>
        /// The cumulative batch column
        /// </summary>
        CumulativeBatchColumn = 19002,
        /// <summary>
        /// The cumulative statistic lines
        /// </summary>
        CumulativeStatisticLines = 19003,
        /// <summary>
        /// The cumulative title
        /// </summary>
        CumulativeTitle = 19004,

        /// <summary>
        /// The mean batch index
        /// </summary>
        MeanBatchIndex = 4001,
        /// <summary>
        /// The mean batch column
        /// </summary>
        MeanBatchColumn = 4002,
        /// <summary>
        /// The mean statistic lines
        /// </summary>
        MeanStatisticLines = 4003,
        /// <summary>
        /// The mean title
        /// </summary>
        MeanTitle = 4004,
        /// <summary>
        /// The mean row index format
        /// </summary>
        MeanRowIndexFormat = 4005,
        /// <summary>
        /// The mean line colors
        /// </summary>
        MeanLineColors = 4006,

        /// <summary>
        /// The cure product batch index
        /// </summary>
        CureProductBatchIndex = 20001,

        /// <summary>
        /// The table serialised
        /// </summary>
        TableSerialised = 21001,

        /// <summary>
        /// The grid readings batch index
        /// </summary>
        GridReadingsBatchIndex = 22001,
        /// <summary>
        /// The grid readings columns
        /// </summary>
        GridReadingsColumns = 22002,
        /// <summary>
        /// The grid readings rows
        /// </summary>
        GridReadingsRows = 22003,
        /// <summary>
        /// The grid layer to use
        /// </summary>
        GridReadingsLayer = 22004,
        /// <summary>
        /// The grid show limit colors
        /// </summary>
        GridShowLimitColors = 22005,

    }
}
