/*
 * Provides a shared disposable collection and static helpers that parse text from input fields,
 * clamp it into a range and write it to a reactive property. When the text does not parse, each
 * helper calls ForceNotify so bound views re-read the stored value and overwrite the rejected
 * text. Some helpers also notify when the clamped value equals the current one. The length helpers
 * choose millimetre or feet bounds from the current project's unit of length, read through the
 * editor state singleton.
 */
using System;
using System.Reactive.Disposables;
using DigitalMicrophoneManager.Domains;
using DigitalMicrophoneManager.Domains.Tables;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Extensions;
using DigitalMicrophoneManager.Models;
using Prism.Mvvm;
using Reactive.Bindings;

namespace DigitalMicrophoneManager.ViewModels;

public class ViewModelBase : BindableBase,IDisposable
{
    /// <summary>
    /// Subscriptions join this collection through AddTo, and Dispose releases all of them together.
    /// </summary>
    internal CompositeDisposable Disposable { get; } = new();

    public void Dispose() => Disposable.Dispose();

    /// <summary>
    /// Returns true only when the stored value changes. For example, with range 0–100 and current
    /// value 50, "150" stores 100 and returns true, "50" returns false without notifying, and "abc"
    /// forces a notification and returns false.
    /// </summary>
    internal static bool ApplyIntValue(ReactivePropertySlim<int> property, string valueToApply, int minValue,
        int maxValue)
    {
        if (int.TryParse(valueToApply, out var num))
        {
            var limitValue = Math.Clamp(num, minValue, maxValue);
            if (limitValue == property.Value)
            {
                return false;
            }
            property.Value = limitValue;
            return true;
        }

        property.ForceNotify();
        return false;
    }

    /// <summary>
    /// Once the text parses, this overload always assigns the clamped value and returns true,
    /// without comparing it to the current value.
    /// </summary>
    internal static bool ApplyDoubleValue(ReactivePropertySlim<double> property, string valueToApply,
        double minValue, double maxValue)
    {
        if (double.TryParse(valueToApply, out var num))
        {
            property.Value = Math.Clamp(num, minValue, maxValue);
            return true;
        }

        property.ForceNotify();
        return false;
    }

    /// <summary>
    /// If the clamped value equals the current one, ForceNotify refreshes the view. For example,
    /// with range 0–10 and current value 10, typing "25" clamps to 10, returns false, and the field
    /// shows the stored value again.
    /// </summary>
    internal static bool ApplyDoubleValue(ReactiveProperty<double> property, string valueToApply, double minValue,
        double maxValue)
    {
        if (double.TryParse(valueToApply, out var num))
        {
            var limitValue = Math.Clamp(num, minValue, maxValue);
            if (limitValue == property.Value)
            {
                property.ForceNotify();
                return false;
            }

            property.Value = limitValue;
            return true;
        }

        property.ForceNotify();
        return false;
    }
    
    internal static bool ApplyDoubleRoundPoint5Value(ReactiveProperty<double> property, string valueToApply,
        double minValue, double maxValue)
    {
        if (double.TryParse(valueToApply, out var num))
        {
            // The number goes through RoundPoint5Steps before clamping, so the bounds win over the
            // rounding.
            var limitValue = Math.Clamp(num.RoundPoint5Steps(), minValue, maxValue);
            if (limitValue == property.Value)
            {
                property.ForceNotify();
                return false;
            }

            property.Value = limitValue;
            return true;
        }

        property.ForceNotify();
        return false;
    }

    internal static bool ApplyFreqTableDoubleValue(ReactiveProperty<double> property, string valueToApply,
        double minValue, double maxValue)
    {
        if (double.TryParse(valueToApply, out var num))
        {
            // The typed number is replaced by the EQFrequencyTable entry at the index ValueToIndex
            // returns, and that entry is then clamped.
            var index = EQFrequencyTable.ValueToIndex(num);
            var limitValue = Math.Clamp(EQFrequencyTable.Values[index], minValue, maxValue);
            if (limitValue == property.Value)
            {
                property.ForceNotify();
                return false;
            }

            property.Value = limitValue;
            return true;
        }

        property.ForceNotify();
        return false;
    }

