/*
 * Shows four quadrant values for a batch reading. Init creates four empty items, and Opened later
 * fills each one's display text and highlight status from the reading. Each item notifies its own
 * property changes, because the list itself is a plain List that raises no collection events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Galtadex.Mobile;
using TalriZa.Model;

namespace TalriZa.PageModels
{
    public class SurfaceCleanlinessBatchReadingQuadrantPageModel : SurfaceCleanlinessBatchReadingBasePageModel
    {
        public override void Init(IBatchReadingPageModelParameter parameter)
        {
            base.Init(parameter);
            // Clearing first keeps a repeated Init at exactly four items instead of adding four
            // more each time.
            Quadrant.Clear();
            //Always have 4 quadrants
            for (int i = 0; i < 4; i++)
                Quadrant.Add(new QuadrantItem());
        }

        protected override async Task Opened()
        {
            await base.Opened();
            // Units come from column 0, so every quadrant is formatted with that column's units.
            var units = Reading.Batch.GetColumn(0).GetUnits();

            //Always 4 quadrants
            for (int i = 0; i < 4; i++)
            {
                // Opened indexes 0 to 3 directly, so Init must already have created the four
                // items.
                Quadrant[i].Text = units.ToDisplayString(Reading.GetQuadrant(i));
                // Each quadrant value is checked against column 0's highlight limits and mapped to
                // a reading status.
                Quadrant[i].Status = Reading.Batch.OutsideLimitForHighlight(0, (double)Reading.GetQuadrant(i)).ToReadingStatus();
            }

            // The list contents do not change here, so this notification is only a broad refresh
            // hint for the whole property.
            RaisePropertyChanged(nameof(Quadrant));
        }

        public List<QuadrantItem> Quadrant { get; } = new List<QuadrantItem>();

        /// <summary>
        /// Bindable display item for one quadrant, holding its formatted text and highlight status.
        /// </summary>
        public class QuadrantItem : INotifyPropertyChanged
        {
            private string text = "";
            public string Text
            {
                get => text;
                set
                {
                    // The ordinal comparison skips notification when the text is unchanged
                    // character for character.
                    if (string.Equals(text, value, StringComparison.Ordinal))
                        return;
                    text = value;
                    OnPropertyChanged(nameof(Text));
                }
            }

            private ReadingStatus status;
            public ReadingStatus Status
            {
                get => status;
                set
                {
                    if (status == value)
                        return;
                    status = value;
                    OnPropertyChanged(nameof(Status));
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public virtual void OnPropertyChanged(string propertyName)
            {
                // Copying to a local keeps a handler that unsubscribes between the null check and
                // the call from causing a null reference.
                var changed = PropertyChanged;
                changed?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
