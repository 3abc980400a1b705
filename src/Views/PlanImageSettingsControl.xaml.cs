/*
 * Code-behind for the floor-plan image settings panel, which only loads its XAML.
 */
namespace DigitalMicrophoneManager.Views
{
	/// <summary>
	/// PlanImageSettingsControl.xaml の相互作用ロジック
	/// </summary>
	public partial class PlanImageSettingsControl
	{
		public PlanImageSettingsControl()
		{
			InitializeComponent();
		}
	}
}