    internal static bool ApplyQValueTableDoubleValue(ReactiveProperty<double> property, string valueToApply,
        double minValue, double maxValue)
    {
        if (double.TryParse(valueToApply, out var num))
        {
            // This helper works the same way as the frequency helper, using EQQValueTable instead.
            var index = EQQValueTable.ValueToIndex(num);
            var limitValue = Math.Clamp(EQQValueTable.Values[index], minValue, maxValue);
            if (limitValue == property.Value)
            {
                property.ForceNotify();
                return false;
            }

            property.Value = limitValue;
            return true;
        }

        property.ForceNotify();
        return false;
    }

    /// <summary>
    /// The typed number is read in the project's unit, clamped with that unit's bounds, and stored
    /// as a Length. For example, in feet with range 0–10, "12" stores Length.FromFeet(10). A null
    /// or unlisted unit stores nothing and raises no notification.
    /// </summary>
    internal static void ApplyLengthValue(ReactivePropertySlim<Length> property, string valueToApply,
        double minValueMm, double maxValueMm, double minValueFeet, double maxValueFeet)
    {
        // The null-conditionals make the unit null when there is no editor instance or no current
        // project.
        var unitOfLength = EditorStateModel.Instance?.CurrentProject.Value?
            .RoomDataModel.Value.UnitOfLength.Value;
        if (double.TryParse(valueToApply, out var value))
        {
            switch (unitOfLength)
            {
                case UnitOfLength.Millimeter:
                    var mmValue = Math.Clamp(value, minValueMm, maxValueMm);
                    property.Value = Length.FromMm(mmValue);
                    return;
                case UnitOfLength.Feet:
                    var ftValue = Math.Clamp(value, minValueFeet, maxValueFeet);
                    property.Value = Length.FromFeet(ftValue);
                    return;
            }
        }
        else
        {
            property.ForceNotify();
        }
    }
    /// <summary>
    /// On success this rewrites the text property itself with the clamped value, formatted in the
    /// project's unit, and leaves originalProperty untouched. For example, in millimetres with
    /// range 100–5000, "6000" becomes the text of Length.FromMm(5000). On a parse failure both
    /// properties are notified, and originalProperty may be null.
    /// </summary>
    internal static void AdjustLengthValue<T>(ReactiveProperty<string> stringProperty, ReactivePropertySlim<T> originalProperty, double minValueMm, double maxValueMm, double minValueFeet,double maxValueFeet)
    {
        var unitOfLength = EditorStateModel.Instance?.CurrentProject.Value?
            .RoomDataModel.Value.UnitOfLength.Value;
        if (double.TryParse(stringProperty.Value, out var value))
        {
            switch (unitOfLength)
            {
                case UnitOfLength.Millimeter:
                    var mmValue = Math.Clamp(value, minValueMm, maxValueMm);
                    stringProperty.Value = Length.FromMm(mmValue).ToString(UnitOfLength.Millimeter);
                    return;
                case UnitOfLength.Feet:
                    var ftValue = Math.Clamp(value, minValueFeet, maxValueFeet);
                    stringProperty.Value = Length.FromFeet(ftValue).ToString(UnitOfLength.Feet);
                    return;
            }
        }
        else
        {
            originalProperty?.ForceNotify();
            stringProperty.ForceNotify();
        }
    }
    /// <summary>
    /// This matches AdjustLengthValue, except that the original value is a ReactiveProperty rather
    /// than a ReactivePropertySlim.
    /// </summary>
    internal static void AdjustLengthValueRP<T>(ReactiveProperty<string> stringProperty, ReactiveProperty<T> originalProperty, double minValueMm, double maxValueMm, double minValueFeet,double maxValueFeet)
    {
        var unitOfLength = EditorStateModel.Instance?.CurrentProject.Value?.RoomDataModel.Value.UnitOfLength.Value;
        if (double.TryParse(stringProperty.Value, out var value))
        {
            switch (unitOfLength)
            {
                case UnitOfLength.Millimeter:
                    var mmValue = Math.Clamp(value, minValueMm, maxValueMm);
                    stringProperty.Value = Length.FromMm(mmValue).ToString(UnitOfLength.Millimeter);
                    return;
                case UnitOfLength.Feet:
                    var ftValue = Math.Clamp(value, minValueFeet, maxValueFeet);
                    stringProperty.Value = Length.FromFeet(ftValue).ToString(UnitOfLength.Feet);
                    return;
            }
        }
        else
        {
            originalProperty?.ForceNotify();
            stringProperty.ForceNotify();
        }
    }
}
