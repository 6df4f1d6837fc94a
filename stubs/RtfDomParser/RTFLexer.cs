// Replacement for the RtfDomParser library's API, written from its callers.
namespace RtfDomParser
{
    /// <summary>
    /// One RTF token: a group brace, a control word (Key plus optional Param), a control symbol
    /// (Key is the symbol; for \'hh Param is the byte), the \* marker (ExtKeyword) or a text run.
    /// </summary>
    internal sealed class RTFToken
    {
        public RTFTokenType Type;
        public string Key;
        public bool HasParam;
        public int Param;
    }

    /// <summary>
    /// Splits RTF text into tokens. Raw CR/LF are not content in RTF and are dropped here.
    /// </summary>
    internal sealed class RTFLexer
    {
        private readonly string _rtf;
        private int _pos;

        public RTFLexer(string rtf)
        {
            _rtf = rtf ?? string.Empty;
        }

        public RTFToken Next()
        {
            while (_pos < _rtf.Length && (_rtf[_pos] == '\r' || _rtf[_pos] == '\n'))
            {
                _pos++;
            }

            if (_pos >= _rtf.Length)
            {
                return new RTFToken { Type = RTFTokenType.Eof };
            }

            char c = _rtf[_pos];
            switch (c)
            {
                case '{':
                    _pos++;
                    return new RTFToken { Type = RTFTokenType.GroupStart };
                case '}':
                    _pos++;
                    return new RTFToken { Type = RTFTokenType.GroupEnd };
                case '\\':
                    return ReadControl();
            }

            int start = _pos;
            while (_pos < _rtf.Length && "\\{}\r\n".IndexOf(_rtf[_pos]) < 0)
            {
                _pos++;
            }

            return new RTFToken { Type = RTFTokenType.Text, Key = _rtf.Substring(start, _pos - start) };
        }

        private RTFToken ReadControl()
        {
            _pos++;
            if (_pos >= _rtf.Length)
            {
                return new RTFToken { Type = RTFTokenType.Eof };
            }

            char c = _rtf[_pos];
            if (!IsLetter(c))
            {
                _pos++;
                if (c == '*')
                {
                    return new RTFToken { Type = RTFTokenType.ExtKeyword, Key = "*" };
                }

                if (c == '\r' || c == '\n')
                {
                    // A backslash before a line end is the same as \par.
                    return new RTFToken { Type = RTFTokenType.Keyword, Key = "par" };
                }

                var symbol = new RTFToken { Type = RTFTokenType.Control, Key = c.ToString() };
                if (c == '\'')
                {
                    int hi = HexValue(_pos), lo = HexValue(_pos + 1);
                    if (hi >= 0 && lo >= 0)
                    {
                        symbol.HasParam = true;
                        symbol.Param = (hi * 16) + lo;
                        _pos += 2;
                    }
                }

                return symbol;
            }

            int start = _pos;
            while (_pos < _rtf.Length && IsLetter(_rtf[_pos]))
            {
                _pos++;
            }

            var word = new RTFToken { Type = RTFTokenType.Keyword, Key = _rtf.Substring(start, _pos - start) };
            bool negative = _pos < _rtf.Length && _rtf[_pos] == '-' && _pos + 1 < _rtf.Length && char.IsAsciiDigit(_rtf[_pos + 1]);
            if (negative)
            {
                _pos++;
            }

            long value = 0;
            while (_pos < _rtf.Length && char.IsAsciiDigit(_rtf[_pos]))
            {
                word.HasParam = true;
                value = System.Math.Min((value * 10) + (_rtf[_pos] - '0'), int.MaxValue);
                _pos++;
            }

            word.Param = (int)(negative ? -value : value);
            if (_pos < _rtf.Length && _rtf[_pos] == ' ')
            {
                // The space ending a control word is part of it.
                _pos++;
            }

            if (word.Key == "bin" && word.Param > 0)
            {
                // \binN is followed by N raw bytes, never content.
                _pos = (int)System.Math.Min((long)_pos + word.Param, _rtf.Length);
            }

            return word;
        }

        private int HexValue(int index)
        {
            return index < _rtf.Length && char.IsAsciiHexDigit(_rtf[index]) ? System.Convert.ToInt32(_rtf[index].ToString(), 16) : -1;
        }

        private static bool IsLetter(char c)
        {
            return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z');
        }
    }
}
