namespace TalriZa.Droid
{
}
