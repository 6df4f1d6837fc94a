namespace TalriZa.Services.Gauges
{
}
