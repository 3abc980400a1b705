/*
 * Header user control whose only code-level feature is a bindable visibility setting for its
 * project-name text box.
 */
using System.Windows;
using System.Windows.Controls;

namespace DigitalMicrophoneManager.Views
{
    /// <summary>
    /// Interaction logic for HeaderControl.xaml
    /// </summary>
    public partial class HeaderControl : UserControl
    {
        /// <summary>
        /// Registered with empty PropertyMetadata, so the default is Visibility.Visible (the enum's
        /// zero value) and no change callback runs.
        /// </summary>
        public static DependencyProperty ProjectNameTextBoxVisibilityProperty =
            DependencyProperty.Register(
            nameof(ProjectNameTextBoxVisibility),
            typeof(Visibility),
            typeof(HeaderControl),
            new PropertyMetadata()
        );

        public Visibility ProjectNameTextBoxVisibility
        {
            get => (Visibility)GetValue(ProjectNameTextBoxVisibilityProperty);
            set => SetValue(ProjectNameTextBoxVisibilityProperty, value);
        }

        public HeaderControl()
        {
            InitializeComponent();
        }
    }
}
