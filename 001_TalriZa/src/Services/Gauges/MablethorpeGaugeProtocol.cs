using Acr.UserDialogs;
using Android.Content;
using TalriZa.Model;
using TalriZa.Services;
using TalriZa.Services.Gauges;
using RtfDomParser;
using SQLite;
using System.IO.Ports;
using triaxis.BluetoothLE;
using static Android.Resource;
using static TalriZa.Helpers.DebugHelper;

namespace TalriZa.Services.Gauges
{
}
