namespace BrisaTec.Ex
{
}
