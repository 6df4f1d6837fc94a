using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using TalriZa.Helpers;
using TalriZa.Portable;
using TalriZa.Portable.Helpers;
using OxyPlot;
using System.Drawing;

namespace TalriZa.Model
{
    /// <summary>
    /// Represents a customisable report, which can contain multiple pages.
    /// </summary>
    public class CustomReport : Report
    {
        /// <summary>
        /// This is a change counter rather than a flag. Any change of value raises ModifiedChanged,
        /// and the count is not serialised.
        /// </summary>
        private int _modified;

        /// <summary>
        /// Gets or sets the batches used in this report.
        /// </summary>
        /// <value>
        /// The list of batches
        /// </value>
        public SerializableDictionary<int, ReportBatchInfo> Batches { get; set; } = new SerializableDictionary<int, ReportBatchInfo>();

        /// <summary>
        /// Gets or sets the collects used in this report.
        /// </summary>
        /// <value>
        /// The list of collects
        /// </value>
        public SerializableDictionary<int, CustomCollect> Collects { get; set; } = new SerializableDictionary<int, CustomCollect>();

        /// <summary>
        /// The minimum TalriZa version that papers saved as this class will load in
        /// </summary>
        public const string MinimumTalriZa2062 = "2.0.62";

        /// <summary>
        /// List of report fields which the end user can enter a value for.
        /// </summary>
        public SerializableDictionary<string, FieldValue> Fields { get; set; } = new SerializableDictionary<string, FieldValue>();

        /// <summary>
        /// Gets or sets the image cache used by this report for all the images used by items in this report.
        /// </summary>
        /// <value>
        /// The image cache.
        /// </value>
        public ReportImageCache ImageCache { get; set; } = new ReportImageCache();

        /// <summary>
        /// Holds a dictionary containing a reference to all items used in this report, such as formulae and milli amp values.
        /// </summary>
        public SerializableDictionary<int, BaseLink> Links { get; set; } = new SerializableDictionary<int, BaseLink>();

        /// <summary>
        /// If empty use the system setting if populated will overide with that time.
        /// </summary>
        /// <value>
        /// The locale.
        /// </value>
        public string Locale { get; set; } = "";

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomReport"/> class.
        /// </summary>
        public CustomReport()
        {
            Pages = new ReportPageCollection(this);
        }

        /// <summary>
        /// Occurs after <see cref="Modified"/> changes.
        /// </summary>
        public event EventHandler<EventArgs> ModifiedChanged;

        /// <summary>
        /// Gets or sets a value indicating whether we should show the date only.
        /// </summary>
        /// <value>
        ///   <c>true</c> to show the date only; otherwise, <c>false</c>.
        /// </value>
        /// <remarks>
        /// This is only here to provide a way to include a boolean field that is published, but not seen when editing the Report.
        /// </remarks>
        public bool ShowDateOnly { get; set; }

        /// <summary>
        /// Gets the batch used for links.
        /// </summary>
        /// <value>
        ///     The index of the batch used for links.
        /// </value>
        public int BatchId { get; set; }

        /// <summary>
        /// Gets or sets the state of the calculate form tree.
        /// </summary>
        /// <value>
        /// The state of the calculate form tree.
        /// </value>
        public string CalculateFormTreeState { get; set; }

