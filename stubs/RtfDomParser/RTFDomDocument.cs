// Replacement for the RtfDomParser library's API, written from its callers.
namespace RtfDomParser
{
    using System.Collections.Generic;
    using System.Drawing;
    using System.Text;

    /// <summary>
    /// The root of the DOM: its children are paragraphs, whose children are text runs and line breaks.
    /// </summary>
    public class RTFDomDocument : RTFDomElement
    {
        // Windows-1252 characters for bytes 0x80-0x9F; other bytes map to the same code point.
        private const string Cp1252High = "\u20AC\u0081\u201A\u0192\u201E\u2026\u2020\u2021\u02C6\u2030\u0160\u2039\u0152\u008D\u017D\u008F"
            + "\u0090\u2018\u2019\u201C\u201D\u2022\u2013\u2014\u02DC\u2122\u0161\u203A\u0153\u009D\u017E\u0178";

        // Destinations without \* whose content is never document text.
        private static readonly HashSet<string> SkippedDestinations = new HashSet<string>
        {
            "fonttbl", "stylesheet", "info", "filetbl", "revtbl", "listtable", "listoverridetable", "pict", "object",
            "header", "headerl", "headerr", "headerf", "footer", "footerl", "footerr", "footerf", "footnote",
        };

        private static readonly Dictionary<string, string> KeywordText = new Dictionary<string, string>
        {
            { "tab", "\t" }, { "cell", "\t" }, { "emdash", "\u2014" }, { "endash", "\u2013" }, { "bullet", "\u2022" },
            { "lquote", "\u2018" }, { "rquote", "\u2019" }, { "ldblquote", "\u201C" }, { "rdblquote", "\u201D" },
            { "emspace", " " }, { "enspace", " " }, { "qmspace", " " },
        };

        private readonly StringBuilder _pending = new StringBuilder();
        private RTFTextFormat _pendingFormat;
        private RTFDomParagraph _paragraph;

        /// <summary>
        /// Replaces the content with the parsed RTF; null or empty text gives an empty document.
        /// </summary>
        public void LoadRTFText(string rtf)
        {
            Elements.Clear();
            _pending.Clear();
            _paragraph = null;
            var lexer = new RTFLexer(rtf);
            var stack = new Stack<State>();
            var state = new State();
            var colors = new List<Color?>();
            int red = 0, green = 0, blue = 0;
            bool colorSet = false;
            int fallback = 0;
            RTFToken token;
            while ((token = lexer.Next()).Type != RTFTokenType.Eof)
            {
                if (token.Type == RTFTokenType.GroupStart)
                {
                    stack.Push(state);
                    state = state.Clone();
                    fallback = 0;
                    continue;
                }

                if (token.Type == RTFTokenType.GroupEnd)
                {
                    state = stack.Count > 0 ? stack.Pop() : state;
                    fallback = 0;
                    continue;
                }

                if (state.Skip)
                {
                    continue;
                }

                if (state.ColorTable)
                {
                    // Entries are \redN\greenN\blueN ended by ';'; an entry with no colour is "auto".
                    switch (token.Type == RTFTokenType.Keyword ? token.Key : null)
                    {
                        case "red": red = token.Param; colorSet = true; break;
                        case "green": green = token.Param; colorSet = true; break;
                        case "blue": blue = token.Param; colorSet = true; break;
                    }

                    if (token.Type == RTFTokenType.Text)
                    {
                        foreach (char c in token.Key)
                        {
                            if (c == ';')
                            {
                                colors.Add(colorSet ? Color.FromArgb(red & 255, green & 255, blue & 255) : (Color?)null);
                                red = green = blue = 0;
                                colorSet = false;
                            }
                        }
                    }

                    continue;
                }

                if (token.Type == RTFTokenType.Text)
                {
                    // Characters after \uN stand in for readers without Unicode and are skipped.
                    int skip = System.Math.Min(fallback, token.Key.Length);
                    fallback -= skip;
                    AddText(token.Key.Substring(skip), state, colors);
                    continue;
                }

                if (fallback > 0)
                {
                    // A control word or symbol (including \'hh) counts as one fallback character.
                    fallback--;
                    continue;
                }

                if (token.Type == RTFTokenType.ExtKeyword)
                {
                    // {\* ...} destinations are optional and not understood here.
                    state.Skip = true;
                    continue;
                }

                if (token.Type == RTFTokenType.Control)
                {
                    switch (token.Key)
                    {
                        case "'":
                            if (token.HasParam)
                            {
                                AddText(Decode(token.Param), state, colors);
                            }

                            break;
                        case "\\":
                        case "{":
                        case "}":
                            AddText(token.Key, state, colors);
                            break;
                        case "~":
                            AddText("\u00A0", state, colors);
                            break;
                        case "_":
                            AddText("\u2011", state, colors);
                            break;
                    }

                    continue;
                }

                bool on = !token.HasParam || token.Param != 0;
                switch (token.Key)
                {
                    case "colortbl": state.ColorTable = true; colors.Clear(); break;
                    // \row, like \par, only ends a paragraph here, and \cell becomes a tab through
                    // KeywordText, so tables come out as tab-separated paragraphs in this stub,
                    // unlike the RtfDomParser library, which builds table, row and cell elements
                    // (RTFDomTable and its children).
                    case "par": case "sect": case "page": case "row": EndParagraph(state); break;
                    case "line": AddElement(new RTFDomLineBreak(), state); break;
                    // Only bold, hidden text, font size and colour reach the text format in this
                    // stub; italic, underline and the font face are dropped, unlike the library,
                    // whose RTFTextFormat also carries them.
                    case "b": state.Bold = on; break;
                    case "v": state.Hidden = on; break;
                    case "fs": state.FontSize = token.HasParam ? token.Param / 2f : 12; break;
                    case "cf": state.Color = token.Param; break;
                    case "plain": state.Bold = false; state.Hidden = false; state.FontSize = 12; state.Color = 0; break;
                    case "pard": state.Align = RTFAlignment.Left; break;
                    case "ql": state.Align = RTFAlignment.Left; break;
                    case "qc": state.Align = RTFAlignment.Center; break;
                    case "qr": state.Align = RTFAlignment.Right; break;
                    case "qj": state.Align = RTFAlignment.Justify; break;
                    case "uc": state.UnicodeSkip = System.Math.Max(0, token.Param); break;
                    case "u":
                        AddText(((char)(token.Param < 0 ? token.Param + 65536 : token.Param)).ToString(), state, colors);
                        fallback = state.UnicodeSkip;
                        break;
                    default:
                        // Pictures, embedded objects, headers, footers and footnotes are thrown
                        // away whole in this stub, whereas the RtfDomParser library turns them
                        // into DOM elements such as RTFDomImage, RTFDomObject and RTFDomHeader.
                        if (SkippedDestinations.Contains(token.Key))
                        {
                            state.Skip = true;
                        }
                        else if (KeywordText.TryGetValue(token.Key, out var text))
                        {
                            AddText(text, state, colors);
                        }

                        break;
                }
            }

            Flush();
            _paragraph = null;
        }

