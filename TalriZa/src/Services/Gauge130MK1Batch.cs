/*
 * Holds the settings of one gauge batch and lazily collects nested batches of the same type, which
 * callers read back as a copy.
 */
using System;
using System.Collections.Generic;
using TalriZa.Model;

namespace TalriZa.Services;

public class Gauge130MK1Batch : IGaugeBatch
{
    public const int EmptySlot = 65535;
    private List<Gauge130MK1Batch> _subBatches;
    public int AutoBatchPreviousSlot { get; set; }
    public int FixedReadings { get; set; }
    public DateTime CreatedDate { get; set; }
    public DateTime UpdatedDate { get; set; }
    public bool HasSubBatches => _subBatches is { Count: > 0 };
    public IndexedType IndexedType { get; set; }
    public string Icon { get; set; }
    public bool IsFixed { get; set; }
    public string Name { get; set; }
    public int Slot { get; set; }

    public void AddSubBatch(Gauge130MK1Batch file)
    {
        // The list is created on the first add, so until then HasSubBatches is false and
        // GetSubBatches returns null.
        _subBatches ??= new List<Gauge130MK1Batch>();
        _subBatches.Add(file);
    }

    public List<Gauge130MK1Batch> GetSubBatches()
    {
        // Copying means a caller that adds to or removes from the returned list leaves this
        // batch's own sub-batches unchanged.
        return _subBatches != null ? new List<Gauge130MK1Batch>(_subBatches) : _subBatches;
    }
}
