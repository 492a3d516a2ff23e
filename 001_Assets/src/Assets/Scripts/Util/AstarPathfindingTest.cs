namespace BrisaTec.Ex
{
    using BrisaTec;
}
