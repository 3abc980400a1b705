/*
 * Three Json.NET converters map the Length, LengthPoint and LengthRect domain values to JSON and
 * back. Writing hands each value's RawValue to the serializer. Reading rebuilds the value through
 * its FromMm factory, so the stored numbers are read back as millimetres. Each converter claims
 * only its exact type in CanConvert and throws a JsonException when the reader's current token
 * carries no value.
 */
using DigitalMicrophoneManager.Domains;
using Newtonsoft.Json;
using System;
using System.Windows;

namespace DigitalMicrophoneManager.Models.Serialize;
internal class LengthConverter : JsonConverter
{
    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        // The cast throws InvalidCastException if value is not a Length.
        Length length = (Length)value!;
        serializer.Serialize(writer, length.RawValue);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        if (reader.Value is null)
        {
            throw new JsonException("Length Deserialize Failed.");
        }
        // The token value is cast to double before FromMm, so the JSON number is taken as
        // millimetres.
        return Length.FromMm((double)reader.Value);
    }

    public override bool CanConvert(Type objectType) => objectType == typeof(Length);
}
internal class LengthPointConverter : JsonConverter
{
    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        LengthPoint lengthPoint = (LengthPoint)value!;
        serializer.Serialize(writer, lengthPoint.RawValue);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        if (reader.Value is null)
        {
            throw new JsonException("LengthPoint Deserialize Failed.");
        }
        // The token is read as a Point, and its X and Y are passed to FromMm.
        Point val = serializer.Deserialize<Point>(reader);
        return LengthPoint.FromMm(val.X, val.Y);
    }

    public override bool CanConvert(Type objectType) => objectType == typeof(LengthPoint);
}
internal class LengthRectConverter : JsonConverter
{
    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        LengthRect lengthRect = (LengthRect)value!;
        serializer.Serialize(writer, lengthRect.RawValue);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        if (reader.Value is null)
        {
            throw new JsonException("LengthRect Deserialize Failed.");
        }
        Rect val = serializer.Deserialize<Rect>(reader);
        // The Rect's position and size are passed to FromMm in the order X, Y, Width, Height.
        return LengthRect.FromMm(val.X, val.Y, val.Width, val.Height);
    }

    public override bool CanConvert(Type objectType) => objectType == typeof(LengthRect);
}
