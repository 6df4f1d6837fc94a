// Replacement for the RtfDomParser library's API, written from its callers.
namespace RtfDomParser
{
    using System;

    /// <summary>
    /// Arguments of <see cref="ProgressEventHandler"/>; the delegate needs nothing more than the type.
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
    }
}
