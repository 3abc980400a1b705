// Stand-in for Prism 8's dialog abstractions (Prism.Services.Dialogs), written for this project.
// Touches no WPF type, so view models and tests on Linux can use them.
using Prism.Common;

namespace Prism.Services.Dialogs;

public interface IDialogService
{
    /// <summary>Shows the dialog registered under <paramref name="name"/> modally; <paramref name="callback"/> runs before this returns.</summary>
    void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback);
}

public interface IDialogParameters
{
    void Add(string key, object? value);

    T GetValue<T>(string key);
}

public class DialogParameters : ParametersBase, IDialogParameters
{
}

public interface IDialogResult
{
    IDialogParameters Parameters { get; }

    ButtonResult Result { get; }
}

public class DialogResult : IDialogResult
{
    public DialogResult()
    {
    }

    public DialogResult(ButtonResult result) => Result = result;

    public DialogResult(ButtonResult result, IDialogParameters parameters)
    {
        Result = result;
        Parameters = parameters;
    }

    public IDialogParameters Parameters { get; } = new DialogParameters();

    public ButtonResult Result { get; }
}

public enum ButtonResult
{
    None = 0,
    OK = 1,
    Cancel = 2,
    Abort = 3,
    Retry = 4,
    Ignore = 5,
    Yes = 6,
    No = 7,
}

/// <summary>Implemented by a dialog's view model.</summary>
public interface IDialogAware
{
    bool CanCloseDialog();

    void OnDialogClosed();

    void OnDialogOpened(IDialogParameters parameters);

    string Title { get; }

    /// <summary>Raised to close the dialog with a result.</summary>
    event Action<IDialogResult> RequestClose;
}
