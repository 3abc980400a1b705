/*
 * Base for Prism dialog view models that counts open dialogs in a static field shared by every
 * instance. It mirrors whether any dialog is open into EditorStateModel.Instance.IsDialogOpening.
 * Opening forwards the parameters to DialogParameterReceiver, and closing disposes the view model.
 */
using DigitalMicrophoneManager.Models;
using Prism.Services.Dialogs;

namespace DigitalMicrophoneManager.ViewModels;

public class DmmDialogViewModelBase : ViewModelBase, IDialogAware
{
    private static int openDialogCount;
    public string Title { get; } = "";

    public bool CanCloseDialog() => true;

    public void OnDialogClosed()
    {
        if (EditorStateModel.Instance != null)
        {
            // The count only changes while EditorStateModel.Instance exists, and the flag clears
            // once the count reaches zero or below.
            openDialogCount--;
            if (openDialogCount <= 0)
            {
                EditorStateModel.Instance.IsDialogOpening.Value = false;
            }
        }

        Dispose();
    }

    public void OnDialogOpened(IDialogParameters parameters)
    {
        if (EditorStateModel.Instance != null)
        {
            openDialogCount++;
            EditorStateModel.Instance.IsDialogOpening.Value = true;
        }

        DialogParameterReceiver?.Invoke(parameters);
    }

    public void OnRequestClose(IDialogResult dialogResult)
    {
        RequestClose?.Invoke(dialogResult);
    }

    public event Action<IDialogResult>? RequestClose;
    internal Action<IDialogParameters>? DialogParameterReceiver;
}
