/*
 * Resolves page sizes for the report. Named paper types map to fixed width-by-height sizes in
 * millimetres, in portrait. Default resolves to the printer's page when printing to a printer, and
 * to a size based on the locale otherwise.
 */
using System.Globalization;
using System.Drawing;

namespace TalriZa.Model
{
    public static class PageTypesEnum
    {
        public static PageTypes GetLocalDefaultType()
        {
            try
            {
                // Metric regions get A4 and others get Letter. If the current region cannot be
                // read, A4 is used.
                return RegionInfo.CurrentRegion.IsMetric ? PageTypes.A4 : PageTypes.Letter;
            }
            catch
            {
                return PageTypes.A4;
            }
        }

        // Get the page size from the page types and the printers page size
        public static SizeF GetPageSize(PrintMethod method, SizeF printerPageSize, PageTypes pageType)
        {
            switch (pageType)
            {
                // Return the printers page size unless PDF is being used, then return default page size
                case PageTypes.Default:
                    // For any method other than Printer, Default recurses once with the locale
                    // type. That type is always A4 or Letter, so the recursion ends.
                    if (method == PrintMethod.Printer)
                        return printerPageSize;
                    return GetPageSize(method, printerPageSize, GetLocalDefaultType());
                case PageTypes.A5:
                    return new SizeF(148, 210);
                case PageTypes.A4:
                    return new SizeF(210, 297);
                case PageTypes.A3:
                    return new SizeF(297, 420);
                case PageTypes.A2:
                    return new SizeF(420, 594);
                case PageTypes.Executive:
                    return new SizeF(184, 267);
                case PageTypes.Legal:
                    return new SizeF(216, 356);
                case PageTypes.Letter:
                    return new SizeF(216, 279);
                case PageTypes.Tabloid:
                    return new SizeF(279, 432);
                default:
                    throw new System.Exception("Invalid Page Size");
            }
        }
    }
}
