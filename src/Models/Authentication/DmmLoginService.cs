/*
 * Runs device requests that may need a login, shows a login dialog when the device reports an
 * authentication error, and repeats the request once after a successful login. The two
 * ExecuteWithAuthentication overloads differ in how they detect that error: one reads an rcode
 * from a RestSharp response body, the other checks the Result of an HttpResponse wrapper.
 * ShowLoginDialog turns the callback-based ShowWithCallback into an awaitable result with a
 * TaskCompletionSource. On OK it sends the credentials, checks the reply with ConfirmAuth, and on
 * failure reopens the dialog with the same input and an error message until login succeeds or the
 * user cancels.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using DigitalMicrophoneManager.Models.Network;
using DigitalMicrophoneManager.Resources;
using Newtonsoft.Json.Linq;
using Prism.Ioc;
using Prism.Services.Dialogs;
using RestSharp;

namespace DigitalMicrophoneManager.Models.Authentication;

public class DmmLoginService : IDmmLoginService
{
    /// <summary>
    /// Supplies the login request and the device name and IP address shown in the dialog; when it
    /// is null, ShowWithCallback returns without opening anything.
    /// </summary>
    private IATNDDeviceNetworkService _networkService;

    public DmmLoginService(IATNDDeviceNetworkService n)
    {
        _networkService = n;
    }

    public async Task<AuthProcessResponse<T>> ExecuteWithAuthentication<T, TParam>(
        Func<TParam, Task<IRestResponse<T>>> authProcess, TParam param)
        where T : class
    {
        // A null process is never run; the caller gets Cancel with a synthetic BadRequest response
        // instead.
        if (authProcess == null)
        {
            return new AuthProcessResponse<T>
            {
                Result = LoginResult.Cancel,
                RestResponse = new RestResponse<T>
                    { StatusCode = HttpStatusCode.BadRequest, ResponseStatus = ResponseStatus.Error, ErrorMessage = "Process is null." }
            };
        }

        var result = await authProcess(param);

        // Only an AuthenticationError rcode leads to the login dialog; every other rcode,
        // including other errors, is reported as Success with the first response.
        switch (DmmHttpService.SpecifyHttpResponseResult(DmmHttpService.GetRcodeFromContent(result.Content)))
        {
            default:
                return new AuthProcessResponse<T>
                {
                    Result = LoginResult.Success,
                    RestResponse = result
                };
            case HttpResponseResult.AuthenticationError:
                break;
        }

        // The dialog is opened through the UI dispatcher, and the TaskCompletionSource carries its
        // result back to this method.
        TaskCompletionSource<LoginResult> login = new();

        await Application.Current.Dispatcher.Invoke(async () => { login.SetResult(await ShowLoginDialog()); });
        var response = new AuthProcessResponse<T>();
        response.Result = await login.Task;
        // The first (rejected) response is kept unless login succeeds, in which case it is
        // replaced by the single retry, whatever that retry returns.
        response.RestResponse = result;

        if (await login.Task == LoginResult.Success)
        {
            response.RestResponse = await authProcess(param);
        }

        return response;
    }

    public async Task<HttpResponse<T>> ExecuteWithAuthentication<T>(Func<Task<HttpResponse<T>>> authProcess)
        where T : class
    {

        if (authProcess == null)
        {
            return new HttpResponse<T>
            {
                Result = HttpResponseResult.ExecutionRefusedError,
                ErrorReason = "Process is null."
            };
        }

        var network = await authProcess();

        // Any result other than AuthenticationError is passed through unchanged without showing
        // the dialog.
        switch (network.Result)
        {
            default:
                return network;
            case HttpResponseResult.AuthenticationError:
                if (await ShowLoginDialog() == LoginResult.Success)
                {
                    network = await authProcess();
                }
                else
                {
                    // On cancel, the original response is returned with its AuthenticationError
                    // result and ErrorReason set to "Cancel".
                    network.ErrorReason = "Cancel";
                }
                
                return network;
        }
    }

    public async Task<HttpResponse<string>> SendLoginCommand(string uid, string pswd)
    {
        return await _networkService.HttpLoginAsync(uid, pswd);
    }

    /// <summary>
    /// The input and error parameters prefill the dialog, which lets ShowLoginDialog reopen it with
    /// the previous entry and a failure message.
    /// </summary>
    public void ShowWithCallback(Action<IDialogResult> callback,
        string inputUserId = "", string inputPswd = "", string errorMsg = "")
    {
        if (_networkService == null)
        {
            return;
        }

        // The message dialog is hidden while the login dialog is open and shown again in the close
        // callback, after the caller's callback has run.
        DmmMessageDialog.ChangeDialogVisibility(DmmDialogVisibility.Hide);
        var dialogService = ContainerLocator.Container.Resolve<IDialogService>();
        var dialogName = "LoginDialog";
        var dialogParams = new DialogParameters();
        dialogParams.Add("DeviceName", _networkService.Name.Value);
        dialogParams.Add("IpAddress", _networkService.IPAddress.Value.ToString());
        dialogParams.Add("InputPassword", inputPswd);
        dialogParams.Add("InputUserId", inputUserId);
        dialogParams.Add("ErrorMessage", errorMsg);

        dialogService.ShowDialog(dialogName, dialogParams, (result) =>
        {
            callback(result);
            DmmMessageDialog.ChangeDialogVisibility(DmmDialogVisibility.Show);
            // Focus is returned to the first application window only if at least one window
            // exists.
            if (Application.Current.Windows.Count==0)
            {
                return;
            }
            Application.Current.Windows[0].Focus();
        });
    }

    public static bool ConfirmAuth(HttpResponse<string> res)
    {
        // A reply with no body counts as not authenticated; otherwise the body is parsed as a JSON
        // object and login succeeds only when its auth field equals 1.
        if (res.Value == null)
        {
            return false;
        }

        dynamic json = JObject.Parse(res.Value);
        return json.auth == 1;
    }

    public static string ResultErrorMessage(HttpResponseResult ret)
    {
        // Results without a specific message, such as JSONDeserializeError, fall back to "Error".
        return ret switch
        {
            HttpResponseResult.AuthenticationError =>
                "Login Unsuccessful.\nThe username or password you entered is incorrect.",

            HttpResponseResult.SessionMaxOverError => "Unabled to Login.\nNumber of sessions exceeds maximum.",

            HttpResponseResult.NetworkError => "Network Error",

            _ => "Error"
        };
    }

    public virtual async Task<LoginResult> ShowLoginDialog(string userid = "", string password = "",
        string errorMessage = "")
    {
        // Example: a wrong password yields AuthenticationError, so ConfirmAuth fails and the
        // dialog reopens with the same user ID and password plus the "Login Unsuccessful" message;
        // each nested call settles its caller's task, so the outer await finishes only on success
        // or cancel.
        var tcs = new TaskCompletionSource<LoginResult>();

        ShowWithCallback(async (res) =>
        {
            // Entered values are read before the cancel check so that a retry can prefill them.
            var uid = res.Parameters.GetValue<string>("InputUserId");
            var pswd = res.Parameters.GetValue<string>("InputPassword");

            if (res.Result == ButtonResult.Cancel)
            {
                tcs.SetResult(LoginResult.Cancel);
                return;
            }

            HttpResponse<string> ret;
            // A JsonReaderException from the login request becomes a JSONDeserializeError result
            // with no Value, so ConfirmAuth fails and the dialog reopens with "Error".
            try { ret = await SendLoginCommand(uid, pswd); } catch (Newtonsoft.Json.JsonReaderException) { ret = new HttpResponse<string> { Result = HttpResponseResult.JSONDeserializeError }; }
            if (ConfirmAuth(ret))
            {
                tcs.SetResult(LoginResult.Success);
            }
            else
            {
                string message = "";
                message = ResultErrorMessage(ret.Result);

                tcs.SetResult(await ShowLoginDialog(uid, pswd, message));
            }
        }, userid, password, errorMessage);

        return await tcs.Task;
    }
}
