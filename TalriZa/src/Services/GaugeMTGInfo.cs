/*
 * Plain property bag describing a transducer: serial, frequency, size, delay-line code, velocity
 * and probe type.
 */
namespace TalriZa.Services
{
    public class GaugeMTGInfo
    {
        public string TransducerSerial { get; set; }
        public string TransducerFrequency { get; set; }
        public string TransducerSize { get; set; }
        public string TransducerDelayLineCode { get; set; }
        public int Velocity { get; set; }
        public int ProbeType { get; set; }
    }
}
