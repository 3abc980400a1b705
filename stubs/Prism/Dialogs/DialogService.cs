// Stand-in for Prism 8's dialog service and dialog window (Prism.Services.Dialogs), written for
// this project. Uses WPF.
using System.ComponentModel;
using System.Windows;
using Prism.Ioc;
using Prism.Mvvm;

namespace Prism.Services.Dialogs;

/// <summary>The window a dialog is shown in.</summary>
public interface IDialogWindow
{
    object Content { get; set; }

    void Close();

    Window Owner { get; set; }

    void Show();

    bool? ShowDialog();

    object DataContext { get; set; }

    event RoutedEventHandler Loaded;

    event EventHandler Closed;

    event CancelEventHandler Closing;

    IDialogResult Result { get; set; }

    Style Style { get; set; }
}

/// <summary>The dialog window used when none is registered.</summary>
internal class DialogWindow : Window, IDialogWindow
{
    public IDialogResult Result { get; set; } = null!;
}

/// <summary>Attached to a dialog's view: the style of the window it is shown in.</summary>
public static class Dialog
{
    public static readonly DependencyProperty WindowStyleProperty =
        DependencyProperty.RegisterAttached("WindowStyle", typeof(Style), typeof(Dialog), new PropertyMetadata(null));

    public static Style? GetWindowStyle(DependencyObject obj) => (Style?)obj.GetValue(WindowStyleProperty);

    public static void SetWindowStyle(DependencyObject obj, Style? value) => obj.SetValue(WindowStyleProperty, value);
}

public class DialogService : IDialogService
{
    private readonly IContainerExtension _container;

    public DialogService(IContainerExtension container) => _container = container;

    public void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback)
    {
        var window = _container.IsRegistered(typeof(IDialogWindow))
            ? (IDialogWindow)_container.Resolve(typeof(IDialogWindow))
            : new DialogWindow();

        if (!_container.IsRegistered(typeof(object), name))
            throw new InvalidOperationException($"No dialog is registered under the name '{name}'.");
        // A resolved view that is not a FrameworkElement gives an InvalidOperationException in
        // this stub, where Prism throws a NullReferenceException.
        if (_container.Resolve(typeof(object), name) is not FrameworkElement content)
            throw new InvalidOperationException($"The dialog '{name}' is not a FrameworkElement.");
        if (ViewModelLocator.GetAutoWireViewModel(content) is null) ViewModelLocator.SetAutoWireViewModel(content, true);
        // A view model without IDialogAware gives an InvalidOperationException in this stub, where
        // Prism throws an ArgumentException.
        if (content.DataContext is not IDialogAware viewModel)
            throw new InvalidOperationException($"The view model of the dialog '{name}' does not implement IDialogAware.");

        window.Content = content;
        window.DataContext = viewModel;
        window.Owner ??= Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive && !ReferenceEquals(w, window))!;
        if (Dialog.GetWindowStyle(content) is { } style) window.Style = style;

        void RequestClose(IDialogResult result)
        {
            window.Result = result;
            window.Close();
        }

        void Loaded(object sender, RoutedEventArgs e)
        {
            window.Loaded -= Loaded;
            viewModel.RequestClose += RequestClose;
        }

        void Closing(object? sender, CancelEventArgs e)
        {
            if (!viewModel.CanCloseDialog()) e.Cancel = true;
        }

        void Closed(object? sender, EventArgs e)
        {
            window.Closed -= Closed;
            window.Closing -= Closing;
            viewModel.RequestClose -= RequestClose;
            viewModel.OnDialogClosed();
            callback?.Invoke(window.Result ?? new DialogResult());
            window.DataContext = null!;
            window.Content = null!;
        }

        window.Loaded += Loaded;
        window.Closing += Closing;
        window.Closed += Closed;
        viewModel.OnDialogOpened(parameters);
        window.ShowDialog();
    }
}
