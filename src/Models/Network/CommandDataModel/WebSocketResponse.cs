/*
 * Turns one device reply string into a result code, an error text and, on success, a parameters
 * object of type T. The parsing constructor walks the JSON in a fixed order: "type" must be
 * "answer", then "response" must be "ok", then "parameters" is read. The private helpers record
 * any failure directly in Result and ErrorReason, so the constructor simply returns when a helper
 * reports one. The parameterless constructor marks NetworkError.
 */
using DigitalMicrophoneManager.Models.Network.CommandDataModel;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace DigitalMicrophoneManager.Models.Network.CommandDataModel;

/// <summary>
/// WebSocketから送られてくるレスポンスを格納するクラス
/// </summary>
public class WebSocketResponse<T> where T : class, IDmmWebSocketResponseParams
{
    /// <summary>
    /// レスポンスの結果
    /// </summary>
    public WebSocketResponseResult Result { get; set; }

    /// <summary>
    /// エラー理由
    /// </summary>
    public string ErrorReason { get; set; } = "";

    /// <summary>
    /// レスポンスのパラメータ
    /// </summary>
    public T? Parameters { get; set; }

    /// <summary>
    /// コンストラクタ(レスポンスをパースする)
    /// </summary>
    /// <param name="responseString"></param>
    public WebSocketResponse(string responseString, DmmWebSocketCommandType commandType, WebSocketResponseResult fixedResult = WebSocketResponseResult.Undefined)
    {
        // A caller-supplied result skips parsing entirely: responseString is ignored and
        // Parameters stays null.
        if (fixedResult != WebSocketResponseResult.Undefined)
        {
            Result = fixedResult;
            return;
        }

        try
        {
            // A JSON syntax error, or a top-level value that is not an object, throws a
            // JsonException that is handled by the catch below.
            JObject obj = JObject.Parse(responseString);
            // A null here means the helper has already set Result and ErrorReason.
            var type = TryGetStringValue(obj, "type");
            if (type is null)
            {
                return;
            }

            if (type != "answer")
            {
                ErrorReason = $@"Invalid response. (Response is not an answer)";
                Result = WebSocketResponseResult.JSONBodyParseFailed;
                return;
            }

            var response = TryGetStringValue(obj, "response");
            if (response is null)
            {
                return;
            }

            if (response != "ok")
            {
                // For example, {"type":"answer","response":"ng","errorcode":5} sets Result to
                // (WebSocketResponseResult)5. The device's code is cast without checking that it
                // is a defined enum value, and Parameters stays null.
                var (errorCode, errorCodeFind) = TryGetIntValue(obj, "errorcode");
                if (!errorCodeFind)
                {
                    return;
                }

                ErrorReason = "Error reported from device.";
                Result = (WebSocketResponseResult)errorCode;
                return;
            }

            // Reached only when "response" is "ok". This success path never assigns Result, so
            // Result keeps the default value of WebSocketResponseResult.
            var parameters = TryGetResponseParams(obj, commandType);

            Parameters = parameters;

        }
        catch (Newtonsoft.Json.JsonException)
        {
            // Catches both malformed text and a "parameters" object that cannot be bound to T.
            ErrorReason = string.Empty;
            Result = WebSocketResponseResult.JSONParameterParseFailed;
        }
    }

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public WebSocketResponse()
    {
        // Used when no reply was received, so there is nothing to parse.
        Result = WebSocketResponseResult.NetworkError;
    }

    /// <summary>
    /// paramsから指定したキーの文字列値を読み取る。
    /// </summary>
    /// <param name="obj">指定したオブジェクト</param>
    /// <param name="key">キー名</param>
    /// <returns>取得した文字列値、取得に失敗したらnull</returns>
    private string? TryGetStringValue(JObject obj, string key)
    {
        var element = obj[key];
        if (element is null)
        {
            ErrorReason = $@"""{key}"" field not found.";
            Result = WebSocketResponseResult.JSONBodyParseFailed;
            return null;
        }

        if (element.Type != JTokenType.String)
        {
            ErrorReason = $@"""{key}"" field is not string.";
            Result = WebSocketResponseResult.JSONBodyParseFailed;
            return null;
        }

        return element.Value<string>();
    }

    private T? TryGetResponseParams(JObject obj, DmmWebSocketCommandType commandType)
    {
        // Set commands carry no parameters in their answer, so returning null here is expected and
        // records no error.
        if (commandType == DmmWebSocketCommandType.Set)
        {
            return null;
        }

        var element = obj["parameters"];
        if (element is null)
        {
            ErrorReason = "Parameters not found.";
            Result = WebSocketResponseResult.JSONBodyParseFailed;
        }

        // When "parameters" is missing, the error has already been recorded, and null is returned
        // without throwing.
        return element?.ToObject<T>();
    }

    /// <summary>
    /// paramsから指定したキーの数値を読み取る。
    /// </summary>
    /// <param name="obj">指定したオブジェクト</param>
    /// <param name="key">キー名</param>
    /// <returns>取得した数値と、値の取得に成功したらtrue、それ以外はfalse</returns>
    private (int value, bool isSuccess) TryGetIntValue(JObject obj, string key)
    {
        var element = obj[key];
        if (element is null)
        {
            ErrorReason = $@"""{key}"" field not found.";
            Result = WebSocketResponseResult.JSONBodyParseFailed;
            return (0, false);
        }

        // Only a JSON integer token passes; a number in quotes or one with a fraction is rejected.
        if (element.Type != JTokenType.Integer)
        {
            ErrorReason = $@"""{key}"" field is not integer.";
            Result = WebSocketResponseResult.JSONBodyParseFailed;
            return (0, false);
        }

        return (element.Value<int>(), true);
    }
}
