namespace BrisaTec.Ccg
{
}
