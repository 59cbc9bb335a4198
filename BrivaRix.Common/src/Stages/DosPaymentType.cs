/*
 * DOS payment kinds; DosUndo is zero, the default value.
 */
namespace BrivaRix.Common.Stages
{
    public enum DosPaymentType
    {
        DosUndo,
        DosBuyBack
    }
}
