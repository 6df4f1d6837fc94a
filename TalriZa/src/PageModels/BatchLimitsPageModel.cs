/*
 * Gives the limits page, for each data column of a batch, editable high, low and nominal limits as
 * display text. Init fills Limits with one LimitDetails per column, keyed by the column's Id. Each
 * LimitDetails keeps no limit values of its own: every read and write goes straight to the batch.
 * Values are converted between display units and stored units, and a blank or unparsable entry
 * turns the limit off.
 */
using TalriZa.Model;
using TalriZa.Services;
using System.Collections.Generic;
using System.ComponentModel;

namespace TalriZa.PageModels
{
    public class BatchLimitsPageModel<T> : BatchPageModel<T>
        where T : Batch
    {
        public class LimitDetails : INotifyPropertyChanged
        {
            private T _batch;
            private int _column;

            public LimitDetails(T batch, int column)
            {
                _batch = batch;
                _column = column;
            }

            /// <summary>
            /// Joins the column's long name with the short name of its display unit; for example, a
            /// column named "Thickness" shown in "µm" gives "Thickness (µm):".
            /// </summary>
            public string Description => $"{_batch.GetColumn(_column).LongName} ({_batch.GetColumn(_column).GetUnits().DisplayUnit.ShortName}):";

            public string HighLimit
            {
                get => GetLimit(nameof(HighLimit));
                set
                {
                    // The check compares against the reformatted current value. Text that parses
                    // to the same number but is formatted differently from ToDisplayString's
                    // output still counts as a change and is written back.
                    if (HighLimit != value)
                    {
                        SetLimit(nameof(HighLimit), value);
                        OnPropertyChanged(nameof(HighLimit));
                    }
                }
            }

            public string LowLimit
            {
                get => GetLimit(nameof(LowLimit));
                set
                {
                    if (LowLimit != value)
                    {
                        SetLimit(nameof(LowLimit), value);
                        OnPropertyChanged(nameof(LowLimit));
                    }
                }
            }

            public string Nominal
            {
                get => GetLimit(nameof(Nominal));
                set
                {
                    if (Nominal != value)
                    {
                        SetLimit(nameof(Nominal), value);
                        OnPropertyChanged(nameof(Nominal));
                    }
                }
            }

            private string GetLimit(string id)
            {
                // A disabled limit shows as empty text, whatever value is still stored for it.
                if (!_batch.GetLimitEnabled(_column, id))
                {
                    return "";
                }

                // The stored value is converted into the column's display unit before it is
                // formatted.
                return _batch.GetColumn(_column).GetUnits().ToDisplayString(_batch.GetLimitValue(_column, id));
            }

            private void SetLimit(string id, string value)
            {
                // Any text that does not parse, including empty text, clears the limit. For
                // example, "12.5" enables it and stores 12.5 after ToStoreValue, while "" or "abc"
                // disables it and resets the stored value to 0.
                if (double.TryParse(value, out double limit))
                {
                    _batch.SetLimitEnabled(_column, id, true);
                    _batch.SetLimitValue(_column, id, _batch.GetColumn(_column).GetUnits().ToStoreValue(limit));
                }
                else
                {
                    _batch.SetLimitEnabled(_column, id, false);
                    _batch.SetLimitValue(_column, id, 0);
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public virtual void OnPropertyChanged(string propertyName)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }

        /// <summary>
        /// Keyed by column Id, so Dictionary.Add in Init throws if two columns share an Id.
        /// </summary>
        private Dictionary<string, LimitDetails> _limits = new Dictionary<string, LimitDetails>();

        public Dictionary<string, LimitDetails> Limits
        {
            get => _limits;
            set
            {
                // Dictionary does not override Equals, so this is a reference check. Only
                // assigning a different dictionary raises the notification; Init's Clear and Add
                // on the existing instance do not.
                if (!Equals(_limits, value))
                {
                    _limits = value;
                    RaisePropertyChanged();
                }
            }
        }

        public BatchLimitsPageModel(IModelService modelService) : base(modelService)
        { }

        public override void Init(BatchPageModelParameter parameter)
        {
            base.Init(parameter);

            // Clearing rather than replacing drops the previous batch's entries when Init runs
            // again, without raising a Limits change.
            Limits.Clear();
            // Index i is both the DataColumns position used for the key and the column number
            // LimitDetails passes to the batch.
            for (int i = 0; i < Batch.ColumnCount; i++)
            {
                Limits.Add(Batch.DataColumns[i].Id, new LimitDetails(Batch, i));
            }
        }
    }
}
