/*
 * A base report whose virtual members return empty defaults (no pages, zero sizes, portrait, PDF
 * output) for subclasses to override. It also implements the dispose pattern with a finalizer.
 */
using System;
using OxyPlot;
using System.Drawing;

namespace TalriZa.Model
{
	public class Report : IDisposable
	{
		~Report()
		{
			// Passing false tells overrides of Dispose(bool) that this is the finalizer path, not
			// an explicit Dispose call.
			Dispose(false);
		}

		#region Properties
		public SizeF PrinterPageSize { get; set; } = new SizeF(0f, 0f);
		public virtual bool NumberPages => false;
		public virtual int PageCount => 0;
		public virtual PrintMethod PrintMethod => _printMethod;
		#endregion
		#region Variables
		private PrintMethod _printMethod = PrintMethod.PDF;
		#endregion
		#region Methods
		public void Dispose()
		{
			Dispose(true);
			// After an explicit Dispose the finalizer no longer runs.
			GC.SuppressFinalize(this);
		}
		public virtual void DrawPage(int pageNumber, IPDFRenderContext gr)
		{ }
		public virtual bool GetLandscape(int page)
		{
			return false;
		}
		public virtual SizeF GetPageSize(int page)
		{
			return new SizeF(0f, 0f);
		}
		/// <summary>
		/// By default the ref arguments come back unchanged, so callers keep the values they passed
		/// in.
		/// </summary>
		public virtual void GetPaperSize(ref string paperName, ref SizeF size, ref bool landscape, int page)
		{ }
		public virtual void SetupForOutput()
		{ }
		public virtual void SetupForPDF()
		{
			_printMethod = PrintMethod.PDF;
		}
		protected virtual void Dispose(bool disposing)
		{ }
		#endregion
	}
}
