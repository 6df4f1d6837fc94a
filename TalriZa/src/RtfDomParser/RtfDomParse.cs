using System.IO.Compression;

namespace RtfDomParser
{
    /// <summary>
    /// Members are declared out of numeric order; only the explicit values count, not their
    /// position.
    /// </summary>
    public enum DashStyle
    {
        Custom = 5,
        Dash = 1,
        DashDot = 3,
        DashDotDot = 4,
        Dot = 2,
        Solid = 0
    }

    public enum HeaderFooterStyle
    {
        AllPages,
        LeftPages,
        RightPages,
        FirstPage
    }

    public enum RTFAlignment
    {
        Left,
        Center,
        Right,
        Justify
    }

    public enum RTFObjectType
    {
        EMB,
        Link,
        AutLink,
        Sub,
        Pub,
        Icemb,
        Html,
        Ocx
    }

    /// <summary>
    /// Explicit values listed out of order: Macpict is 3, Pmmetafile 4, Wmetafile 5 and Dibitmap 6.
    /// </summary>
    public enum RTFPicType
    {
        Emfblip = 0,    // Windows enhanced metafile
        Pngblip = 1,    // Portable network graphics image
        Jpegblip = 2,   // JPEG image 
        Pmmetafile = 4, // OS/2 metafile
        Macpict = 3,    // Macintosh PICT 
        Dibitmap = 6,   // Windows device-independent bitmap
        Wmetafile = 5,  // Windows metafile 
        Wbitmap = 7     // Windows device-dependent bitmap
    }

    public enum RTFDomFieldMethod
    {
        None,
        Dirty,
        Edit,
        Lock,
        Priv
    }

    public enum RTFNodeType
    {
        /// <summary>
        /// Root node keyword (the only one with non-null Document property)
        /// </summary>
        Root,

        /// <summary>
        /// Control keyword
        /// </summary>
        Keyword,

        /// <summary>
        /// Extended control keyword
        /// </summary>
        ExtKeyword,

        /// <summary>
        /// Normal control symbol
        /// </summary>
        Control,

        /// <summary>
        /// Text data
        /// </summary>
        Text,

        /// <summary>
        /// Group node
        /// </summary>
        Group,

        /// <summary>
        /// Used as type to return by TokenType when there is no Token
        /// </summary>
        None // if Token == null then TokenType return None
    }

    /// <summary>
    /// Keyword to Text share values 1 to 4 with RTFNodeType, but the other members differ. A cast
    /// between the two enums is only meaningful for those four.
    /// </summary>
    public enum RTFTokenType
    {
        None,
        Keyword,
        ExtKeyword,
        Control,
        Text,
        Eof,
        GroupStart,
        GroupEnd
    }

    public enum RTFVerticalAlignment
    {
        Top,
        Middle,
        Bottom
    }

    /// <summary>
    /// Implicit values: Center 0, Far 1, Near 2, so the default is Center.
    /// </summary>
    public enum StringAlignment
    {
        Center,
        Far,
        Near,
    }


    public delegate void ProgressEventHandler(object sender, ProgressEventArgs args);

}
