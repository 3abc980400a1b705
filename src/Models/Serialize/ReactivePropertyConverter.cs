/*
 * Writes and reads a ReactivePropertySlim as its bare Value, so the JSON holds the value rather
 * than the wrapper. Writing branches on the value's runtime type. IP and physical addresses become
 * strings. Model, geometry and Length values go back through the serializer, so any converters
 * registered on it apply. Anything else goes to WriteValue. Reading updates the existing property
 * instance in place.
 */
using DigitalMicrophoneManager.Domains;
using Newtonsoft.Json;
using Reactive.Bindings;
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows;

namespace DigitalMicrophoneManager.Models.Serialize;

/// <summary>
/// ReactiveProperty用カスタムシリアライザー
/// </summary>
/// <typeparam name="T"></typeparam>
internal class ReactivePropertyConverter<T> : JsonConverter
{
    /// <inheritdoc/>
    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        // A value that is not a ReactivePropertySlim<T> produces no output here.
        if (value is not ReactivePropertySlim<T> reactiveProperty) { return; }

        if (reactiveProperty.Value is DmmModel dataModel)
        {
            serializer.Serialize(writer, dataModel);
        }
        else if (reactiveProperty.Value is Point point)
        {
            serializer.Serialize(writer, point);
        }
        else if (reactiveProperty.Value is Rect area)
        {
            serializer.Serialize(writer, area);
        }
        else if (reactiveProperty.Value is IPAddress iPAddress)
        {
            serializer.Serialize(writer, iPAddress.ToString());
        }
        else if (reactiveProperty.Value is PhysicalAddress physicalAddress)
        {
            serializer.Serialize(writer, physicalAddress.ToString());
        }
        else if (reactiveProperty.Value is Domains.Length length)
        {
            serializer.Serialize(writer, length);
        }
        else if (reactiveProperty.Value is LengthPoint lengthPoint)
        {
            serializer.Serialize(writer, lengthPoint);
        }
        else if (reactiveProperty.Value is LengthRect lengthRect)
        {
            serializer.Serialize(writer, lengthRect);
        }
        else if (reactiveProperty.Value is Size size)
        {
            serializer.Serialize(writer, size);
        }
        else
        {
            // A null Value matches none of the patterns above, lands here and is written as a JSON
            // null.
            writer.WriteValue(reactiveProperty.Value);
        }
    }

    /// <inheritdoc/>
    public override object ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        var reactiveProperty = (ReactivePropertySlim<T>)existingValue!;
        // Without an existing instance there is nothing to fill, so null is returned and the token
        // is not read.
        if (reactiveProperty is null) { return null; }
        // A previous DmmModel value is disposed before it is replaced.
        if (reactiveProperty.Value is DmmModel old) { old.Dispose(); }

        reactiveProperty.Value = serializer.Deserialize<T>(reader);
        return reactiveProperty;
    }

    /// <inheritdoc/>
    public override bool CanConvert(Type objectType) => typeof(T) == objectType;
}
