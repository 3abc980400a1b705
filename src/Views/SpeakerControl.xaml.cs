/*
 * Shows one speaker as a circle on the room canvas, driven by a SpeakerControlViewModel. Each
 * subscribed observable writes a private field and then repaints. Center and zoom feed
 * UpdateVisual, which scales the circle and places the control. ShowState feeds ShowStateChanged,
 * which picks the outline and whether the label shows. Drags handled through HandleDrag write a
 * new Center back to the view model, so the same Center subscription moves the control. All
 * subscriptions go into Disposable and end when Dispose is called.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DigitalMicrophoneManager.Extensions;
using DigitalMicrophoneManager.Resources;
using DigitalMicrophoneManager.ViewModels;
using System.Reactive.Disposables;
using Reactive.Bindings.Extensions;

namespace DigitalMicrophoneManager.Views;

public partial class SpeakerControl : IDisposable
{
    private bool _isLocked;

    /// <summary>
    /// Starts at 1, so position and size are unscaled until the view model reports a zoom.
    /// </summary>
    private double _roomZoomScale = 1.0f;

    /// <summary>
    /// Speaker position in unzoomed room units; UpdateVisual multiplies it by the zoom to get
    /// canvas pixels.
    /// </summary>
    private Point _center;

    private DeviceShowState _showState;

    public CompositeDisposable Disposable = new();

    public SpeakerControl(object speakerVm,UIElement parent, RoomEditControl room)
    {
        InitializeComponent();

        // With any other view model type nothing is subscribed and no mouse handling is
        // registered, so the control stays inert.
        if (speakerVm is not SpeakerControlViewModel vm) return;

        vm.Center.Subscribe(p =>
                {
                    _center = p;
                    UpdateVisual();
                })
                .AddTo(Disposable);

        vm.RoomZoomScale.Subscribe(x =>
                { 
                    _roomZoomScale = x;
                    UpdateVisual();
                })
                .AddTo(Disposable);

        vm.Key.Subscribe(x => { ToolTipLabel.Content = x; })
            .AddTo(Disposable);

        vm.ShowState.Subscribe(x => { ShowState = x; })
            .AddTo(Disposable);

        // Read on every drag move; while set, a press still selects the speaker but never moves
        // it.
        vm.IsLocked.Subscribe(x => { _isLocked = x; })
            .AddTo(Disposable);

        vm.IsSpeakerEditing.Subscribe(x =>
            {
                // Outside editing mode the control ignores the mouse, and the state is forced back
                // to neutral so no hover or selection outline lingers.
                IsHitTestVisible = x;
                if (!x)
                    ShowState = DeviceShowState.Neutral_Neutral;
            })
            .AddTo(Disposable);

        vm.SpeakerVisibility.Subscribe(x => { SpeakerTest.Visibility = x; })
          .AddTo(Disposable);

        RegisterMouseEvents(vm, parent);
    }

    public void Dispose()
    {
        Disposable.Dispose();
    }

    /// <summary>
    /// Every assignment repaints, even when the value is unchanged.
    /// </summary>
    private DeviceShowState ShowState
    {
        get => _showState;
        set
        {
            _showState = value;
            ShowStateChanged();
        }
    }

    private void RegisterMouseEvents(SpeakerControlViewModel vm, UIElement parent)
    {
        IObservable<MouseEventArgs> mouseEnter = DMMMouseEvents.MouseEnterObservable(this);
        IObservable<MouseEventArgs> mouseLeave = DMMMouseEvents.MouseLeaveObservable(this);

        // Overwritten on each mouse down; MouseUpAction compares against it to tell a real move
        // from a click.
        var startPoint = vm.Center.Value;

        this.HandleDrag(new DMMMouseEvents.DragArgs(parent,Disposable)
        {
            ShouldHandle = _ => vm.IsSpeakerEditing.Value,
            MouseDownAction = _ =>
            {
                // スピーカーの初期位置
                startPoint = vm.Center.Value;
                vm.SelectSelfCommand.Execute();
            },
            MouseMoveAction = e =>
            {
                if (_isLocked)
                    return;

                // Example: with zoom 2, a pointer 40 px right of and 20 px below the mouse-down
                // point gives a Center of (20, 10) in room units.
                Vector relativePoint = e.CurrentPointFromParent - e.MouseDownPoint; //画面に対する
                relativePoint /= _roomZoomScale; //描画コンポーネントに対する

                vm.Center.Value = new Point(
                    relativePoint.X,
                    relativePoint.Y);
            },
            MouseUpAction = _ =>
            {
                // Confirmation runs only when the center actually changed, so a plain click or a
                // locked speaker confirms nothing.
                if (startPoint != vm.Center.Value)
                    vm.SpeakerCenterConfirmedCommand.Execute();
            }
        });

        mouseEnter.Subscribe(_ =>
                  {
                      vm.MouseHoverEnterCommand.Execute();
                  })
                  .AddTo(Disposable);

        mouseLeave.Subscribe(_ => { vm.MouseHoverLeaveCommand.Execute(); })
                  .AddTo(Disposable);
    }


    /// <summary>
    /// ズーム, 入力に適用して位置を更新します。
    /// </summary>
    private void UpdateVisual()
    {
        // Only the circle is scaled; the label in the same grid keeps its size.
        var transformGroup = new TransformGroup();
        var scaleTransform = new ScaleTransform(_roomZoomScale, _roomZoomScale);
        transformGroup.Children.Add(scaleTransform);

        SpeakerTest.RenderTransform = transformGroup;

        // Example: zoom 1.5 gives a 75 by 75 control, and a center of (100, 40) puts its left and
        // top edges at (150, 60).
        Width = 50 * _roomZoomScale;
        Height = 50 * _roomZoomScale;

        Canvas.SetLeft(this, _center.X * _roomZoomScale);
        Canvas.SetTop(this, _center.Y * _roomZoomScale);
    }

    private void ShowStateChanged()
    {
        // Only the part before the underscore changes the look. Neutral and Undefined draw a 1 px
        // grey ring. Floating draws a 3 px grey ring with the key label shown. Selected draws a 4
        // px blue ring with the label hidden.
        switch (ShowState)
        {
            case DeviceShowState.Neutral_Neutral:
                SpeakerTest.Stroke = DmmColorScheme.GrayScale500;
                SpeakerTest.StrokeThickness = 1;
                ToolTipLabel.Visibility = Visibility.Hidden;
                break;
            case DeviceShowState.Neutral_Floating:
                SpeakerTest.Stroke = DmmColorScheme.GrayScale500;
                SpeakerTest.StrokeThickness = 1;
                ToolTipLabel.Visibility = Visibility.Hidden;
                break;
            case DeviceShowState.Neutral_Selected:
                SpeakerTest.Stroke = DmmColorScheme.GrayScale500;
                SpeakerTest.StrokeThickness = 1;
                ToolTipLabel.Visibility = Visibility.Hidden;
                break;
            case DeviceShowState.Floating_Neutral:
                SpeakerTest.Stroke = DmmColorScheme.GrayScale500;
                SpeakerTest.StrokeThickness = 3;
                ToolTipLabel.Visibility = Visibility.Visible;
                break;
            case DeviceShowState.Floating_Selected:
                SpeakerTest.Stroke = DmmColorScheme.GrayScale500;
                SpeakerTest.StrokeThickness = 3;
                ToolTipLabel.Visibility = Visibility.Visible;
                break;
            case DeviceShowState.Selected_Neutral:
                SpeakerTest.Stroke = DmmColorScheme.UiBlue;
                SpeakerTest.StrokeThickness = 4;
                ToolTipLabel.Visibility = Visibility.Hidden;
                break;
            case DeviceShowState.Selected_Floating:
                SpeakerTest.Stroke = DmmColorScheme.UiBlue;
                SpeakerTest.StrokeThickness = 4;
                ToolTipLabel.Visibility = Visibility.Hidden;
                break;
            case DeviceShowState.Undefined:
                SpeakerTest.Stroke = DmmColorScheme.GrayScale500;
                SpeakerTest.StrokeThickness = 1;
                ToolTipLabel.Visibility = Visibility.Hidden;
                break;
            default:
                // Reached only for integer values outside the declared enum members.
                throw new ArgumentOutOfRangeException();
        }
    }
}
