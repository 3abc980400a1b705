/*
 * Six device colors numbered 0 to 5, as commented inline.
 */
namespace DigitalMicrophoneManager.Enums
{
    public enum DeviceColorType
    {
        Green, //0
        Yellow, //1
        Red, //2
        Pink, //3
        Blue, //4
        Cyan, //5
    }
    
}
