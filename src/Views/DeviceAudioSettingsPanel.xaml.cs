/*
 * Makes two audio values editable in place. Each value shows as a label, and clicking it swaps in
 * an edit box with keyboard focus. Leaving the box swaps the label back. Attenuation level and
 * hold time each use the same three handlers, independently of one another.
 */
using System.Windows.Controls;
using MaterialDesignThemes.Wpf;

namespace DigitalMicrophoneManager.Views
{
    /// <summary>
    /// DeviceAudioSettingsPanel.xaml の相互作用ロジック
    /// </summary>
    public partial class DeviceAudioSettingsPanel : UserControl
    {
        public DeviceAudioSettingsPanel()
        {
            InitializeComponent();

            AttenuationLevelLabel.MouseDown += (s,e) =>
            {
                // Hidden rather than Collapsed keeps the label's layout space, so swapping it with
                // the box does not shift neighboring elements.
                AttenuationLevelLabel.Visibility = System.Windows.Visibility.Hidden;
                AttenuationLevelTextBox.Visibility = System.Windows.Visibility.Visible;
                AttenuationLevelTextBox.Focus();
                // Marking the event handled stops the click from bubbling on to parent elements.
                e.Handled = true;
            };

            // Repeats the swap however focus reaches the box, so the label and box stay in
            // opposite states.
            AttenuationLevelTextBox.GotKeyboardFocus += (s, e) =>
            {
                AttenuationLevelLabel.Visibility = System.Windows.Visibility.Hidden;
                AttenuationLevelTextBox.Visibility = System.Windows.Visibility.Visible;
            };

            AttenuationLevelTextBox.LostKeyboardFocus += (s, e) =>
            {
                // Any focus loss, whether by Tab or by clicking elsewhere, restores the label
                // view; the box's text is left untouched here.
                AttenuationLevelLabel.Visibility = System.Windows.Visibility.Visible;
                AttenuationLevelTextBox.Visibility = System.Windows.Visibility.Hidden;
            };

            HoldTimeLabel.MouseDown += (s, e) =>
            {
                HoldTimeLabel.Visibility = System.Windows.Visibility.Hidden;
                HoldTimeTextBox.Visibility = System.Windows.Visibility.Visible;
                HoldTimeTextBox.Focus();
                e.Handled = true;
            };

            HoldTimeTextBox.GotKeyboardFocus += (s, e) =>
            {
                HoldTimeLabel.Visibility = System.Windows.Visibility.Hidden;
                HoldTimeTextBox.Visibility = System.Windows.Visibility.Visible;
            };

            HoldTimeTextBox.LostKeyboardFocus += (s, e) =>
            {
                HoldTimeLabel.Visibility = System.Windows.Visibility.Visible;
                HoldTimeTextBox.Visibility = System.Windows.Visibility.Hidden;
            };
        }
    }
}
