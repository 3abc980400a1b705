/*
 * Code-behind for the grid settings panel, which only loads its layout.
 */
namespace DigitalMicrophoneManager.Views
{
	/// <summary>
	/// GridSettingsControl.xaml の相互作用ロジック
	/// </summary>
	public partial class GridSettingsControl
	{
		public GridSettingsControl()
		{
			InitializeComponent();
		}
	}
}
