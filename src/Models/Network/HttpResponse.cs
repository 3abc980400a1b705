/*
 * Carries an HTTP call's result code, JSON parse errors, parsed value and error reason, which
 * defaults to empty.
 */
using System.Collections.Generic;

namespace DigitalMicrophoneManager.Models.Network
{
    public class HttpResponse<T> where T : class
    {
        public HttpResponseResult Result { get; set; }
        public IEnumerable<System.Exception> JSONParseErrors { get; set; }
        public T Value { get; set; }
        public string ErrorReason { get; set; } = "";
    }
}
