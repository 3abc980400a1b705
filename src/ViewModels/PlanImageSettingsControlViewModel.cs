/*
 * Binds a plan-image settings panel to the room's image model and the editor state. Each text box
 * is a string ReactiveProperty fed from a model value, shown in pixels or in the room's length
 * unit, and checked by an attribute or an inline validator. Apply commands are enabled only while
 * their own inputs are free of errors. They parse and clamp the text, write it to the image model,
 * and on success take one undo snapshot. Where parsing fails, model values are republished so the
 * box shows the stored value again. All subscriptions are added to Disposable.
 */
using System;
using System.Reactive.Linq;
using DigitalMicrophoneManager.Domains;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Models;
using DigitalMicrophoneManager.Models.Undo;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace DigitalMicrophoneManager.ViewModels;

public class PlanImageSettingsControlViewModel : ViewModelBase, IRegionMemberLifetime
{
    public PlanImageSettingsControlViewModel(ProjectDataModel projectModel, EditorStateModel stateModel)
    {
        BrowseImageFileCommand = new ReactiveCommand();
        CloseCommand = new ReactiveCommand();
        
        // The image model is read once here, so every binding and command below keeps using this
        // instance even if RoomDataModel or RoomImageData later hold another one.
        var imageModel = projectModel.RoomDataModel.Value.RoomImageData.Value;

        // Two-way: toggling the view property writes stateModel.IsPlanImageShowing, and changes to
        // that state flow back to the view.
        IsPlanImageVisible = stateModel.IsPlanImageShowing.ToReactivePropertyAsSynchronized(p => p.Value)
            .AddTo(Disposable);

        // A null file name is shown as an empty box instead of null.
        ImageFileNameString = imageModel.ImageFileName
            .Select(x => x ?? "")
            .ToReactiveProperty("")
            .AddTo(Disposable);
        ImageOpacityString = imageModel.ImageOpacityPercentage
            .Select(x => x.ToString())
            .ToReactiveProperty("")
            .SetValidateAttribute(() => ImageOpacityString)
            .AddTo(Disposable);
        // Any UnitOfLength other than Millimeter or Feet throws inside this stream.
        PositionLabelString = projectModel.RoomDataModel.Value.UnitOfLength
            .Select(x => x switch
            {
                UnitOfLength.Millimeter => "Position (mm)",
                UnitOfLength.Feet => "Position (feet)",
                _ => throw new ArgumentOutOfRangeException(nameof(x), x, null)
            })
            .ToReadOnlyReactiveProperty("")
            .AddTo(Disposable);
        // CombineLatest re-formats X whenever either the rect or the room's unit changes, so
        // switching to feet rewrites the box without moving the image.
        PositionXString = imageModel.ImageRect
            .CombineLatest(projectModel.RoomDataModel.Value.UnitOfLength, 
                (p, unit) => p.X.ToString(unit))
            .ToReactiveProperty("")
            .SetValidateAttribute(() => PositionXString)
            .AddTo(Disposable);
        PositionYString = imageModel.ImageRect
            .CombineLatest(projectModel.RoomDataModel.Value.UnitOfLength, 
                (p , unit)=> p.Y.ToString(unit))
            .ToReactiveProperty("")
            .SetValidateAttribute(() => PositionYString)
            .AddTo(Disposable);
        RotationString = imageModel.ImageRotation
            .Select(x => x.ToString())
            .ToReactiveProperty("")
            .SetValidateAttribute(() => RotationString)
            .AddTo(Disposable);
        
        // Width is shown in pixels rounded to a whole number, e.g. 640.6 becomes "641". The
        // validator rejects non-numbers, negatives and anything above ten times the original pixel
        // width: with an 800 px original, 8000 passes and 8001 is an error.
        SizeWString = imageModel.ImageRect
            .Select(x => x.Width.Pixel)
            .Select(x => Math.Round(x).ToString())
            .ToReactiveProperty("")
            .SetValidateNotifyError(x =>
            {
                    // 数値に変換可能かチェック
                if (!double.TryParse(x, out var v)) {
                    return "Error";
                }

                    // 負の値かチェック
                if (v < 0) {
                    return "Error";
                }

                // 上限を設ける
                if (imageModel.OriginalImageSizePixel.Value.Width * 10 < v)
                    return "Error";

                    // エラーじゃなければ null を返す
                return null;
            })
            .AddTo(Disposable);
        // Same rules as the width box, measured against the original pixel height.
        SizeHString = imageModel.ImageRect
            .Select(x => x.Height.Pixel)
            .Select(x => Math.Round(x).ToString())
            .ToReactiveProperty("")
            .SetValidateNotifyError(x =>
            {
                    // 数値に変換可能かチェック
                if (!double.TryParse(x, out var v)) {
                    return "Error";
                }

                    // 負の値かチェック
                if (v < 0) {
                    return "Error";
                }

                // 上限を設ける
                if (imageModel.OriginalImageSizePixel.Value.Height * 10 < v)
                    return "Error";

                    // エラーじゃなければ null を返す
                return null;
            })
            .AddTo(Disposable);
        // The scale factor is displayed as a percentage with one decimal, so a factor of 1.5 shows
        // as "150".
        ScalePercentString = imageModel.ImageScaleFactor
            .Select(m => Math.Round(m*100, 1).ToString())
            .ToReactiveProperty("")
            .SetValidateAttribute(() => ScalePercentString)
            .AddTo(Disposable);

        BrowseImageFileCommand
            .Subscribe(() => imageModel.OpenFile())
            .AddTo(Disposable);
        
        // Enabled only while all six boxes are error-free, and initialValue true keeps it enabled
        // before any error state is reported. ScalePercentString is not in this set.
        ApplyParamsCommand = new[]{
                ImageOpacityString.ObserveHasErrors,
                PositionXString.ObserveHasErrors,
                PositionYString.ObserveHasErrors,
                RotationString.ObserveHasErrors,
                SizeWString.ObserveHasErrors,
                SizeHString.ObserveHasErrors,
            }
            .CombineLatestValuesAreAllFalse()
            .ToReactiveCommand(initialValue: true)
            .AddTo(Disposable);
        ApplyParamsCommand
            .Subscribe(() =>
            {
                // If ApplyIntValue rejects the text, the box is reset to the model's current
                // opacity.
                if (!ApplyIntValue(imageModel.ImageOpacityPercentage, ImageOpacityString.Value, 0, 100))
                    ImageOpacityString.Value = imageModel.ImageOpacityPercentage.Value.ToString();

                // サイズ
                if (double.TryParse(SizeWString.Value, out var width) && imageModel.OriginalImageSizePixel.Value.Width > 0)
                {
                    // Validation still lets 0 and exactly ten times the original through, so the
                    // value is clamped to 1..(10×original−1): with an 800 px original, 0 becomes 1
                    // and 8000 becomes 7999. The positive-width check above keeps Math.Clamp from
                    // getting a maximum below its minimum, which would throw.
                    var validWidth = Math.Clamp(width, 1, imageModel.OriginalImageSizePixel.Value.Width*10 - 1);
                    SizeWString.Value = validWidth.ToString();
                }
                else
                {
                    // On a failed parse or a zero original width, nothing is written and
                    // notifications are raised again instead.
                    imageModel.ImageScaleFactor.ForceNotify();
                    SizeWString.ForceNotify();
                }
                if (double.TryParse(SizeHString.Value, out var height) && imageModel.OriginalImageSizePixel.Value.Height > 0)
                {
                    var validHeight = Math.Clamp(height, 1, imageModel.OriginalImageSizePixel.Value.Height*10 - 1);
                    SizeHString.Value = validHeight.ToString();
                }
                else
                {
                    imageModel.ImageScaleFactor.ForceNotify();
                    SizeHString.ForceNotify();
                }
                
                // The millimetre and feet limits passed here are the same as the LengthValidation
                // attributes on the position properties.
                AdjustLengthValueRP(PositionXString, imageModel.ImageRect, -5000, 100000, 
                    -16.4, 328.1);
                AdjustLengthValueRP(PositionYString, imageModel.ImageRect, -5000, 100000, 
                    -16.4, 328.1);

                // サイズ
                var size = LengthPoint.FromPixel(double.Parse(SizeWString.Value), double.Parse(SizeHString.Value));

                // The pixel size from the boxes is converted to the room's unit, so the rect gets
                // position and size in one unit, e.g. FromMm with size.X.Mm.
                if (projectModel.RoomDataModel.Value.UnitOfLength
                        .Value == UnitOfLength.Millimeter)
                {
                    imageModel.SetNewRect(
                        LengthRect.FromMm(double.Parse(PositionXString.Value), double.Parse(PositionYString.Value), size.X.Mm, size.Y.Mm));
                }
                else
                {
                    imageModel.SetNewRect(
                        LengthRect.FromFeet(double.Parse(
                            PositionXString.Value), double.Parse(PositionYString.Value), size.X.Feet, size.Y.Feet));
                }


                // Rotation is applied after the rect, with limits 0 and 360.
                ApplyDoubleValue(imageModel.ImageRotation, RotationString.Value, 0, 360);

                // A single snapshot is taken after every value above has been written.
                UndoManager.Instance?.TakeSnapshot();
            })
            .AddTo(Disposable);

        ApplyWidthCommand = new[]
            {
                SizeWString.ObserveHasErrors,
            }
            .CombineLatestValuesAreAllFalse()
            .ToReactiveCommand(initialValue: true)
            .AddTo(Disposable);
        ApplyWidthCommand
            .Subscribe(() =>
            {
                // Only the width is applied. The clamped value is written back to the box, passed
                // to SetWidth as pixels, and a snapshot is taken, and the return skips the restore
                // below.
                if (double.TryParse(SizeWString.Value, out var width))
                {
                    if (imageModel.OriginalImageSizePixel.Value.Width > 0)
                    {
                        var validWidth = Math.Clamp(width, 1, imageModel.OriginalImageSizePixel.Value.Width*10 - 1);
                        SizeWString.Value = validWidth.ToString();
                        imageModel.SetWidth(Length.FromPixel(
                            double.Parse(SizeWString.Value)
                        ));

                        UndoManager.Instance?.TakeSnapshot();

                        return;
                    }
                }

                // 復元
                imageModel.ImageRect.ForceNotify();
                // Reached on a parse failure or a zero original width. The ImageRect republish
                // just above re-runs the width pipeline, so the box shows the model's width again.
                SizeWString.ForceNotify();
            })
            .AddTo(Disposable);
        
        ApplyHeightCommand = new[]
            {
                SizeHString.ObserveHasErrors,
            }
            .CombineLatestValuesAreAllFalse()
            .ToReactiveCommand(initialValue: true)
            .AddTo(Disposable);
        ApplyHeightCommand
            .Subscribe(() =>
            {
                // Same flow as the width command, using the original height and SetHeight.
                if (double.TryParse(SizeHString.Value, out var height))
                {
                    if (imageModel.OriginalImageSizePixel.Value.Height > 0)
                    {
                        var validHeight = Math.Clamp(height, 1, imageModel.OriginalImageSizePixel.Value.Height*10 - 1);
                        SizeHString.Value = validHeight.ToString();
                        imageModel.SetHeight(Length.FromPixel(
                            double.Parse(SizeHString.Value)
                        ));

                        UndoManager.Instance?.TakeSnapshot();

                        return;
                    }
                }

                // 復元
                imageModel.ImageRect.ForceNotify();
                SizeHString.ForceNotify();
            })
            .AddTo(Disposable);
        
        // Enabled while the scale box has no error, and initialValue true enables it before any
        // error state arrives.
        ApplyScaleCommand = ScalePercentString.ObserveHasErrors
            .Inverse() // エラーでないとき
            .ToReactiveCommand(initialValue: true)
            .AddTo(Disposable);
        ApplyScaleCommand
            .Subscribe(() =>
            {
                if (!double.TryParse(ScalePercentString.Value, out var percent))
                {
                    imageModel.ImageScaleFactor.ForceNotify();
                    return;
                }

                // Clamped to the DoubleValidation range and stored as a factor: 250 becomes 2.5,
                // and 2000 is clamped to 1000, a factor of 10.
                var validPercent = Math.Clamp(percent, 0.1, 1000);
                ScalePercentString.Value = validPercent.ToString();

                imageModel.ImageScaleFactor.Value = validPercent / 100;
                UndoManager.Instance?.TakeSnapshot();
            })
            .AddTo(Disposable);
        
        
        CloseCommand.Subscribe(() =>
        {
            // Closing switches the contextual panel back to the device list.
            stateModel.ContextualPanelState.Value = ApplicationState.CtxPanelState.DeviceList;
        })
        .AddTo(Disposable);
    }
    
