using Acr.UserDialogs;
using TalriZa.Model;
using Newtonsoft.Json;

namespace TalriZa.Services
{
    /// <summary>
    /// Byte-backed with explicit values 0 to 4, so each mode converts to one byte without loss;
    /// keep the numbers fixed.
    /// </summary>
    public enum GaugeMTGMeasurementMode : byte
    {
        ModePE = 0,      //Pulse Echo (Phase Coherent)
        ModeEE = 1,      //Interface Echo (Phase Coherent)
        ModeVelocity = 2,      //Known Thickness
        ModeIE = 3,      //Interface Echo to Echo (NonPhase Coherent)
        ModePlas = 4       //Plastic/Glass Compensation
    }
}
