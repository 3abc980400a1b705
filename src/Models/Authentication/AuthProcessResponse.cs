/*
 * Holds a login result with the typed HttpResponse and the RestSharp IRestResponse for one
 * class-typed payload T.
 */
using DigitalMicrophoneManager.Models.Network;

using RestSharp;

namespace DigitalMicrophoneManager.Models.Authentication
{
    public class AuthProcessResponse <T>where T : class
    {
        public LoginResult Result { get; set; }
        public HttpResponse<T> HttpResponse { get; set; }
        public IRestResponse<T> RestResponse { get; set; }
    }
}
