// Replacement for the FlexCel (TMS) Excel API, written from its callers in TalriZa; files are written with NPOI.
using System;
using System.IO;
using FlexCel.Adapters;
using FlexCel.Core;

namespace FlexCel.XlsAdapter
{
    /// <summary>An ExcelFile that saves as an Office Open XML workbook (.xlsx), whatever the file name's extension.</summary>
    public class XlsFile : ExcelFile
    {
        readonly bool _allowOverwritingFiles;

        /// <summary>Call NewFile before using it. Save replaces an existing file only when allowOverwritingFiles is true.</summary>
        public XlsFile(bool allowOverwritingFiles)
        {
            _allowOverwritingFiles = allowOverwritingFiles;
        }

        public override void Save(string fileName)
        {
            if (fileName == null)
            {
                throw new ArgumentNullException(nameof(fileName));
            }
            if (SheetCount == 0)
            {
                throw new InvalidOperationException("No workbook is open: call NewFile first.");
            }
            using (FileStream output = new FileStream(fileName, _allowOverwritingFiles ? FileMode.Create : FileMode.CreateNew, FileAccess.Write))
            {
                XlsxWriter.Write(this, output);
            }
        }
    }
}
