/*
 * Three filter groups: HPF and LPF share one, LSH and HSH another.
 */
namespace DigitalMicrophoneManager.Enums
{
    public enum EQFilterType
    {
        HPFOrLPF,
        LSHOrHSH,
        PEQ,
    }
}
