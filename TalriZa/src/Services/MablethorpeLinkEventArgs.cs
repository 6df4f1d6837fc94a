/*
 * Carries the slot and protocol of a link connect or disconnect. The comms classes compare the
 * slot with their own and ignore events for other slots.
 */
using TalriZa.Helpers;
using System;
using Xamarin.Forms;

namespace TalriZa.Services
{
    public class MablethorpeLinkEventArgs : EventArgs
    {
        public MablethorpeLinkEventArgs(byte slot, MablethorpeProtocols protocol)
        {
            Slot = slot;
            Protocol = protocol;
        }

        public MablethorpeProtocols Protocol { get; }
        public byte Slot { get; }
    }
}
