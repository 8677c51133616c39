namespace VelvaTo.Core
{
}
