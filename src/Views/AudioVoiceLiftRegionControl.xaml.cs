/*
 * Code-behind for the voice-lift region panel, which only loads its XAML layout.
 */
namespace DigitalMicrophoneManager.Views
{
	/// <summary>
	/// AudioVoiceLiftRegionControl.xaml の相互作用ロジック
	/// </summary>
	public partial class AudioVoiceLiftRegionControl
	{
		public AudioVoiceLiftRegionControl()
		{
			InitializeComponent();
		}
	}
}