    public ReactiveProperty<bool> IsPlanImageVisible { get; }

    public ReactiveProperty<string> ImageFileNameString { get; }
    
    /// <summary>
    /// Checked through SetValidateAttribute, and on apply ApplyIntValue uses the same 0–100 bounds.
    /// </summary>
    [IntValidation(0, 100)]
    public ReactiveProperty<string> ImageOpacityString { get; }

    public ReadOnlyReactiveProperty<string> PositionLabelString { get; set; }
    
    /// <summary>
    /// The second pair is the first pair converted from millimetres to feet, e.g. 100000 mm ≈ 328.1
    /// ft, matching the two labels PositionLabelString can show.
    /// </summary>
    [LengthValidation(-5000, 100000, -16.4, 328.1)]
    public ReactiveProperty<string> PositionXString { get; }
    [LengthValidation(-5000, 100000, -16.4, 328.1)]
    public ReactiveProperty<string> PositionYString { get; }

    /// <summary>
    /// The text check allows 0 to 359, while apply passes 0 and 360 to ApplyDoubleValue.
    /// </summary>
    [IntValidation(0, 359)]
    public ReactiveProperty<string> RotationString { get; }

    /// <summary>
    /// These have no attribute; the inline validators in the constructor limit them to 0..10× the
    /// original pixel size.
    /// </summary>
    public ReactiveProperty<string> SizeWString { get; }
    public ReactiveProperty<string> SizeHString { get; }

    [DoubleValidation(0.1, 1000)]
    public ReactiveProperty<string> ScalePercentString { get; }

    public ReactiveCommand BrowseImageFileCommand { get; }

    public ReactiveCommand CloseCommand { get; }
    
    public ReactiveCommand ApplyParamsCommand { get; }
    public ReactiveCommand ApplyWidthCommand { get; }
    public ReactiveCommand ApplyHeightCommand { get; }
    public ReactiveCommand ApplyScaleCommand { get; }

    /// <summary>
    /// With false, Prism removes this view from its region when it is deactivated.
    /// </summary>
    public bool KeepAlive {get;} = false;
}
