/*
 * Three room types numbered 0 to 2: Dry, Live, Reverberant.
 */
namespace DigitalMicrophoneManager.Enums
{
    public enum RoomType
    {
        Dry,
        Live,
        Reverberant,
    }
}
