/*
 * Text style bit flags; combine with bitwise OR, e.g. Bold | Italic = 3.
 */
using System;

namespace TalriZa
{
    [Flags]
    public enum FontStyle { Bold = 1, Italic = 2, Regular = 4, Strikeout = 8, Underline = 16 }
}
