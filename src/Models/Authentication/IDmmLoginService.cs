/*
 * Declares a service that runs a caller-supplied HTTP operation under authentication and returns
 * its response. One overload takes a parameterless delegate yielding HttpResponse<T>. The other
 * takes a delegate over TParam, plus that argument, yielding a RestSharp IRestResponse<T>; its
 * result comes back as the AuthProcessResponse<T> type nested in DmmLoginService. Both overloads
 * require T to be a reference type.
 */
using System;
using System.Threading.Tasks;
using DigitalMicrophoneManager.Models.Network;
using RestSharp;
using static DigitalMicrophoneManager.Models.Authentication.DmmLoginService;

namespace DigitalMicrophoneManager.Models.Authentication
{
    public interface IDmmLoginService
    {
        /// <summary>
        /// 認証を行い、処理を実行した結果を取得する
        /// </summary>
        /// <typeparam name="T">実行する処理の戻り値の型</typeparam>
        /// <param name="authProcess">実行する処理メソッド</param>
        /// <returns>処理の戻り値</returns>
        Task<HttpResponse<T>> ExecuteWithAuthentication<T>(Func<Task<HttpResponse<T>>> authProcess) where T : class;

        /// <summary>
        /// 認証を行い、処理を実行した結果を取得する
        /// </summary>
        /// <typeparam name="T">実行する処理の戻り値の型</typeparam>
        /// <param name="authProcess">実行する処理メソッド</param>
        /// <param name="param">実行する処理メソッドに渡す引数</param>
        /// <returns>処理の戻り値</returns>
        Task<AuthProcessResponse<T>> ExecuteWithAuthentication<T, TParam>(Func<TParam, Task<IRestResponse<T>>> authProcess, TParam param) where T : class;
    }
}
