using FlexCel.Adapters;
using FlexCel.Core;
using FlexCel.Render;
using FlexCel.XlsAdapter;
using System.Drawing.Printing;
using System.IO.Compression;
using static FlexCel.Core.ExcelFile;

namespace FlexCel.Core
{
}
