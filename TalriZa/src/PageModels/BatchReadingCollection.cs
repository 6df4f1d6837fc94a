using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using TalriZa.Model;
using TalriZa.Portable;

namespace TalriZa.PageModels
{
    /// <summary>
    /// One row of a batch's readings list, showing one column of the reading.
    /// </summary>
    public class BatchReadingItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The row of the reading in the batch.
        /// </summary>
        public int Row { get; set; }

        /// <summary>
        /// The reading's Modified stamp when the item was last filled; -1 before that.
        /// </summary>
        public int Modified { get; set; } = -1;

        public string Number { get; set; }

        public string Date { get; set; }

        public string Longitude { get; set; }

        public string Latitude { get; set; }

        public string GPSError { get; set; }

        public string Value { get; set; }

        public ReadingStatus Status { get; set; }

        public bool IsDeleted { get; set; }

        /// <summary>
        /// Tells the bound cell that every property may have changed.
        /// </summary>
        public void RaiseAllChanged()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }
    }

    /// <summary>
    /// A surface cleanliness row, which also tells whether the reading is an extended one.
    /// </summary>
    public class SurfaceCleanlinessBatchReadingItem : BatchReadingItem
    {
        public bool IsExtended { get; set; }
    }

    public class ConductivityBatchReadingCollection : BatchReadingCollection<BatchReadingItem, ConductivityBatch, ConductivityBatchReading>
    {
    }

    public class DryFilmThicknessBatchReadingCollection : BatchReadingCollection<BatchReadingItem, DryFilmThicknessBatch, DryFilmThicknessBatchReading>
    {
    }

    public class SurfaceProfileBatchReadingCollection : BatchReadingCollection<BatchReadingItem, SurfaceProfileBatch, SurfaceProfileBatchReading>
    {
    }

    /// <summary>
    /// The readings of a batch as a list for a list view: items are made when the view asks for
    /// a row and kept, and each is refilled from its reading when the reading has changed.
    /// </summary>
    public class BatchReadingCollection<T, K, L> : IList, INotifyCollectionChanged
        where T : BatchReadingItem, new()
        where K : Batch
        where L : BatchReading<K>
    {
        protected Dictionary<int, T> _cache = new Dictionary<int, T>();

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public K Batch { get; private set; }

        /// <summary>
        /// The batch column shown as the value; -1 for none.
        /// </summary>
        public int Column { get; private set; } = -1;

        public int Count => Batch?.RowCount ?? 0;

        public bool IsFixedSize => false;

        public bool IsReadOnly => true;

        public bool IsSynchronized => false;

        public object SyncRoot => this;

        public virtual object this[int index]
        {
            get
            {
                if (!_cache.TryGetValue(index, out var item))
                {
                    item = AllocateBatchReadingItem();
                    _cache.Add(index, item);
                }

                UpdateReading(item, index, Batch.GetReading(index) as L);
                return item;
            }
            set => throw new NotSupportedException();
        }

        public void Init(K batch, int column)
        {
            Batch = batch;
            Column = column;
            _cache.Clear();
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Makes the view ask again for its rows, each refilled, since the batch's limits or
        /// units may have changed without the readings changing.
        /// </summary>
        public void RefreshCollection()
        {
            foreach (var item in _cache.Values)
            {
                item.Modified = -1;
            }
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected T AllocateBatchReadingItem()
        {
            return new T();
        }

        protected virtual void UpdateReading(T item, int index, L reading)
        {
            item.Row = index;
            if (reading == null || reading.Modified == item.Modified)
                return;

            item.Modified = reading.Modified;
            item.Number = reading.IncludeInStats ? reading.Id.ToString(CultureInfo.CurrentCulture) : "";
            item.Date = reading.HasTime ? reading.Time.SafeToShortDateString() + " " + reading.Time.SafeToShortTimeString() : "";
            item.Longitude = reading.HasLocation ? reading.Longitude.ToString("F6", CultureInfo.CurrentCulture) : "";
            item.Latitude = reading.HasLocation ? reading.Latitude.ToString("F6", CultureInfo.CurrentCulture) : "";
            item.GPSError = reading.HasLocation ? "" : AppResources.NoLocation;
            item.Value = Column == -1 ? "" : reading.ToDisplayString(Column);
            item.Status = Column == -1 || !reading.IncludeInStats ? ReadingStatus.Default : Batch.OutsideLimitForHighlight(Column, reading[Column]).ToReadingStatus();
            item.IsDeleted = !reading.IncludeInStats;
            item.RaiseAllChanged();
        }

        public int IndexOf(object value) => value is T item && _cache.TryGetValue(item.Row, out var cached) && cached == item ? item.Row : -1;

        public bool Contains(object value) => IndexOf(value) != -1;

        public IEnumerator GetEnumerator()
        {
            for (var i = 0; i < Count; i++)
                yield return this[i];
        }

        public void CopyTo(Array array, int index)
        {
            for (var i = 0; i < Count; i++)
                array.SetValue(this[i], index + i);
        }

        public int Add(object value) => throw new NotSupportedException();

        public void Clear() => throw new NotSupportedException();

        public void Insert(int index, object value) => throw new NotSupportedException();

        public void Remove(object value) => throw new NotSupportedException();

        public void RemoveAt(int index) => throw new NotSupportedException();
    }
}
