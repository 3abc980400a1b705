/*
 * Data holder pairing a group number with a preset number.
 */
namespace DigitalMicrophoneManager.Models;

public class CameraPair
{
    public int Group { get; set; }
    public int Preset { get; set; }
}
