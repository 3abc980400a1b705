/*
 * Builds the room-plan marker for one microphone from its view model and keeps it in step through
 * subscriptions. The constructor creates a RectAreaControl for each zone and keeps them in four
 * lists that mirror the view model's area collections. It then subscribes to position, zoom,
 * heights, angles, mute, connection and colour; each change is stored in a field and passed to
 * UpdateVisual, which sizes, places and rotates the marker, or to ShowStateChanged, which restyles
 * the pickup circle and the zones. The pickup diameter comes from
 * CalcSoundCollectionDiameterPixel, which is also handed to every zone control, and dragging
 * writes a new centre back to the view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Extensions;
using DigitalMicrophoneManager.Resources;
using DigitalMicrophoneManager.ViewModels;
using Reactive.Bindings.Extensions;

namespace DigitalMicrophoneManager.Views
{
    public partial class MicrophoneControl : UserControl, IDisposable
    {
	    /// <summary>
	    /// Takes the view model as object so the caller need not know its type; parent is the
	    /// element drag positions are measured against, and room owns the z-order of device
	    /// markers.
	    /// </summary>
	    public MicrophoneControl(
	    	object microphoneVm,
		    UIElement parent,
		    RoomEditControl room)
	    {
		    InitializeComponent();
		    
		    // Any other view model leaves the control with its XAML parts only and no
		    // subscriptions, so Dispose then has nothing to release.
		    if(microphoneVm is not MicrophoneControlViewModel vm)
			    return;

		    foreach (var rectAreaControlViewModel in vm.DynamicAreas)
		    {
			    // Each zone receives this control and the diameter calculator, so its size follows
			    // the same zoom, height and angle as the pickup circle.
			    var rectArea = new RectAreaControl(rectAreaControlViewModel, this, CalcSoundCollectionDiameterPixel);
			    ChannelsCanvas.Children.Add(rectArea);
			    _dynamicItems.Add(rectArea);
		    }

		    foreach (var rectAreaControlViewModel in vm.SeparateChannels)
		    {
			    var rectArea = new RectAreaControl(rectAreaControlViewModel, this, CalcSoundCollectionDiameterPixel);
			    ChannelsCanvas.Children.Add(rectArea);
			    _separateChItems.Add(rectArea);
		    }

		    foreach (var rectAreaControlViewModel in vm.ExclusionAreas)
		    {
			    var rectArea = new RectAreaControl(rectAreaControlViewModel, this, CalcSoundCollectionDiameterPixel);
			    ChannelsCanvas.Children.Add(rectArea);
			    _exclusionItems.Add(rectArea);
		    }

		    foreach (var rectAreaControlViewModel in vm.CameraAreas)
		    {
			    var rectArea = new RectAreaControl(rectAreaControlViewModel, this, CalcSoundCollectionDiameterPixel);
			    ChannelsCanvas.Children.Add(rectArea);
			    _cameraItems.Add(rectArea);
		    }

		    vm.DeviceName
			    .Subscribe(x => ToolTipLabel.Content = x)
			    .AddTo(Disposable);

		    vm.ShowState.Subscribe(x =>
		    {
		    	ShowState = x;
		    })
			    .AddTo(Disposable);
		    // Z-order between devices is left to the room, which is told whenever selection flips.
		    vm.IsSelected
			    .Subscribe(x => room.UpdateDeviceZIndex(this, x))
			    .AddTo(Disposable);
		    vm.Center.Subscribe(p =>
		    {
			    _center = p;
			    UpdateVisual();
		    })
			    .AddTo(Disposable);
		    // Mute changes both the circle style (dash, fill, icon shadow) and the icon image, so
		    // both refresh paths run.
		    vm.IsMute.Subscribe(x =>
		    {
			    _isMute = x;
			    ShowStateChanged();
			    UpdateVisual();
		    })
			    .AddTo(Disposable);
		    vm.ConnectionState.Subscribe(x =>
		    {
			    _connectionState = x;
			    UpdateVisual();
		    })
			    .AddTo(Disposable);

		    // Both edit modes write the same flag, so the marker takes mouse input only while
		    // neither edit mode is on.
		    vm.IsBackgroundEditMode.Subscribe(x => IsHitTestVisible = !(x || vm.IsSpeakerEditMode.Value)).AddTo(Disposable);
		    vm.IsSpeakerEditMode.Subscribe(x => IsHitTestVisible = !(x || vm.IsBackgroundEditMode.Value)).AddTo(Disposable);
		    
		    vm.DynamicAreas.CollectionChangedAsObservable().Subscribe(args =>
		    {
		    	SoundCollectField.Arrange(new Rect(RenderSize));
			    SoundCollectField.Measure(RenderSize);

			    switch (args.Action)
				{
					// New items are always appended, so the local list matches the view model's
					// order only while additions go to the end.
					case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
					{
						foreach (var argsNewItem in args.NewItems!)
						{
							var rectArea = new RectAreaControl(argsNewItem, this, CalcSoundCollectionDiameterPixel);
							ChannelsCanvas.Children.Add(rectArea);
							_dynamicItems.Add(rectArea);
						}

						break;
					}
					case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
					{
						// Removal finds the control by the view model's old index, which relies on
						// _dynamicItems keeping the same order as DynamicAreas; it removes a
						// single item.
						var removeTargetArea = _dynamicItems[args.OldStartingIndex];
						ChannelsCanvas.Children.Remove(removeTargetArea);
						_dynamicItems.Remove(removeTargetArea);
						removeTargetArea.Dispose();
						break;
					}
					// Reset drops and disposes every zone of this kind and leaves the other three
					// lists untouched.
					case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
					{
						foreach (var dynamicComponent in _dynamicItems)
						{
							ChannelsCanvas.Children.Remove(dynamicComponent);
							dynamicComponent.Dispose();
						}
						_dynamicItems.Clear();

						break;
					}
					// Replace and Move change no controls; any other action throws.
					case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
					case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
						break;
					default:
						throw new ArgumentOutOfRangeException();
				};
		    }).AddTo(Disposable);
		    
		    vm.SeparateChannels.CollectionChangedAsObservable().Subscribe(args =>
		    {
			    SoundCollectField.Arrange(new Rect(RenderSize));
			    SoundCollectField.Measure(RenderSize);

			    switch (args.Action)
			    {
				    case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
				    {
					    foreach (var argsNewItem in args.NewItems!)
					    {
						    var rectArea = new RectAreaControl(argsNewItem, this, CalcSoundCollectionDiameterPixel);
						    ChannelsCanvas.Children.Add(rectArea);
						    _separateChItems.Add(rectArea);
					    }

					    break;
				    }
				    case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
				    {
					    // Same index lookup as for dynamic areas: _separateChItems must stay in
					    // the same order as SeparateChannels.
					    var removeTargetArea = _separateChItems[args.OldStartingIndex];
					    ChannelsCanvas.Children.Remove(removeTargetArea);
					    _separateChItems.Remove(removeTargetArea);
					    removeTargetArea.Dispose();
					    break;
				    }
				    case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
				    {
					    foreach (var dynamicComponent in _separateChItems)
					    {
						    ChannelsCanvas.Children.Remove(dynamicComponent);
						    dynamicComponent.Dispose();
					    }

					    _separateChItems.Clear();

					    break;
				    }
				    case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
				    case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
					    break;
				    default:
					    throw new ArgumentOutOfRangeException();
			    }

			    ;
		    }).AddTo(Disposable);
		    
		    vm.ExclusionAreas.CollectionChangedAsObservable().Subscribe(args =>
		    {
			    SoundCollectField.Arrange(new Rect(RenderSize));
			    SoundCollectField.Measure(RenderSize);

			    switch (args.Action)
			    {
				    case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
				    {
					    foreach (var argsNewItem in args.NewItems!)
					    {
						    var rectArea = new RectAreaControl(argsNewItem, this, CalcSoundCollectionDiameterPixel);
						    ChannelsCanvas.Children.Add(rectArea);
						    _exclusionItems.Add(rectArea);
					    }

					    break;
				    }
				    case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
				    {
					    // Looks up by index, so _exclusionItems must keep the order of
					    // ExclusionAreas.
					    var removeTargetArea = _exclusionItems[args.OldStartingIndex];
					    ChannelsCanvas.Children.Remove(removeTargetArea);
					    _exclusionItems.Remove(removeTargetArea);
					    removeTargetArea.Dispose();
					    break;
				    }
				    case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
				    {
					    foreach (var dynamicComponent in _exclusionItems)
					    {
						    ChannelsCanvas.Children.Remove(dynamicComponent);
						    dynamicComponent.Dispose();
					    }

					    _exclusionItems.Clear();

					    break;
				    }
				    case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
				    case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
					    break;
				    default:
					    throw new ArgumentOutOfRangeException();
			    }

			    ;
		    }).AddTo(Disposable);

		    vm.CameraAreas.CollectionChangedAsObservable().Subscribe(args =>
		    {
			    SoundCollectField.Arrange(new Rect(RenderSize));
			    SoundCollectField.Measure(RenderSize);

			    switch (args.Action)
			    {
				    case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
				    {
					    foreach (var argsNewItem in args.NewItems!)
					    {
						    var rectArea = new RectAreaControl(argsNewItem, this, CalcSoundCollectionDiameterPixel);
						    ChannelsCanvas.Children.Add(rectArea);
						    _cameraItems.Add(rectArea);
					    }

					    break;
				    }
				    case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
				    {
					    // Looks up by index, so _cameraItems must keep the order of CameraAreas.
					    var removeTargetArea = _cameraItems[args.OldStartingIndex];
					    ChannelsCanvas.Children.Remove(removeTargetArea);
					    _cameraItems.Remove(removeTargetArea);
					    removeTargetArea.Dispose();
					    break;
				    }
				    case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
				    {
					    foreach (var dynamicComponent in _cameraItems)
					    {
						    ChannelsCanvas.Children.Remove(dynamicComponent);
						    dynamicComponent.Dispose();
					    }

					    _cameraItems.Clear();

					    break;
				    }
				    case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
				    case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
					    break;
				    default:
					    throw new ArgumentOutOfRangeException();
			    }
		    }).AddTo(Disposable);

		    // Zoom affects the control size, the icon scale and the marker overlay, so the
		    // renderer gets the new scale and a redraw as well.
		    vm.RoomZoomScale.Subscribe(x =>
		    {
			    _roomZoomScale = x;
			    UpdateVisual();
			    MarkerRenderer.RoomZoomScale = x;
			    MarkerRenderer.InvalidateVisual();
		    })
			    .AddTo(Disposable);
		    vm.InstallationHeight.Subscribe(x =>
		    {
			    _installationHeightMillimeter = x;
			    UpdateVisual();
		    })
			    .AddTo(Disposable);
		    vm.ViewLevel.Subscribe(x =>
		    {
			    _viewLevelMillimeter = x;
			    UpdateVisual();
		    })
			    .AddTo(Disposable);
		    // Lock is read only while dragging, so no redraw is needed.
		    vm.IsLocked.Subscribe(x => _isLocked = x)
			    .AddTo(Disposable);
		    
		    vm.HorizontalAngle.Subscribe(x =>
		    {
				_horizontalAngle = x;
		    	UpdateVisual();
		    })
		    .AddTo(Disposable);

		    // The pickup diameter depends on this angle, and every zone was given
		    // CalcSoundCollectionDiameterPixel, so every canvas child is invalidated to pick up
		    // the new size.
		    vm.AngleOfSoundCollectionArea.Subscribe(x =>
		    {
			    _angleOfSoundCollectionArea = x;
			    UpdateVisual();
			    
			    // beam area update
				foreach (var childComponent in ChannelsCanvas.Children)
				{
					if (childComponent is not UIElement uiElement)
						continue;

					uiElement.InvalidateVisual();
				}
		    })
		    .AddTo(Disposable);

		    // The brush is read from CurrentDeviceColor at this moment, and ShowStateChanged runs
		    // first so the circle stroke uses the new brush before the icon is swapped.
		    vm.CurrentDeviceColorType.Subscribe(x =>
		    {
		    	_currentDeviceColorType = x;
		    	_currentDeviceColorBrush = vm!.CurrentDeviceColor.Value;
		    	MarkerRenderer.CurrentDeviceColorBrush = vm!.CurrentDeviceColor.Value;
		    	ShowStateChanged();
			    UpdateVisual();
		    }).AddTo(Disposable);
		    // Only the pixel point is kept; a null position reaches the renderer as null.
		    vm.CurrentPositionDynamic
			    .Subscribe(x =>
				{
					MarkerRenderer.CurrentPositionDynamic = x?.PixelPoint;
					MarkerRenderer.InvalidateVisual();
				}).AddTo(Disposable);
		    vm.CurrentPositionCh2
			    .Subscribe(x =>
			    {
				    MarkerRenderer.CurrentPositionCh2 = x?.PixelPoint;
				    MarkerRenderer.InvalidateVisual();
			    }).AddTo(Disposable);
		    vm.CurrentPositionCh3
			    .Subscribe(x =>
			    {
				    MarkerRenderer.CurrentPositionCh3 = x?.PixelPoint;
				    MarkerRenderer.InvalidateVisual();
			    }).AddTo(Disposable);
		    vm.CurrentPositionCh4
			    .Subscribe(x =>
			    {
				    MarkerRenderer.CurrentPositionCh4 = x?.PixelPoint;
				    MarkerRenderer.InvalidateVisual();
			    }).AddTo(Disposable);
		    vm.CurrentPositionCh5
			    .Subscribe(x =>
			    {
				    MarkerRenderer.CurrentPositionCh5 = x?.PixelPoint;
				    MarkerRenderer.InvalidateVisual();
			    }).AddTo(Disposable);
		    vm.CurrentPositionCh6
			    .Subscribe(x =>
			    {
				    MarkerRenderer.CurrentPositionCh6 = x?.PixelPoint;
				    MarkerRenderer.InvalidateVisual();
			    }).AddTo(Disposable);
		    vm.CurrentPositionDOA
			    .Subscribe(x =>
			    {
				    MarkerRenderer.CurrentPositionDOA = x?.PixelPoint;
				    MarkerRenderer.InvalidateVisual();
			    }).AddTo(Disposable);

		    // The renderer gets a snapshot array, replaced by a fresh one on every collection
		    // change of any kind.
		    MarkerRenderer.Markers = vm.PositionMarkers.ToArray();
		    vm.PositionMarkers.CollectionChangedAsObservable()
			    .Subscribe(args =>
			    {
				    MarkerRenderer.Markers = vm.PositionMarkers.ToArray();
				    MarkerRenderer.InvalidateVisual();
			    })
			    .AddTo(Disposable);

		    RegisterMouseEvents(vm, parent);
	    }
    	
	    /// <summary>
	    /// Wires dragging and hover to view-model commands; all handlers are tied to Disposable and
	    /// end with the control.
	    /// </summary>
	    private void RegisterMouseEvents(MicrophoneControlViewModel? vm, UIElement parent)
	    {
		    var mouseEnter = this.MouseEnterObservable();
		    var mouseLeave = this.MouseLeaveObservable();
		    
		    // Holds the centre at press time so release can tell whether the marker actually
		    // moved.
		    var center = vm!.Center.Value;
		    
		    this.HandleDrag(
				    new DMMMouseEvents.DragArgs(parent, Disposable)
				    {
					    ShouldHandle = _ => !vm!.IsBackgroundEditMode.Value && !vm!.IsAreaAdding.Value && !vm.IsSpeakerEditMode.Value,
					    MouseDownAction = _ =>
					    {
						    center = vm!.Center.Value;
						    vm?.SelectSelfCommand.Execute();
					    },
					    MouseMoveAction = e =>
					    {
						    // A locked marker is still selected on press but does not move.
						    if (_isLocked) return;
						    
						    var currentPoint = e.CurrentPointFromParent;
						    // The new centre is the pointer offset since press, divided by zoom
						    // and offset by 250 on each axis. Example: moving (100, 50) at zoom 2
						    // gives (50, 25), then (300, 275).
						    var diff = currentPoint - e.MouseDownPoint;
						    diff /= _roomZoomScale;
						    diff += new Vector(250.0 , 250.0);
						    vm!.Center.Value = new Point(diff.X, diff.Y);
					    },
					    MouseUpAction = e =>
					    {
						    // The confirm command fires only when the centre differs from the
						    // press-time value, so a click without movement confirms nothing.
						    if (center != vm!.Center.Value)
							    vm!.DeviceCenterConfirmedCommand.Execute();
					    }
				    });

		    mouseEnter.Subscribe(e =>
			    {
				    vm?.MouseHoverEnterCommand.Execute();
			    })
			    .AddTo(Disposable);

		    mouseLeave.Subscribe(e =>
			    {
				    vm?.MouseHoverLeaveCommand.Execute();
			    })
			    .AddTo(Disposable);

		    // Frozen Freezables can no longer be changed, so the same dash arrays, brushes and
		    // shadow can be assigned again and again by ShowStateChanged.
		    _defaultDash.Freeze();
		    _boldDash.Freeze();
		    _noDash.Freeze();
		    _defaultFillBrush.Freeze();
		    _muteFillBrush.Freeze();
		    _muteShadowEffect.Freeze();
	    }

	    /// <summary>
	    /// A selected zone jumps to 255. Otherwise every zone not at 255, plus the updated one,
	    /// moves down by one, and pushing to the bottom places it two below the lowest index seen
	    /// before that shift. Example: indices 0, -1 and an updated zone at 255 become -1, -2 and
	    /// 254, and a push to bottom sets -3.
	    /// </summary>
	    public void UpdateBeamAreaZIndex(RectAreaControl updatedArea, bool isSelected, bool isPushToBottom)
		{
		    if (isSelected)
		    {
				Panel.SetZIndex(updatedArea, 255);
				return;
		    }
		    
			const int TOO_LARGE = Int32.MaxValue;
		    var bottomIdx = TOO_LARGE;
		    _dynamicItems.Concat(_separateChItems).Concat(_exclusionItems).Concat(_cameraItems).ForEach(x =>
		    {
		    	var idx = Panel.GetZIndex(x);
			    
		    	if(bottomIdx > idx) bottomIdx = idx;
		    	if(idx != 255 || updatedArea == x) Panel.SetZIndex(x, idx - 1);
		    });

		    if (isPushToBottom)
				Panel.SetZIndex(updatedArea, bottomIdx - 2);
	    }

	    /// <summary>
	    /// Rebuilds the icon transform and control geometry from the current fields; it is called
	    /// after every field change, so it needs no arguments.
	    /// </summary>
	    private void UpdateVisual()
	    {
		    var zoomAndRotateTransform = new TransformGroup();
		    // The icon never shrinks below half size. Example: at zoom 0.3 the control is 150 wide
		    // but the icon is still scaled by 0.5.
		    var scaleTransform = new ScaleTransform(
			    _roomZoomScale < 0.5 ? 0.5 : _roomZoomScale,
			    _roomZoomScale < 0.5 ? 0.5 : _roomZoomScale,
			    Microphone.Width / 2,
			    Microphone.Height / 2);
		    zoomAndRotateTransform.Children.Add(scaleTransform);
		    
		    // The icon canvas is 40 by 40, so using Width for both coordinates still rotates about
		    // its centre.
		    var rotateTransform = new RotateTransform(_horizontalAngle, Microphone.Width / 2, Microphone.Width / 2);
		    zoomAndRotateTransform.Children.Add(rotateTransform);

		    Microphone.RenderTransform = zoomAndRotateTransform;

		    var pixelDiameter = CalcSoundCollectionDiameterPixel();
		    // The control is a square of 500 times the zoom, and the pickup circle is centred
		    // inside it.
		    Width = 500.0 * _roomZoomScale;
		    Height = 500.0 * _roomZoomScale;
		    
		    SoundCollectField.Width = pixelDiameter;
		    SoundCollectField.Height = pixelDiameter;
		    
		    // Placement centres the square on the zoomed centre point. Example: centre (1000, 600)
		    // at zoom 0.5 gives a 250 square at left 375 and top 175.
		    Canvas.SetLeft(this, (_center.X * _roomZoomScale) - (Width / 2.0));
		    Canvas.SetTop(this, (_center.Y * _roomZoomScale) - (Height / 2.0));
		    
		    ChangeMicIcon();
	    }

    	/// <summary>
    	/// Restyles the pickup circle, tooltip and zones for the current show state, then layers
    	/// the mute look over that style.
    	/// </summary>
    	private void ShowStateChanged()
    	{
    		// Applies one border thickness and alpha to every zone; non-zone children are skipped.
    		void ChangeBeamOpacity(int thickness, double alpha)
		    {
				foreach (var childComponent in ChannelsCanvas.Children)
				{
					if (childComponent is not RectAreaControl rectAreaControl)
						continue;
						
					rectAreaControl.ApplyToolTipAlpha(alpha);
					rectAreaControl.AreaBorderThickness = thickness;
					rectAreaControl.AreaAlpha = alpha;
					rectAreaControl.InvalidateVisual();
				}
		    }

		    // Neutral_ states and Undefined keep a grey 1-pixel stroke, Floating_Selected a grey
		    // 2-pixel one, and the rest a 2-pixel stroke in the device colour; the tooltip shows
		    // only for Floating_Neutral and Floating_Selected, and zones dim to 0.4 only for
		    // Neutral_Floating and Neutral_Selected.
		    switch (ShowState)
		    {
			    case DeviceShowState.Neutral_Neutral:
				    SoundCollectField.Stroke = DmmColorScheme.GrayScale500; 
				    SoundCollectField.StrokeThickness = 1.0;
				    ToolTipLabel.Visibility = Visibility.Hidden;
					ChangeBeamOpacity(1, 1.0);
				    break;
			    case DeviceShowState.Neutral_Floating:
				    SoundCollectField.Stroke = DmmColorScheme.GrayScale500; 
				    SoundCollectField.StrokeThickness = 1.0;
			    	ToolTipLabel.Visibility = Visibility.Hidden;
					ChangeBeamOpacity(1, 0.4);
				    break;
			    case DeviceShowState.Neutral_Selected:
				    SoundCollectField.Stroke = DmmColorScheme.GrayScale500; 
				    SoundCollectField.StrokeThickness = 1.0;
			    	ToolTipLabel.Visibility = Visibility.Hidden;
					ChangeBeamOpacity(1, 0.4);
				    break;
			    case DeviceShowState.Floating_Neutral:
				    SoundCollectField.Stroke = _currentDeviceColorBrush; 
				    SoundCollectField.StrokeThickness = 2.0;
				    ToolTipLabel.Visibility = Visibility.Visible;
					ChangeBeamOpacity(1, 1.0);
				    break;
			    case DeviceShowState.Floating_Selected:
				    SoundCollectField.Stroke = DmmColorScheme.GrayScale500; 
				    SoundCollectField.StrokeThickness = 2.0;
				    ToolTipLabel.Visibility = Visibility.Visible;
					ChangeBeamOpacity(1, 1.0);
				    break;
			    case DeviceShowState.Selected_Neutral:
				    SoundCollectField.Stroke = _currentDeviceColorBrush; 
				    SoundCollectField.StrokeThickness = 2.0;
				    ToolTipLabel.Visibility = Visibility.Hidden;
					ChangeBeamOpacity(1, 1.0);
				    break;
			    case DeviceShowState.Selected_Floating:
				    SoundCollectField.Stroke = _currentDeviceColorBrush; 
				    SoundCollectField.StrokeThickness = 2.0;
				    ToolTipLabel.Visibility = Visibility.Hidden;
					ChangeBeamOpacity(1, 1.0);
				    break;
			    case DeviceShowState.Undefined:
				    SoundCollectField.Stroke = DmmColorScheme.GrayScale500; 
				    SoundCollectField.StrokeThickness = 1.0;
				    ToolTipLabel.Visibility = Visibility.Hidden;
					ChangeBeamOpacity(1, 1.0);
				    break;
			    default:
				    throw new ArgumentOutOfRangeException();
		    }

		    // The dash choice reads the thickness the switch just set, so the switch must run
		    // first.
		    if (_isMute)
		    {
			    // Dash lengths scale with stroke thickness, so 6,2 at 1 pixel and 3,1 at 2 pixels
			    // both draw 6-pixel dashes with 2-pixel gaps.
			    SoundCollectField.StrokeDashArray =
				    Math.Abs(SoundCollectField.StrokeThickness - 1.0) < double.Epsilon ? _defaultDash : _boldDash;
				SoundCollectField.Fill = _muteFillBrush;
				MicrophoneIcon.Effect = _muteShadowEffect;
		    }
		    else
		    {
			    SoundCollectField.StrokeDashArray = _noDash;
			    SoundCollectField.Fill = _defaultFillBrush;
			    MicrophoneIcon.Effect = null;
		    }
	    }
	    
	    /// <summary>
	    /// The setter reapplies the style even when the value does not change.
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

	    /// <summary>
	    /// Returns a factor that scales the full pickup circle by the vertical gap between mounting
	    /// height and view level; a gap of zero or less collapses the circle to zero.
	    /// </summary>
	    private double CalcViewLevelDependentScale()
	    {
		    var heightDiff = _installationHeightMillimeter - _viewLevelMillimeter;
		    if (heightDiff <= 0.0)
			    return 0.0;

		    var radian = _angleOfSoundCollectionArea * Math.PI / 180.0;
		    // Below sin(angle) times 5000 the factor is gap times cot(angle) over 5000. Example:
		    // angle 30 and gap 2000 are under 2500, so 4000 times cos 30 over 5000 gives about
		    // 0.693.
		    if (heightDiff < Math.Sin(radian) * 5000.0)
		    {
			    var semiMajorAxis = heightDiff / Math.Sin(radian);
			    return (Math.Cos(radian) * semiMajorAxis) / 5000.0;
		    }

		    // Otherwise the factor is sqrt(1 - (gap/5000)^2). Example: gap 3000 gives 0.8. A gap
		    // above 5000 collapses the circle to zero.
		    return Math.Sqrt(Math.Max(0.0, 1.0  - Math.Pow(heightDiff / 5000.0, 2.0)));
	    }
	    
	    /// <summary>
	    /// Example: zoom 1 and a factor of 0.8 give a 400-pixel diameter inside the 500-pixel
	    /// square.
	    /// </summary>
	    private double CalcSoundCollectionDiameterPixel()
	    {
		    return 500.0 * _roomZoomScale * CalcViewLevelDependentScale();
	    }
	    
	    /// <summary>
	    /// Mute overrides all other states; otherwise Disconnected or Missing choose the
	    /// disconnected icon, ConnectedOffline or PowerSaveMode the offline icon, and any other
	    /// state the online icon. An unlisted colour type throws.
	    /// </summary>
	    private void ChangeMicIcon()
	    {
		    if (_isMute)
		    {
			    MicrophoneIcon.Source = DmmIcons.MutedDeviceIcon;
			    return;
		    }

		    var isDisconnected = _connectionState is DeviceConnectionState.Disconnected or DeviceConnectionState.Missing;
		    var isConnectedOffline = _connectionState is DeviceConnectionState.ConnectedOffline or DeviceConnectionState.PowerSaveMode;
		    switch (_currentDeviceColorType)
		    {
			    case DeviceColorType.Green:
			    {
				    MicrophoneIcon.Source = isDisconnected
					    ? DmmIcons.GreenDeviceDisconnectedIcon
					    : isConnectedOffline
						    ? DmmIcons.GreenDeviceConnectedOfflineIcon
						    : DmmIcons.GreenDeviceConnectedOnlineIcon;

				    break;
			    }
			    case DeviceColorType.Yellow:
			    {
				    MicrophoneIcon.Source = isDisconnected
					    ? DmmIcons.YellowDeviceDisconnectedIcon
					    : isConnectedOffline
						    ? DmmIcons.YellowDeviceConnectedOfflineIcon
						    : DmmIcons.YellowDeviceConnectedOnlineIcon;
				    break;
			    }
			    case DeviceColorType.Red:
			    {
				    MicrophoneIcon.Source = isDisconnected
					    ? DmmIcons.RedDeviceDisconnectedIcon
					    : isConnectedOffline
						    ? DmmIcons.RedDeviceConnectedOfflineIcon
						    : DmmIcons.RedDeviceConnectedOnlineIcon;
				    break;
			    }
			    case DeviceColorType.Pink:
			    {
				    MicrophoneIcon.Source = isDisconnected
					    ? DmmIcons.PinkDeviceDisconnectedIcon
					    : isConnectedOffline
						    ? DmmIcons.PinkDeviceConnectedOfflineIcon
						    : DmmIcons.PinkDeviceConnectedOnlineIcon;
				    break;
			    }
			    case DeviceColorType.Blue:
			    {
				    MicrophoneIcon.Source = isDisconnected
					    ? DmmIcons.BlueDeviceDisconnectedIcon
					    : isConnectedOffline
						    ? DmmIcons.BlueDeviceConnectedOfflineIcon
						    : DmmIcons.BlueDeviceConnectedOnlineIcon;
				    break;
			    }
			    case DeviceColorType.Cyan:
			    {
				    MicrophoneIcon.Source = isDisconnected
					    ? DmmIcons.CyanDeviceDisconnectedIcon
					    : isConnectedOffline
						    ? DmmIcons.CyanDeviceConnectedOfflineIcon
						    : DmmIcons.CyanDeviceConnectedOnlineIcon;
				    break;
			    }
			    default:
				    throw new ArgumentOutOfRangeException();
		    }
	    }

	    /// <summary>
	    /// Ends every subscription and drag handler in one call; zone controls are disposed only
	    /// when their collection removes or resets them.
	    /// </summary>
	    public void Dispose()
	    {
		    Disposable.Dispose();
	    }
	    
	    /// <summary>
	    /// Latest values pushed by the view model; UpdateVisual and ShowStateChanged read only
	    /// these fields, never the view model.
	    /// </summary>
	    private          DeviceShowState     _showState;
	    private          Point               _center;
	    private          double              _roomZoomScale;
	    private          double              _installationHeightMillimeter = 0.0;
	    private          double              _viewLevelMillimeter          = 0.0;
	    private          bool                _isLocked                    = false;
	    private          bool                _isMute                      = false;

    	private          DeviceConnectionState _connectionState = DeviceConnectionState.Disconnected;

    	/*
	    * 희망 수평각 [-170, 180]
	    * [0] 음성 집음 장치가 설치된 룸의 가로변을 기준으로 시계 방향 측 각도를 회전각(양)[°] 으로 표시합니다.
	    * [-170] 음성 집음 장치가 설치된 룸의 가로변을 기준으로 반시계 방향 측 각도를 회전각(음)[°] []으로 표시합니다.
	    */
	    private int _horizontalAngle = 0;
	    /// <summary>
	    /// Degrees; converted to radians in CalcViewLevelDependentScale.
	    /// </summary>
	    private int _angleOfSoundCollectionArea = 0;

	    private DigitalMicrophoneManager.Enums.DeviceColorType _currentDeviceColorType;
	    private SolidColorBrush _currentDeviceColorBrush = Brushes.Transparent;

	    /// <summary>
	    /// Each list holds the zone controls of one view-model collection in the same order,
	    /// because removal is by index.
	    /// </summary>
	    private readonly List<RectAreaControl> _dynamicItems = new();
	    
	    private readonly List<RectAreaControl> _separateChItems = new();
	    
	    private readonly List<RectAreaControl> _exclusionItems = new();
	    
	    private readonly List<RectAreaControl> _cameraItems = new();

	    /// <summary>
	    /// Dash patterns are in units of stroke thickness; the default one goes with the 1-pixel
	    /// stroke and the bold one with the 2-pixel stroke.
	    /// </summary>
	    private readonly DoubleCollection _defaultDash = new(new List<double> { 6, 2 });
	    private readonly DoubleCollection _boldDash = new(new List<double> { 3, 1 });
	    private readonly DoubleCollection _noDash = new();

	    private readonly SolidColorBrush _defaultFillBrush = new(Color.FromArgb(0x52, 0xE4, 0xE4, 0xE4)); // #52E4E4E4
	    /// <summary>
	    /// A muted circle is drawn with a transparent fill, so only its dashed outline shows.
	    /// </summary>
	    private readonly SolidColorBrush _muteFillBrush = new(Colors.Transparent);
		private readonly DropShadowEffect _muteShadowEffect = new()
		{
			BlurRadius = 10.0,
			Color = Colors.Black,
			Direction = 0,   // 가운데로 모이게
			ShadowDepth = 0
		};
	    
    	/// <summary>
    	/// Collects every subscription made by this control so Dispose can release them together.
    	/// </summary>
    	private CompositeDisposable Disposable { get; } = new();
    }
}
