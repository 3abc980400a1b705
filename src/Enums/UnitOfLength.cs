/*
 * Two length units: Millimeter is 0 and Feet is 1.
 */
namespace DigitalMicrophoneManager.Enums
{
    public enum UnitOfLength
    { 
        Millimeter,
        Feet,
    }
}
