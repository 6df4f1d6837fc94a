/*
 * Previews a report template as a PDF and overlays editable fields on it. The preview is built
 * from a copy of the template that is switched to viewing mode, rendered into a temporary file,
 * and then scanned item by item to build the editable overlays. An edit is written back to the
 * template and then either triggers a full re-render or is applied to the copy with only the
 * overlays rebuilt. On activation, the preview is regenerated when none exists or when the
 * template's Modified value differs from the one recorded at the last render. On close, the
 * temporary PDF is deleted.
 */
namespace TalriZa.PageModels
{
    using Galtadex.Mobile;
    using Model;
    using MVVM;
    using Services;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing;
    using System.IO;
    using System.Threading.Tasks;

    /// <summary>
    /// Carries the values the page is opened with; Init reads only ReportTemplate from it.
    /// </summary>
    public class ReportTemplateViewerPageModelParameter
    {
        public ReportTemplateViewerPageModelParameter(Project project, string projectRelativePath, CustomReport reportTemplate, bool isNew)
        {
            this.Project = project;
            this.ProjectRelativePath = projectRelativePath;
            this.ReportTemplate = reportTemplate;
            this.IsNew = isNew;
        }
        public Project Project { get; }
        public string ProjectRelativePath { get; }
        public CustomReport ReportTemplate { get; }
        public bool IsNew { get; }
    }

    [SuppressMessage("Runtime", "RCS1118:Make local variable declaration const.", Justification = "<Pending>")]
    public class ReportPreviewPageModel : FreshBasePageModel<ReportTemplateViewerPageModelParameter>
    {
        /// <summary>
        /// The template that edits are written back to; it is shared with whatever passed it in.
        /// </summary>
        private CustomReport _template;
        /// <summary>
        /// Working copy that is rendered to PDF and read for the overlays' field values.
        /// </summary>
        private CustomReport _report;
        private IReportService _reportService;
        /// <summary>
        /// Snapshot of the template's Modified value that Activated compares against to decide
        /// whether the preview is stale.
        /// </summary>
        private int _lastModified;

        public ObservableCollectionFast<Editable> Editables { get; } = new ObservableCollectionFast<Editable>();

        public ReportPreviewPageModel(IReportService reportService)
        {
            this._reportService = reportService;
        }

        private int _pageCount;
        public int PageCount
        {
            get { return _pageCount; }
            set { if (_pageCount == value) return; _pageCount = value; RaisePropertyChanged(nameof(PageInfo)); RaisePropertyChanged(nameof(PageCount)); }
        }

        private int _selectedPage;
        public int SelectedPage
        {
            get { return _selectedPage; }
            set { if (_selectedPage == value) return; _selectedPage = value; RaisePropertyChanged(nameof(PageInfo)); RaisePropertyChanged(nameof(SelectedPage)); }
        }

        /// <summary>
        /// Shows the 1-based page position, so SelectedPage 2 with PageCount 5 gives "2 / 5". It is
        /// empty when SelectedPage is 0 or beyond the page count.
        /// </summary>
        public string PageInfo
        {
            get
            {
                if (SelectedPage > 0 && SelectedPage <= PageCount && PageCount > 0)
                    return $"{SelectedPage} / {PageCount}";
                return "";
            }
        }

        private string _pdfFilePath;
        public string PdfFilePath
        {
            get { return _pdfFilePath; }
            set { if (string.Equals(_pdfFilePath, value, StringComparison.Ordinal)) return; _pdfFilePath = value; RaisePropertyChanged(nameof(PdfFilePath)); }
        }

        /// <summary>
        /// Only stores the template here; the PDF is generated on the first Activated call, because
        /// PdfFilePath is still empty then.
        /// </summary>
        public override void Init(ReportTemplateViewerPageModelParameter parameter)
        {
            base.Init(parameter);
            _template = parameter.ReportTemplate;
        }

