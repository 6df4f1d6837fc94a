using Acr.UserDialogs;
using TalriZa.Model;
using TalriZa.Services;
using TalriZa.Services.Gauges;
using RtfDomParser;
using triaxis.BluetoothLE;

namespace TalriZa.Services.Gauges
{
}