        private static string Decode(int b)
        {
            return (b >= 0x80 && b <= 0x9F ? Cp1252High[b - 0x80] : (char)b).ToString();
        }

        private RTFDomParagraph CurrentParagraph(State state)
        {
            if (_paragraph == null)
            {
                _paragraph = new RTFDomParagraph();
                Elements.Add(_paragraph);
            }

            // The paragraph takes the alignment in effect at its latest content or its end.
            _paragraph.Format.Align = state.Align;
            return _paragraph;
        }

        private void AddText(string text, State state, List<Color?> colors)
        {
            if (text.Length == 0)
            {
                return;
            }

            var format = new RTFTextFormat
            {
                Bold = state.Bold,
                FontSize = state.FontSize,
                Hidden = state.Hidden,
                TextColor = state.Color >= 0 && state.Color < colors.Count && colors[state.Color].HasValue ? colors[state.Color].Value : Color.Black,
            };
            CurrentParagraph(state);
            if (_pending.Length > 0 && !_pendingFormat.SameAs(format))
            {
                Flush();
            }

            _pendingFormat = format;
            _pending.Append(text);
        }

        private void AddElement(RTFDomElement element, State state)
        {
            Flush();
            CurrentParagraph(state).Elements.Add(element);
        }

        private void EndParagraph(State state)
        {
            Flush();
            CurrentParagraph(state);
            _paragraph = null;
        }

        private void Flush()
        {
            if (_pending.Length > 0)
            {
                _paragraph.Elements.Add(new RTFDomText { Text = _pending.ToString(), Format = _pendingFormat });
                _pending.Clear();
            }
        }

        /// <summary>
        /// Group-scoped parser state: saved at '{' and restored at '}'.
        /// </summary>
        private sealed class State
        {
            public bool Skip;
            public bool ColorTable;
            public bool Bold;
            public bool Hidden;
            public float FontSize = 12;
            public int Color;
            public int UnicodeSkip = 1;
            public RTFAlignment Align = RTFAlignment.Left;

            public State Clone()
            {
                return (State)MemberwiseClone();
            }
        }
    }
}