        /// <summary>
        /// Walks every page in order and each item on it, building one overlay per supported item
        /// with the value that the copy holds for its field. Text boxes with a format the switch
        /// does not cover, and items of other types, get no overlay. The whole list replaces
        /// Editables in a single Reset.
        /// </summary>
        private void BuildEditables()
        {
            var items = new System.Collections.Generic.List<Editable>();

            for (var pageNr = 0; pageNr < _report.Pages.Count; pageNr++)
            {
                foreach (var item in _report.Pages[pageNr].Items)
                {
                    // The overlay keeps the item's rectangle and page index so it can be placed
                    // over the rendered page.
                    var area = new RectangleF(item.Rectangle.X, item.Rectangle.Y, item.Rectangle.Width, item.Rectangle.Height);

                    Editable editable = null;

                    if (item is ReportItemTextBox textBox)
                    {
                        switch (textBox.Format)
                        {
                            case TextBoxFormats.Text:
                                editable = new EditableText(textBox.FieldName, pageNr, area, _report.GetFieldValue(textBox.FieldName), textBox.FontSize);
                                break;
                            case TextBoxFormats.MultiLineText:
                                editable = new EditableMultilineText(textBox.FieldName, pageNr, area, _report.GetFieldValue(textBox.FieldName), textBox.FontSize);
                                break;
                            case TextBoxFormats.Number:
                                editable = new EditableNumber(textBox.FieldName, pageNr, area, _report.GetFieldValue(textBox.FieldName), textBox.FontSize, "", textBox.DecimalPoints);
                                break;
                            case TextBoxFormats.DateAndTime:
                                editable = new EditableDateTime(textBox.FieldName, pageNr, area, _report.GetFieldValue(textBox.FieldName), textBox.FontSize);
                                break;
                            case TextBoxFormats.Date:
                                editable = new EditableDate(textBox.FieldName, pageNr, area, _report.GetFieldValue(textBox.FieldName), textBox.FontSize);
                                break;
                            case TextBoxFormats.Time:
                                editable = new EditableTime(textBox.FieldName, pageNr, area, _report.GetFieldValue(textBox.FieldName), textBox.FontSize);
                                break;
                            case TextBoxFormats.DropDown:
                                editable = new EditableDropDown(textBox.FieldName, pageNr, area, textBox.Options, _report.GetFieldValue(textBox.FieldName), textBox.FontSize);
                                break;
                            case TextBoxFormats.DropDownAndText:
                                editable = new EditableDropDownAndText(textBox.FieldName, pageNr, area, textBox.Options, _report.GetFieldValue(textBox.FieldName), textBox.FontSize);
                                break;
                        }
                    }

                    if (item is ReportItemCheckBox checkBox)
                    {
                        editable = new EditableCheckBox(checkBox.FieldName, pageNr, area, _report.GetFieldValue(checkBox.FieldName));
                    }

                    if (item is ReportItemRadioButton radioButton)
                    {
                        editable = new EditableRadioButton(radioButton.FieldName, pageNr, area, radioButton.Value, _report.GetFieldValue(radioButton.FieldName));
                    }

                    if (item is ReportItemChangeableImage changableImage)
                    {
                        editable = new EditableChangeableImage(changableImage.FieldName, pageNr, area, changableImage.HorizontalAlignment, changableImage.VerticalAlignment, _report.GetFieldValue(changableImage.FieldName));
                    }

                    if (editable != null)
                    {
                        // Each rebuilt overlay is wired to this page model, so any edit goes
                        // through Editable_ValueUpdated.
                        editable.ValueUpdated += Editable_ValueUpdated;
                        items.Add(editable);
                    }
                }
            }

            Editables.Reset(items);
        }

        private async Task GenereatePreviewPdf()
        {
            ShowBusy = true;
            // Copies the template on a worker thread and renders the copy, so viewing-mode changes
            // never touch the template itself.
            _report = await Task.Run(() => _template.Copy());
            _report.ViewMode = ViewModes.Viewing;
            // Records the template's Modified value at render time, so Activated can skip
            // re-rendering while it is unchanged.
            _lastModified = _template.Modified;

            // GetTempFileName creates a new empty file, which the report service then fills.
            var temporaryFile = Path.GetTempFileName();

            await _reportService.GenerateCustomReport(_report, temporaryFile);

            // The old path is kept so its file is deleted only after PdfFilePath points at the new
            // file.
            var pdfPath = PdfFilePath;

            PdfFilePath = temporaryFile;

            if (!string.IsNullOrEmpty(pdfPath) && File.Exists(pdfPath))
                File.Delete(pdfPath);

            // Overlays are rebuilt after rendering because they read field values from the fresh
            // copy.
            BuildEditables();

            ShowBusy = false;
        }

        /// <summary>
        /// Writes the edited value into the template and refreshes the snapshot, so the next
        /// Activated does not re-render for this change.
        /// </summary>
        private async void Editable_ValueUpdated(object sender, EventArgs e)
        {
            var editable = sender as Editable;

            if (editable != null)
            {
                editable.UpdateTemplate(_template);
                _lastModified = _template.Modified;

                // When IsNonEditableUsingField is true for this field, the template and a new PDF
                // are regenerated in full. Otherwise the same value is applied to the working copy
                // and only the overlays are rebuilt, leaving the current PDF in place.
                if (_template.IsNonEditableUsingField(editable.Name))
                {
                    await GenereatePreviewPdf();
                }
                else
                {
                    editable.UpdateTemplate(_report);
                    BuildEditables();
                }
            }
        }

        protected override async Task Activated()
        {
            await base.Activated();
            
            //If the file doesn't exist we need to create a preview pdf.
            //Or, the template was changed since the preview pdf was generated.
            if (string.IsNullOrEmpty(PdfFilePath) || _lastModified != _template.Modified)
                await GenereatePreviewPdf();
        }

        /// <summary>
        /// Clears PdfFilePath before deleting its file, then lets the base class finish closing.
        /// </summary>
        protected override async Task Closed()
        {
            var pdfPath = PdfFilePath;

            PdfFilePath = null;

            if (!string.IsNullOrEmpty(pdfPath) && File.Exists(pdfPath))
                File.Delete(pdfPath);

            await base.Closed();
        }
    }
}
