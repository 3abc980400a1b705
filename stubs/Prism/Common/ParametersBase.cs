// Stand-in for Prism's parameter bag (base of DialogParameters and NavigationParameters), written
// for this project. Touches no WPF type.
using System.Collections;

namespace Prism.Common;

public abstract class ParametersBase : IEnumerable<KeyValuePair<string, object?>>
{
    private readonly List<KeyValuePair<string, object?>> _entries = new();

    /// <summary>The value under <paramref name="key"/>, or null when there is none.</summary>
    public object? this[string key] => _entries.FirstOrDefault(e => e.Key == key).Value;

    public void Add(string key, object? value) => _entries.Add(new(key, value));

    /// <summary>
    /// The value under <paramref name="key"/> as <typeparamref name="T"/>: default when missing or
    /// null; enums from their name or number; other convertible values through Convert.ChangeType.
    /// </summary>
    public T GetValue<T>(string key)
    {
        var value = this[key];
        if (value is null) return default!;
        if (value is T typed) return typed;
        var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
        if (type.IsEnum)
            return (T)(value is string name ? Enum.Parse(type, name) : Enum.ToObject(type, value));
        if (value is IConvertible)
            return (T)Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
        throw new InvalidCastException($"Parameter '{key}' of type {value.GetType()} is not a {typeof(T)}.");
    }

    public IEnumerator<KeyValuePair<string, object?>> GetEnumerator() => _entries.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
