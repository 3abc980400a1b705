/*
 * Newtonsoft.Json converters that write IPAddress and PhysicalAddress values as their ToString
 * text and parse that text back when reading. A null value is written as JSON null, and a token
 * whose value is not a string reads as null.
 */
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.NetworkInformation;

namespace DigitalMicrophoneManager.Models.Serialize;
internal class IPAddressConverter : JsonConverter
{
    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        serializer.Serialize(writer, value?.ToString());
    }

    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        // IPAddress.Parse throws on text that is not an address, so a malformed string fails the
        // read instead of giving null.
        return reader.Value is string text ? IPAddress.Parse(text) : null;
    }

    public override bool CanConvert(Type objectType) => typeof(IPAddress).IsAssignableFrom(objectType);
}
internal class PhysicalAddressConverter : JsonConverter
{
    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        serializer.Serialize(writer, value?.ToString());
    }

    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        // PhysicalAddress.ToString gives bare hex digits, a form PhysicalAddress.Parse accepts, so
        // written values read back.
        return reader.Value is string text ? PhysicalAddress.Parse(text) : null;
    }

    public override bool CanConvert(Type objectType) => typeof(PhysicalAddress).IsAssignableFrom(objectType);
}
