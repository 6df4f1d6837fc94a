namespace TalriZa.Model
{
/// <summary>
/// Report to list all readings of a multi collect batch
/// </summary>
public class BatchMultiCollectSummaryReport<T> : BatchReport<T> where T : Batch
{
    /// <summary>
    /// Table rows per page are shared among the visible columns, so readings per page equals this
    /// value divided by the number of visible columns.
    /// </summary>
    private const int ReadingRows = 20;	    
    	
    /// <summary>
    /// Create batch reading report dynamically
    /// </summary>
    /// <param name="config">Report configuration</param>
    /// <param name="batch">batch to report contents</param>
    /// <param name="statistics">Batch statistics</param>
    public BatchMultiCollectSummaryReport(BatchReportConfig config, Batch batch, IBatchStatistics statistics) : base(config, batch, statistics)
    {
        // There is no current page until GenerateReport creates one, and AddCollect expects a page
        // to be open.
        this.CurrentPage = null;
    }

    /// <summary>
    /// Gets batch
    /// </summary>
    public Batch Batch
    {
        get { return Batches[0].Batch; }
    }

    /// <summary>
    /// Gets batch statistics
    /// </summary>
    public IBatchStatistics Statistics
    {
       get { return Batches[0].Statistics; }
    }

    /// <summary>
    /// Populate the current page with a multi collect image and its reading table
    /// </summary>
    /// <param name="startReading">First reading shown in the table</param>
    private void AddCollect(int startReading)
    {
        ReportItemMultiCollect ReadingsMulti = new ReportItemMultiCollect(CurrentPage);
        ReadingsMulti.BatchIndex = 0;
        ReadingsMulti.HorizontalAnchor = HorizontalAnchors.Stretch;
        ReadingsMulti.X = 10;
        ReadingsMulti.Y = 40;
        ReadingsMulti.Width = CurrentPage.Size.Width - 20;
        // The picture takes roughly the top half of the page, starting 40 units down to leave room
        // for the header.
        ReadingsMulti.Height = CurrentPage.Size.Height/2 - 30;

        // Create box over multicollect an help to image size
        ReportItemBox Box = new ReportItemBox(CurrentPage);
        Box.X = 10;
        Box.Y = 40;
        Box.Width = CurrentPage.Size.Width - 20;
        Box.Height = CurrentPage.Size.Height/2 - 30;
        Box.LineColor = XmlColor.FromRgb(200, 200, 200);

        ReportItemCollectReadingTable ReadingsTable = new ReportItemCollectReadingTable(CurrentPage);
        ReadingsTable.BatchIndex = 0;
        ReadingsTable.X = 10;
        // The table starts 10 units below the bottom of the picture, at 40 + (Height/2 - 30) + 10.
        ReadingsTable.Y = 50 + CurrentPage.Size.Height/2 -30;
        ReadingsTable.Width = CurrentPage.Size.Width - 20;
        ReadingsTable.Height = CurrentPage.Size.Height/2 - 40;
        ReadingsTable.Rows = ReadingRows;
        ReadingsTable.StartReading = startReading;
    }

    /// <summary>
    /// Generate report
    /// </summary>
    public override void GenerateReport()
    {
        // Create report if batch has multi collect data
        if (this.Batch.HasMultiCollect && Batch.VisibleColumnCount > 0)
	    {
            MultiCollect MultiCollect = this.Batch.MultiCollect;
		    // If there are more visible columns than ReadingRows, this comes to 0 and no pages are
		    // made. Example: 20 rows and 3 columns give 6 readings per page.
		    int rows = ReadingRows / Batch.VisibleColumnCount;
		    if (rows > 0)
		    {
			    int i = 0;
			    while (i < MultiCollect.TotalReadingCount)
			    {
				    // Create page and add to list
				    NewPage(); 
                    AddHeader();
				    this.AddCollect(i);

				    // The step must match how many readings the table fits on a page, or readings
				    // would be skipped or shown twice.
				    i += rows; 
			    }
                // Rezise report
                this.ExpandReport();
		    }
	    }
    }
}
}
