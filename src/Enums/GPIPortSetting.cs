/*
 * Four GPI port settings, from PowerSaveMode as 0 to CameraControl as 3.
 */
namespace DigitalMicrophoneManager.Enums
{
    public enum GPIPortSetting
    { 
        PowerSaveMode,
        Mute,
        Reboot,
        CameraControl,
    }
}
