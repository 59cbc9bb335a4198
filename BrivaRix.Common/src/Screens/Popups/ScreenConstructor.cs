/*
 * Flags: SelfCreatedCM 1 and SharedCM 2 combine into Both, value 3.
 */
namespace BrivaRix.Common.Screens
{
    [System.Flags]
    public enum ScreenConstructor
    {
        SelfCreatedCM = 1,
        SharedCM = 2,
        Both = SelfCreatedCM | SharedCM
    }
}
