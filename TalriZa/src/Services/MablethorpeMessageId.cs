namespace TalriZa.Services
{
    /// <summary>
    /// Message ids carried in the first little-endian word of every Mablethorpe batch and
    /// remote-control message. The receive handlers compare only the low byte, so every value fits
    /// in one byte. Requests use the matching MablethorpeCodes values (0x10-0x1C for batches,
    /// 0x23-0x24 for variables); a reply is its request with bit 7 set, and an "empty" reply (no
    /// entries at all) is its request with bits 7 and 6 set. BatchListRequestNext is both the
    /// request for the next part of a batch list and the id of the packet that carries that part.
    /// </summary>
    public enum MablethorpeMessageId : ushort
    {
        BatchGetList = MablethorpeCodes.BatchListStart,                         // 0x10
        BatchListRequestNext = MablethorpeCodes.BatchListNext,                  // 0x11
        BatchOpen = MablethorpeCodes.BatchOpen,                                 // 0x12
        BatchGetFirstEntries = MablethorpeCodes.BatchFetchFirst,                // 0x13
        BatchGetNextEntries = MablethorpeCodes.BatchFetchNext,                  // 0x14
        BatchGetFirstDataEntries = MablethorpeCodes.BatchFetchDataFirst,        // 0x19
        BatchGetNextDataEntries = MablethorpeCodes.BatchFetchDataNext,          // 0x1A
        BatchGetStats = MablethorpeCodes.BatchFetchDataStats,                   // 0x1C
        GetDescription = MablethorpeCodes.RemoteVariableGet,                    // 0x23
        SetVariable = MablethorpeCodes.RemoteVariableSet,                       // 0x24

        BatchListResponse = 0x80 | BatchGetList,                                // 0x90
        BatchOpenResponse = 0x80 | BatchOpen,                                   // 0x92
        BatchGetFirstEntriesResponse = 0x80 | BatchGetFirstEntries,             // 0x93
        BatchGetNextEntriesResponse = 0x80 | BatchGetNextEntries,               // 0x94
        BatchGetFirstDataEntriesResponse = 0x80 | BatchGetFirstDataEntries,     // 0x99
        BatchGetNextDataEntriesResponse = 0x80 | BatchGetNextDataEntries,       // 0x9A
        BatchGetStatsResponse = 0x80 | BatchGetStats,                           // 0x9C
        Description = 0x80 | GetDescription,                                    // 0xA3

        BatchGetFirstEntriesEmptyResponse = 0xC0 | BatchGetFirstEntries,        // 0xD3
        BatchGetFirstDataEntriesEmptyResponse = 0xC0 | BatchGetFirstDataEntries // 0xD9
    }

    /// <summary>
    /// Format bits (8 to 13) of a remote variable type; the low byte holds the byte width of an
    /// integer or the maximum length of a text. The values are those of the
    /// MablethorpeCodes.RemoteVariableType* constants.
    /// </summary>
    public enum MablethorpeFormats : ushort
    {
        Integer = MablethorpeCodes.RemoteVariableTypeInteger,       // 0x0100
        Text = MablethorpeCodes.RemoteVariableTypeString,           // 0x0300
        List = MablethorpeCodes.RemoteVariableTypeList,             // 0x0800
        ByteArray = MablethorpeCodes.RemoteVariableTypeByteArray,   // 0x0900
        Float = MablethorpeCodes.RemoteVariableTypeFloat            // 0x0A00
    }

    /// <summary>
    /// Bits of MablethorpeBatchDescriptor.BatchType, the same values as the
    /// MablethorpeCodes.BatchType* constants.
    /// </summary>
    public enum MablethorpeBatchDescriptorBatchTypes : ushort
    {
        Normal = MablethorpeCodes.BatchTypeNormal,                  // 0x00
        Fixed = MablethorpeCodes.BatchTypeFixedSize,                // 0x01
        CountedAverage = MablethorpeCodes.BatchTypeCountedAverage,  // 0x02
        PSPC = MablethorpeCodes.BatchTypePSPC,                      // 0x04
        DataReference = MablethorpeCodes.BatchTypeDataReference,    // 0x08
        Grid = MablethorpeCodes.BatchTypeGrid                       // 0x10
    }

    /// <summary>
    /// MablethorpeBatchDescriptor.BatchDataType: the high byte (Categories) says what the batch
    /// measures; the low byte is left to the gauge.
    /// </summary>
    public enum MablethorpeBatchDescriptorBatchDataTypes : ushort
    {
        Categories = 0xFF00,
        SurfaceCleanliness = 0x0100,
        Conductivity = 0x0200,
        MaterialThickness = 0x0300,
        MaterialVelocity = 0x0400
    }
}