        /// <summary>
        /// Gets or sets the report description.
        /// </summary>
        /// <value>
        ///     The description.
        /// </value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether end users are allowed to edit this report
        /// </summary>
        /// <value>
        /// <c>true</c> if [edit allowed]; otherwise, <c>false</c>.
        /// </value>
        public bool EditAllowed { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether editors are allowed.
        /// </summary>
        /// <value>
        /// <c>true</c> if [editors allowed]; otherwise, <c>false</c>.
        /// </value>
        public bool EditorsAllowed { get; set; }

        /// <summary>
        /// Gets or sets the password for editing the pdf
        /// </summary>
        /// <value>
        ///     The edit password.
        /// </value>
        public string EditPassword { get; set; }

        /// <value>
        ///     <c>true</c> if contains edit fields; otherwise, <c>false</c>.
        /// </value>
        public bool HasEditFields
        {
            get
            {
                // Stops at the first page with edit fields. A report without pages has none.
                foreach (ReportPage page in Pages)
                {
                    if (page.HasEditFields)
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [included on report wizard].
        /// </summary>
        /// <value>
        /// <c>true</c> if [included on report wizard]; otherwise, <c>false</c>.
        /// </value>
        public bool IncludedOnReportWizard { get; set; }

        /// <summary>
        /// Gets the batch used for links.
        /// </summary>
        /// <value>
        ///     The index of the batch used for links.
        /// </value>
        public int LinkId { get; set; }

        /// <summary>
        /// Indicates that there has been a change in the report. This is usually due to a change of report name.
        /// </summary>
        [XmlIgnore]
        public int Modified
        {
            get { return _modified; }
            set
            {
                // Assigning the current value raises no event.
                if (_modified != value)
                {
                    _modified = value;
                    OnModifiedChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the report name.
        /// </summary>
        /// <value>
        ///     The name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the report id.
        /// </summary>
        /// <value>
        ///  The id of the report.
        /// </value>
        [XmlIgnore]
        public string Id { get; set; }

        /// <summary>
        /// Gets a value of true if the printed pages should be numbered; otherwise, false.
        /// </summary>
        public override bool NumberPages
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the number of pages in the report.
        /// </summary>
        /// <value>
        ///     The number of pages.
        /// </value>
        public override int PageCount
        {
            get { return Pages.Count; }
        }

        /// <summary>
        /// Gets or sets the collection of pages in this report.
        /// </summary>
        /// <value>
        ///  The collection of pages in this report.
        /// </value>
        public ReportPageCollection Pages { get; set; }

        /// <summary>
        /// Gets or sets the saved date of the report.
        /// </summary>
        /// <value>
        /// The saved date.
        /// </value>
        public DateTime SavedDate { get; set; }

        /// <summary>
        /// Gets or sets the state of the statistic grid tree.
        /// </summary>
        /// <value>
        /// The state of the statistic grid tree.
        /// </value>
        public string StatisticGridTreeState { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [use meta cache].
        /// </summary>
        /// <value>
        /// <c>true</c> if [use meta cache]; otherwise, <c>false</c>.
        /// </value>
        public bool UseMetaCache { get; set; }

        /// <summary>
        /// Gets or sets the view mode.
        /// </summary>
        /// <value>
        ///   The view mode.
        /// </value>
        [XmlIgnore]
        public ViewModes ViewMode { get; set; }

        /// <summary>
        /// Makes an exact copy of the current report.
        /// </summary>
        /// <returns>The copied report.</returns>
        public CustomReport Copy()
        {
            // Copies by serialising to memory and reading it back, so only what serialisation
            // keeps carries over.
            using (MemoryStream stream = SerialisationHelper.SerialiseToMemoryStream<CustomReport>(this))
            {
                CustomReport copy = SerialisationHelper.DeserialiseFromMemoryStream<CustomReport>(stream);

                // Batch objects and unit lists are reattached from this report afterwards. The
                // Batch references are shared between both reports, not duplicated, and this
                // relies on the copy having the same batch keys.
                foreach (KeyValuePair<int, ReportBatchInfo> pair in Batches)
                {
                    copy.Batches[pair.Key].Batch = pair.Value.Batch;
                    copy.Batches[pair.Key].ColumnUnits.AddRange(pair.Value.ColumnUnits);
                    copy.Batches[pair.Key].UnitId.AddRange(pair.Value.UnitId);
                }

                return copy;
            }
        }

        /// <summary>
        /// Adds a collect to the collect dictionary and returns an id which can be used to reference it.
        /// </summary>
        /// <param name="collect">The collect to add.</param>
        /// <returns>An id which can be used to reference the collect.</returns>
        public int AddCollect(CustomCollect collect)
        {
            // The next key is one above the largest key in use, so an empty dictionary gives 1.
            // Gaps left by removed collects are not refilled; for example, keys 1 and 3 give 4.
            int key = 0;
            foreach (KeyValuePair<int, CustomCollect> pair in Collects)
            {
                key = Math.Max(pair.Key, key);
            }
            key++;

            Collects.Add(key, collect);
            return key;
        }

        /// <summary>
        /// Adds the specified link.
        /// </summary>
        /// <param name="link">The link.</param>
        /// <returns></returns>
        public int AddLink(BaseLink link)
        {
            // An existing id is reused first by identity, then by IsSame equivalence, so an
            // equivalent link gets the key already in use rather than a second entry.
            int existing = GetIndexOfLink(link);
            if (existing == -1)
            {
                foreach (var pair in Links)
                {
                    if (pair.Value.IsSame(link))
                        return pair.Key;
                }

                // New ids come from the LinkId counter, kept above the keys already in Links.
                LinkId = Math.Max(LinkId, GetHighestLinkId());
                existing = GetNextLinkId();
                Links.Add(existing, link);
            }

            return existing;
        }

        /// <summary>
        /// Calculates the statistics.
        /// </summary>
        public void CalculateStatistics()
        {
            // Each batch gets a new statistics object rather than an update of the old one.
            foreach (ReportBatchInfo info in Batches.Values)
            {
                info.Statistics = info.Batch.NewStatistics();
                info.Statistics.Update(true);
            }
        }

        /// <summary>
        /// Clears the page cache.
        /// </summary>
        public void ClearPageCache()
        {
            foreach (ReportPage page in Pages)
            {
                page.ClearPageCache();
            }
        }

        /// <summary>
        /// Clears any collects which are no longer used.
        /// </summary>
        public void ClearUnusedCollects()
        {
            // Keys are collected first because the dictionary cannot be modified while it is being
            // enumerated.
            List<int> unusedIndexes = new List<int>();
            foreach (int key in Collects.Keys)
            {
                if (!UsesCollect(key))
                {
                    unusedIndexes.Add(key);
                }
            }

            foreach (int key in unusedIndexes)
            {
                // Dispose before removing, while the collect is still reachable by its key.
                Collects[key].Dispose();
                Collects.Remove(key);
            }
        }

        /// <summary>
        /// Clears any images in the image cache which are no longer used.
        /// </summary>
        public void ClearUnusedImages()
        {
            // Same two-step removal as ClearUnusedCollects, for the same reason.
            List<string> unusedKeys = new List<string>();
            foreach (string key in ImageCache.Keys)
            {
                if (!UsesImage(key))
                {
                    unusedKeys.Add(key);
                }
            }

            foreach (string key in unusedKeys)
            {
                ImageCache.Remove(key);
            }
        }

        /// <summary>
        /// Deletes the specified batch index.
        /// </summary>
        /// <param name="batchIndex">Index of the batch.</param>
        public void DeleteBatch(int batchIndex)
        {
            // Only page items are told. The entry in Batches itself is left in place.
            foreach (ReportPage page in Pages)
            {
                page.DeleteBatch(batchIndex);
            }
        }

        /// <summary>
        /// Deletes the specified link.
        /// </summary>
        /// <param name="link">The link.</param>
        public void DeleteLink(int link)
        {
            // Pages drop their references before the link entry is removed.
            foreach (ReportPage page in Pages)
            {
                page.DeleteLink(link);
            }

            Links.Remove(link);
        }

        /// <summary>
        /// Does the field exist.
        /// </summary>
        /// <param name="fieldName">Name of the field.</param>
        /// <returns>
        ///   <c>true</c> if [does field exist] [the specified field name]; otherwise, <c>false</c>.
        /// </returns>
        public bool DoesFieldExist(string fieldName)
        {
            return Fields.ContainsKey(fieldName);
        }

        /// <summary>
        /// Draws the page.
        /// </summary>
        /// <param name="pageNumber">The page number.</param>
        /// <param name="gr">The device.</param>
        public override void DrawPage(int pageNumber, IPDFRenderContext gr)
        {
            base.DrawPage(pageNumber, gr);
            DrawPage(pageNumber, gr, false, false, 0);
        }

        /// <summary>
        /// Draws the page.
        /// </summary>
        /// <param name="pageNumber">The page number.</param>
        /// <param name="gr">The device.</param>
        /// <param name="drawSelection">if set to <c>true</c> [draw selection].</param>
        /// <param name="drawGrid">if set to <c>true</c> [draw grid].</param>
        /// <param name="gridSize">Size of the grid.</param>
        public void DrawPage(int pageNumber, OxyPlot.IPDFRenderContext gr, bool drawSelection, bool drawGrid, float gridSize)
        {
            base.DrawPage(pageNumber, gr);
            string currentCultureName = "";
            // if not populated use system default if not this request
            if (Locale != "" && Thread.CurrentThread.CurrentUICulture.Name != Locale)
            {
                // The current UI culture is remembered only when switching, so the restore below
                // runs only after a real switch. Only CurrentUICulture changes; formatting that
                // reads CurrentCulture, such as the DateTime ToString extension, is not affected.
                currentCultureName = Thread.CurrentThread.CurrentUICulture.Name;
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(Locale);
            }
            Pages[pageNumber].Draw(gr, drawSelection, drawGrid, gridSize);
            // if something happened need to revert to it can cause an debugger exception
            if (currentCultureName != "")
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(currentCultureName);
            }
        }

        /// <summary>
        /// Expands the report.
        /// </summary>
        public void ExpandReport()
        {
            // Each page is snapshotted once per output page it produces, and the snapshots are
            // rebuilt into the final page list. The loop ends only once RequiresNewPage returns
            // false for every page.
            List<byte[]> backupOfUnprintedPages = new List<byte[]>();

            int pageIndex;
            bool noExpand;
            do
            {
                pageIndex = 0;
                noExpand = true;

                // A pass walks every slot, and a slot set to null is finished. The outer loop
                // stops after a pass that finds only nulls.
                while (pageIndex < Pages.Count)
                {
                    if (Pages[pageIndex] != null)
                    {
                        noExpand = false;
                        // The snapshot is taken before ExpandToNewPage, so it holds the page as it
                        // stands for this output page.
                        backupOfUnprintedPages.Add(SerialisationHelper.SerialiseToByteArray(Pages[pageIndex]));

                        if (Pages[pageIndex].RequiresNewPage())
                        {
                            Pages[pageIndex].ExpandToNewPage();
                            // A repeating page stays at the same index and is expanded again in
                            // this pass; other pages wait for the next pass. For example, page A
                            // needing two outputs and page B needing one give A, A, B if A
                            // repeats, and A, B, A if it does not.
                            if (!Pages[pageIndex].ForcePageRepeat)
                            {
                                pageIndex++; // Ensure the next page isn't repeated
                            }
                        }
                        else
                        {
                            // A page with nothing more to print is disposed and its slot set to
                            // null. The slot is kept so indexes stay stable during the pass.
                            Pages[pageIndex].Dispose();
                            Pages[pageIndex] = null;
                            pageIndex++; // Ensure the next page isn't repeated
                        }
                    }
                    else
                    {
                        pageIndex++;
                    }
                }
            } while (!noExpand);

            // Old pages are cleared before the snapshots are restored in the order they were
            // taken.
            Pages.Clear();

            foreach (byte[] backup in backupOfUnprintedPages)
            {
                ReportPage page = SerialisationHelper.DeserialiseFromByteArray<ReportPage>(backup);
                page.ParentReport = this;
            }
        }

        /// <summary>
        /// Gets the calculations in this report.
        /// </summary>
        /// <returns>The calculations links.</returns>
        public Dictionary<int, CalculationLink> GetCalculations()
        {
            Dictionary<int, CalculationLink> calculation = new Dictionary<int, CalculationLink>();

            foreach (KeyValuePair<int, BaseLink> pair in Links)
            {
                CalculationLink calc = pair.Value as CalculationLink;
                if (calc != null)
                {
                    calculation.Add(pair.Key, calc);
                }
            }

            return calculation;
        }

        /// <summary>
        /// Gets the calculations names.
        /// </summary>
        /// <returns></returns>
        public List<string> GetCalculationsNames()
        {
            List<string> names = new List<string>();
            foreach (KeyValuePair<int, BaseLink> pair in Links)
            {
                CalculationLink calc = pair.Value as CalculationLink;
                if (calc != null)
                {
                    names.Add(calc.Name);
                }
            }

            return names;
        }

        /// <summary>
        /// Gets the name of the design of batch.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        public string GetDesignNameOfBatch(int id)
        {
            ReportBatchInfo batch;
            // Returns an empty string when the batch id is unknown.
            if (Batches.TryGetValue(id, out batch))
            {
                return batch.Description;
            }
            return "";
        }

        /// <summary>
        /// Gets the DateTime value of the specified field.
        /// </summary>
        /// <param name="fieldName">Name of the field.</param>
        /// <param name="value">The value.</param>
        /// <returns><c>true</c> if [field names found]; otherwise, <c>false</c>.</returns>
        public bool GetFieldDateTime(string fieldName, out DateTime value)
        {
            // value is the default DateTime when the field is missing.
            value = new DateTime();
            FieldValue fieldValue;
            if (Fields.TryGetValue(fieldName, out fieldValue))
            {
                // DateTime
                return fieldValue.GetDateTime(out value);
            }

            return false;
        }

        /// <summary>
        /// Gets the field initial values.
        /// </summary>
        public void GetFieldInitialValues()
        {
            foreach (ReportPage page in Pages)
            {
                page.GetFieldInitialValues();
            }
        }

        /// <summary>
        /// Gets the items with the specified field name.
        /// </summary>
        /// <param name="fieldName">Name of the field.</param>
        /// <param name="items">The items.</param>
        public void GetFieldNameItems(string fieldName, List<ReportItemBase> items)
        {
            foreach (ReportPage page in Pages)
            {
                page.GetFieldNameItems(fieldName, items);
            }
        }

        /// <summary>
        /// Gets all the field names used in this report.
        /// </summary>
        /// <param name="fields">The fields.</param>
        public void GetFieldNames(List<string> fields)
        {
            foreach (ReportPage page in Pages)
            {
                page.GetFieldNames(fields);
            }
        }

        /// <summary>
        /// Gets the FieldValue with the specified Field Name.
        /// </summary>
        /// <param name="fieldName">Name of the field.</param>
        /// <param name="value">The value.</param>
        /// <param name="unit">The unit.</param>
        /// <param name="decimalPoints">The decimal points.</param>
        /// <returns>
        ///   <c>true</c> if [field names found]; otherwise, <c>false</c>.
        /// </returns>
        public bool GetFieldNumber(string fieldName, out double value, out string unit, out int decimalPoints)
        {
            // Defaults when the field is missing are 0, an empty unit and -1 decimal points.
            value = 0;
            unit = "";
            decimalPoints = -1;

            FieldValue fieldValue;
            if (Fields.TryGetValue(fieldName, out fieldValue))
            {
                // Number
                return fieldValue.GetNumber(out value, out unit, out decimalPoints);
            }

            return false;
        }

        /// <returns>
        ///   <c>true</c> if [is non editable using field] [the specified field name]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsNonEditableUsingField(string fieldName)
        {
            bool found = false;
            foreach (ReportPage page in Pages)
            {
                foreach (ReportItemBase item in page.Items)
                {
                    // The break leaves only the inner loop. Later pages are still scanned, but the
                    // result stays true.
                    if (item.UsesFieldName(fieldName) && !item.Editable)
                    {
                        found = true;
                        break;
                    }
                }
            }

            return found;
        }

        /// <summary>
        /// Gets the value of the specified Field Name.
        /// </summary>
        /// <param name="fieldName">Name of the field.</param>
        /// <returns></returns>
        public string GetFieldValue(string fieldName)
        {
            FieldValue fieldValue;
            if (Fields.TryGetValue(fieldName, out fieldValue))
            {
                // This is the raw stored value; GetFieldText gives the formatted text.
                return fieldValue.Value;
            }

            return "";
        }

        /// <summary>
        /// Gets the text representation of the value of the specified Field Name.
        /// </summary>
        /// <param name="fieldName">Name of the field.</param>
        /// <returns></returns>
        public string GetFieldText(string fieldName)
        {
            FieldValue fieldValue;
            if (Fields.TryGetValue(fieldName, out fieldValue))
            {
                return fieldValue.GetText();
            }

            return "";
        }

        /// <summary>
        /// Gets the highest id of the batch links.
        /// </summary>
        public int GetHighestBatchId()
        {
            // Starts at 0, so an empty dictionary or only negative keys give 0.
            int highest = 0;
            foreach (int i in Batches.Keys)
            {
                highest = Math.Max(i, highest);
            }

            return highest;
        }

        /// <summary>
        /// Gets the highest id of the report links.
        /// </summary>
        public int GetHighestLinkId()
        {
            // Same as GetHighestBatchId: 0 when Links is empty.
            int highest = 0;
            foreach (int i in Links.Keys)
            {
                highest = Math.Max(i, highest);
            }

            return highest;
        }

        /// <summary>
        /// Gets the index of the batch.
        /// </summary>
        /// <param name="batch">The batch.</param>
        public int GetIndexOfBatch(Batch batch)
        {
            // Returns -1 when the batch is not in the report. With duplicates, the first key in
            // enumeration order wins.
            int index = -1;

            foreach (KeyValuePair<int, ReportBatchInfo> pair in Batches)
            {
                if (pair.Value.Batch == batch)
                {
                    index = pair.Key;
                    break;
                }
            }

            return index;
        }

        /// <summary>
        /// Gets the index of the link.
        /// </summary>
        /// <param name="link">The link.</param>
        /// <returns>
        /// The index of the link if found; otherwise, -1.
        /// </returns>
        public int GetIndexOfLink(BaseLink link)
        {
            foreach (KeyValuePair<int, BaseLink> pair in Links)
            {
                if (pair.Value == link)
                {
                    return pair.Key;
                }
            }

            // AddLink treats -1 as not found.
            return -1;
        }

        /// <summary>
        /// Gets if the paper page is portrait or landscape.
        /// </summary>
        /// <param name="page">The page.</param>
        /// <returns>true if landscape, false if portrait.</returns>
        public override bool GetLandscape(int page)
        {
            return Pages[page].PageOrientation == PageOrientations.Landscape;
        }

        /// <summary>
        /// Gets the link of the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        public BaseLink GetLink(int key)
        {
            BaseLink link;
            if (!Links.TryGetValue(key, out link))
            {
                // A missing key yields a fresh BaseLink rather than null, and that link is not
                // stored in Links.
                link = new BaseLink();
            }
            return link;
        }

        /// <summary>
        /// Gets the next batch id.
        /// </summary>
        /// <returns></returns>
        public int GetNextBatchId()
        {
            // Pre-increments, so on a new report the first id is 1. The counter does not look at
            // the keys in Batches.
            BatchId++;
            return BatchId;
        }

        /// <summary>
        /// Gets the next link id.
        /// </summary>
        public int GetNextLinkId()
        {
            LinkId++;
            return LinkId;
        }

        /// <summary>
        /// Gets the size of the page.
        /// </summary>
        /// <param name="page">The page.</param>
        /// <returns></returns>
        public override SizeF GetPageSize(int page)
        {
            return Pages[page].Size;
        }

        /// <summary>
        /// Gets the paper size.
        /// </summary>
        /// <param name="paperName">Name of the paper.</param>
        /// <param name="size">The size.</param>
        /// <param name="landscape">if set to <c>true</c> [landscape].</param>
        /// <param name="page">The page.</param>
        public override void GetPaperSize(ref string paperName, ref SizeF size, ref bool landscape, int page)
        {
            // Default pages leave the ref arguments untouched so the caller's paper applies. Other
            // page types report a custom size with this page's dimensions and orientation.
            if (Pages[page].PageType != PageTypes.Default)
            {
                paperName = "Custom";
                size.Width = Pages[page].Size.Width;
                size.Height = Pages[page].Size.Height;
                landscape = Pages[page].PageOrientation == PageOrientations.Landscape;
            }
        }

        /// <summary>
        /// Gets the sorted batches.
        /// </summary>
        /// <returns></returns>
        public List<KeyValuePair<int, ReportBatchInfo>> GetSortedBatches()
        {
            List<KeyValuePair<int, ReportBatchInfo>> sortedBatches = new List<KeyValuePair<int, ReportBatchInfo>>();
            foreach (KeyValuePair<int, ReportBatchInfo> pair in Batches)
            {
                sortedBatches.Add(pair);
            }

            // Sorted by Position. List.Sort is not stable, so batches with equal positions may
            // come back in any order.
            sortedBatches.Sort(new Comparison<KeyValuePair<int, ReportBatchInfo>>(SortByPosition));

            return sortedBatches;
        }

        /// <summary>
        /// Gets the name of a unique calculation.
        /// </summary>
        /// <returns>A unique calclation name.</returns>
        public string GetUniqueCalculationName(string prefix)
        {
            List<string> names = GetCalculationsNames();
            string name;
            // Numbering starts at 1 and uses invariant digits; for example, prefix Calc with Calc1
            // and Calc2 taken gives Calc3. Only names of calculation links count.
            int index = 1;
            do
            {
                name = string.Format("{0}{1}", prefix, index.ToString(CultureInfo.InvariantCulture));
                index++;
            } while (names.Contains(name));

            return name;
        }

        /// <summary>
        /// Gets a unique name of a field, given the passed prefix. The method checks if the field exists in this report and continues to add a number to the prefix until it finds a field name which doesn't exist.
        /// </summary>
        /// <param name="prefix">The prefix of the field name.</param>
        /// <returns>A string of a unique field name.</returns>
        public string GetUniqueFieldName(string prefix)
        {
            List<string> fieldNames = new List<string>();
            // Names come from items on the pages, not from the Fields dictionary.
            GetFieldNames(fieldNames);

            string name;
            int index = 1;
            do
            {
                name = string.Format("{0}{1}", prefix, index.ToString(CultureInfo.InvariantCulture));
                index++;
            } while (fieldNames.Contains(name));

            return name;
        }

        /// <summary>
        /// Determines whether report has a 2030 link.
        /// </summary>
        /// <returns></returns>
        public bool Has2030Link()
        {
            foreach (KeyValuePair<int, BaseLink> pair in Links)
            {
                // True for any calculation link that uses one of the four value-comparison
                // calculations.
                if ((pair.Value is CalculationLink) && ((pair.Value as CalculationLink).Calculation == LinkCalculations.ValuesAboveOf ||
                    (pair.Value as CalculationLink).Calculation == LinkCalculations.ValuesBelowOf ||
                    (pair.Value as CalculationLink).Calculation == LinkCalculations.ValuesBetweenOf ||
                    (pair.Value as CalculationLink).Calculation == LinkCalculations.ValuesEqualOf))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Removes any unused links.
        /// </summary>
        public void RemoveUnusedLinks()
        {
            // Unused keys are collected first, then removed through DeleteLink so pages drop their
            // references too.
            List<int> unusedLinks = new List<int>();

            foreach (KeyValuePair<int, BaseLink> pair in Links)
            {
                if (!UsesLink(pair.Key))
                {
                    unusedLinks.Add(pair.Key);
                }
            }

            foreach (int key in unusedLinks)
            {
                DeleteLink(key);
            }
        }

        /// <summary>
        /// Sets the name of the design of batch.
        /// </summary>
        /// <param name="batchIndex">Index of the batch.</param>
        /// <param name="value">The value.</param>
        public void SetDesignNameOfBatch(int batchIndex, string value)
        {
            ReportBatchInfo batch;
            if (Batches.TryGetValue(batchIndex, out batch))
            {
                batch.Description = value;
            }

            // Counted as a change even when batchIndex is not found.
            Modified++;
        }

        /// <summary>
        /// Sets the FieldValue to the specified string.
        /// </summary>
        /// <param name="fieldName">Name of the field.</param>
        /// <param name="value">The value.</param>
        public void SetFieldValue(string fieldName, string value)
        {
            // The indexer adds or replaces, and the whole FieldValue is swapped, so a field can
            // change its value type.
            Fields[fieldName] = new FieldValue(value);
            Modified++;
        }

        /// <summary>
        /// Sets the FieldValue to the specified string.
        /// </summary>
        /// <param name="fieldName">Name of the field.</param>
        /// <param name="value">The value.</param>
        public void SetFieldValue(string fieldName, double value, int decimalPoints, string unit)
        {
            Fields[fieldName] = new FieldValue(value, decimalPoints, unit);
            Modified++;
        }

        /// <summary>
        /// Sets the FieldValue to the specified string.
        /// </summary>
        /// <param name="fieldName">Name of the field.</param>
        /// <param name="value">The value.</param>
        public void SetFieldValue(string fieldName, DateTime value, FieldValueDateTimeType dateTimetype)
        {
            Fields[fieldName] = new FieldValue(value, dateTimetype);
            Modified++;
        }

        /// <summary>
        /// Sets up report fields for outputting.
        /// </summary>
        public override void SetupForOutput()
        {
            // The order matters here: pages update from the statistics objects that
            // CalculateStatistics has just created.
            CalculateStatistics();
            UpdateStatistics();
        }

        /// <summary>
        /// Swap a project to a different name and/or location.
        /// </summary>
        /// <param name="origProject">The original project.</param>
        /// <param name="newProject">The new project.</param>
        public void SwapProject(Project origProject, Project newProject)
        {
            foreach (ReportPage page in Pages)
            {
                page.SwapProject(origProject, newProject);
            }
        }

        /// <summary>
        /// Updates the links.
        /// </summary>
        public void UpdateLinks()
        {
            foreach (ReportPage page in Pages)
            {
                page.UpdateLinks();
            }
        }

        /// <summary>
        /// Updates the statistics.
        /// </summary>
        public void UpdateStatistics()
        {
            foreach (ReportPage page in Pages)
            {
                page.UpdateStatistics();
            }
        }

        /// <summary>
        /// Updates the statistics of the specified batch.
        /// </summary>
        /// <param name="batch">The batch.</param>
        public void UpdateStatistics(Batch batch)
        {
            // Only entries holding this batch get new statistics, but every page is updated
            // afterwards.
            foreach (ReportBatchInfo reportBatchInfo in Batches.Values)
            {
                if (reportBatchInfo.Batch == batch)
                {
                    reportBatchInfo.Statistics = reportBatchInfo.Batch.NewStatistics();
                    reportBatchInfo.Statistics.Update(true);
                }
            }

            foreach (ReportPage page in Pages)
            {
                page.UpdateStatistics();
            }
        }

        /// <summary>
        /// Determines whether the report uses the specified collect.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>
        ///   <c>true</c> if the report uses the specified collect; otherwise, <c>false</c>.
        /// </returns>
        public bool UsesCollect(int index)
        {
            foreach (ReportPage page in Pages)
            {
                if (page.UsesCollect(index))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether the report uses the specified image.
        /// </summary>
        /// <param name="image">The signature.</param>
        /// <returns>
        ///   <c>true</c> if the report uses the specified signature; otherwise, <c>false</c>.
        /// </returns>
        public bool UsesImage(string image)
        {
            foreach (ReportPage page in Pages)
            {
                if (page.UsesImage(image))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether this report uses the specified linkid.
        /// </summary>
        /// <param name="linkid">The linkid.</param>
        public bool UsesLink(int linkid)
        {
            foreach (ReportPage page in Pages)
            {
                if (page.UsesLink(linkid))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Managed cleanup runs only when disposing: images first, then each page, then the
            // page collection.
            if (disposing && ImageCache.Count > 0)
            {
                ImageCache.Clear();
            }

            if (disposing)
            {
                foreach (ReportPage page in Pages)
                {
                    page.Dispose();
                }
                Pages.Clear();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Raises the <see cref="E:ModifiedChanged" /> event.
        /// </summary>
        protected void OnModifiedChanged()
        {
            // Does nothing when there are no subscribers.
            if (ModifiedChanged != null)
            {
                ModifiedChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Sorts the batches by their position in the report.
        /// </summary>
        /// <param name="first">The first.</param>
        /// <param name="second">The second.</param>
        /// <returns></returns>
        private int SortByPosition(KeyValuePair<int, ReportBatchInfo> first, KeyValuePair<int, ReportBatchInfo> second)
        {
            return first.Value.Position.CompareTo(second.Value.Position);
        }
    }

    public static class CustomReportExtension
    {
        /// <summary>
        /// A String representation of the value with optionally only date part.
        /// </summary>
        /// <param name="value">DateTime value.</param>
        /// <param name="report">current class.</param>
        public static string ToString(this DateTime value, CustomReport report)
        {
            // ShowDateOnly gives the short date. Otherwise the value uses CurrentCulture
            // formatting, which the Locale switch of CurrentUICulture in DrawPage does not change.
            if (report.ShowDateOnly)
            {
                return DateTimeHelper.SafeToShortDateString(value);
            }
            else
            {
                return value.ToString(CultureInfo.CurrentCulture);
            }
        }
    }
}
