/*
 * Reads a JSON array into the ReactiveCollection the owning object already holds rather than
 * replacing it. Writing hands the collection straight back to the serializer. The array is first
 * parsed into a separate collection. Only after that are old DmmModel items disposed, the existing
 * collection cleared and the new items added, so a parse failure leaves the old contents in place.
 */
using Newtonsoft.Json;
using Reactive.Bindings;
using System;

namespace DigitalMicrophoneManager.Models.Serialize;

/// <summary>
/// ReactiveCollection用カスタムシリアライザー
/// </summary>
/// <typeparam name="T"></typeparam>
internal class ReactiveCollectionConverter<T> : JsonConverter
{
    /// <inheritdoc/>
    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        serializer.Serialize(writer, value);
    }

    /// <inheritdoc/>
    public override object ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        var ReactiveCollection = (Reactive.Bindings.ReactiveCollection<T>)existingValue!;
        if (reader.TokenType != JsonToken.StartArray)
        {
            // Any token other than an array, such as null, keeps the current items.
            return ReactiveCollection;
        }

        var ret = serializer.Deserialize<Reactive.Bindings.ReactiveCollection<T>>(reader);
        foreach (var item in ReactiveCollection)
        {
            if (item is DmmModel old) { old.Dispose(); }
        }
        ReactiveCollection.Clear();

        foreach (var item in ret!)
        {
            ReactiveCollection.Add(item);
        }

        return ReactiveCollection;
    }

    /// <inheritdoc/>
    public override bool CanConvert(Type objectType) => typeof(T) == objectType;
}
