// Stand-in for Prism's ViewModelLocator (Prism.Mvvm), written for this project: the
// AutoWireViewModel attached property. Uses WPF.
using System.Windows;
using Prism.Ioc;

namespace Prism.Mvvm;

public static class ViewModelLocator
{
    public static readonly DependencyProperty AutoWireViewModelProperty = DependencyProperty.RegisterAttached(
        "AutoWireViewModel", typeof(bool?), typeof(ViewModelLocator), new PropertyMetadata(null, AutoWireViewModelChanged));

    public static bool? GetAutoWireViewModel(DependencyObject obj) => (bool?)obj.GetValue(AutoWireViewModelProperty);

    public static void SetAutoWireViewModel(DependencyObject obj, bool? value) => obj.SetValue(AutoWireViewModelProperty, value);

    /// <summary>Set to true: the view's DataContext becomes its view model, built by the container, at once.</summary>
    private static void AutoWireViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if ((bool?)e.NewValue != true || d is not FrameworkElement view) return;
        var viewModelType = ViewModelLocationProvider.ViewModelTypeFor(view.GetType());
        if (viewModelType != null) view.DataContext = ContainerLocator.Container.Resolve(viewModelType);
    }
}
