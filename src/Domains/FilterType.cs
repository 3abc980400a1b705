/*
 * Five filter kinds with explicit values 0 to 4, from LPF to PEQ.
 */
namespace DigitalMicrophoneManager.Domains
{
    /// <summary>
    /// フィルタの種類
    /// </summary>
    public enum FilterType
    {
        LPF = 0,
        HPF = 1,
        LSH = 2,
        HSH = 3,
        PEQ = 4,
    }
}
