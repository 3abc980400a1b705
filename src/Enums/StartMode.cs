/*
 * Three ways to start: new project, open project, or connect device.
 */
namespace DigitalMicrophoneManager.Enums
{
    public enum StartMode
    { 
        CreateNewProject,
        OpenProject,
        ConnectDevice,
    }
}
