/*
 * Three easy-mode EQ bands, ordered High, Mid, Low from 0.
 */
namespace DigitalMicrophoneManager.Enums
{
    public enum EQEasyType
    {
        High,
        Mid,
        Low,
    }
}
