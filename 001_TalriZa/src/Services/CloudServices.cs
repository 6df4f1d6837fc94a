using Google.Apis.Drive.v3.Data;
using Google.Apis.Drive.v3;

namespace TalriZa.Services
{
}
