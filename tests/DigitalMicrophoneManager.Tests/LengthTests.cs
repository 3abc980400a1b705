/*
 * Checks that a feet entry is held as millimetres rounded to ten and reads back in either unit.
 */
using DigitalMicrophoneManager.Domains;
using DigitalMicrophoneManager.Enums;

namespace DigitalMicrophoneManager.Tests;

public class LengthTests
{
    [Fact]
    public void FeetInputIsStoredAsMillimetresRoundedToTenAndShownBackInFeet()
    {
        var height = Length.FromString("8.5", UnitOfLength.Feet);

        // 8.5 ft is 2590.8 mm, which rounds to 2590.
        Assert.Equal(2590, height.Mm);
        Assert.Equal("8.5", height.ToString(UnitOfLength.Feet));
        Assert.Equal("2590", height.ToString(UnitOfLength.Millimeter));
    }
}
