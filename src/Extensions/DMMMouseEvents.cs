/*
 * Turns WPF mouse events on a UIElement into Rx observables and builds a drag gesture on top of
 * them. HandleDrag chains three of these streams: an accepted left-button down captures the mouse
 * and records start points, each later move reports positions and the step since the last move,
 * and a mouse up ends the pass. Move and up events come from DragArgs.ParentElem when it is set,
 * otherwise from the element itself. The subscription is added to DragArgs.Disposable, and
 * disposing it detaches every handler.
 */
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using Reactive.Bindings.Extensions;

namespace DigitalMicrophoneManager.Extensions;

internal static class DMMMouseEvents
{
    /// <summary>
    /// Subscribing attaches a handler to the routed event and disposing detaches it; the conversion
    /// lambda drops the sender so only the event args flow downstream, a pattern the other wrappers
    /// repeat.
    /// </summary>
    public static IObservable<MouseEventArgs> MouseEnterObservable(this UIElement elem)
    {
        return Observable.FromEvent<MouseEventHandler, MouseEventArgs>(
            h => new MouseEventHandler((s, e) => h(e)),
            handler => elem.MouseEnter += handler,
            handler => elem.MouseEnter -= handler);
    }

    public static IObservable<MouseEventArgs> MouseLeaveObservable(this UIElement elem)
    {
        return Observable.FromEvent<MouseEventHandler, MouseEventArgs>(
            h => new MouseEventHandler((s, e) => h(e)),
            handler => elem.MouseLeave += handler,
            handler => elem.MouseLeave -= handler);
    }

    public static IObservable<MouseButtonEventArgs> MouseLeftButtonDownObservable(this UIElement elem)
    {
        return Observable.FromEvent<MouseButtonEventHandler, MouseButtonEventArgs>(
            h => new MouseButtonEventHandler((s, e) => h(e)),
            handler => elem.MouseLeftButtonDown += handler,
            handler => elem.MouseLeftButtonDown -= handler);
    }

    public static IObservable<MouseButtonEventArgs> MouseRightButtonDownObservable(this UIElement elem)
    {
        return Observable.FromEvent<MouseButtonEventHandler, MouseButtonEventArgs>(
            h => new MouseButtonEventHandler((s, e) => h(e)),
            handler => elem.MouseRightButtonDown += handler,
            handler => elem.MouseRightButtonDown -= handler);
    }

    public static IObservable<MouseEventArgs> MouseMoveObservable(this UIElement elem)
    {
        return Observable.FromEvent<MouseEventHandler, MouseEventArgs>(
            h => new MouseEventHandler((s, e) => h(e)),
            handler => elem.MouseMove += handler,
            handler => elem.MouseMove -= handler);
    }

    public static IObservable<MouseButtonEventArgs> MouseUpObservable(this UIElement elem)
    {
        return Observable.FromEvent<MouseButtonEventHandler, MouseButtonEventArgs>(
            h => new MouseButtonEventHandler((s, e) => h(e)),
            handler => elem.MouseUp += handler,
            handler => elem.MouseUp -= handler);
    }

    /// <summary>
    /// Uses the tunneling preview event, which is raised before the bubbling MouseWheel.
    /// </summary>
    public static IObservable<MouseWheelEventArgs> PreviewMouseWheelObservable(this UIElement elem)
    {
        return Observable.FromEvent<MouseWheelEventHandler, MouseWheelEventArgs>(
            h => new MouseWheelEventHandler((s, e) => h(e)),
            handler => elem.PreviewMouseWheel += handler,
            handler => elem.PreviewMouseWheel -= handler);
    }

    /// <summary>
    /// The callbacks in args receive the gesture; nothing happens until a left-button down passes
    /// ShouldHandle.
    /// </summary>
    public static void HandleDrag(this UIElement elem, DragArgs args)
    {
        // Shared by the down and up closures, so MouseUpAction and ReleaseMouseCapture run only
        // for a drag this element started.
        var isHandling = false;

        // A null ShouldHandle accepts every press; an accepted press is marked Handled so it stops
        // routing to other handlers.
        var mouseDownObs = elem.MouseLeftButtonDownObservable()
            .Where(e => args.ShouldHandle?.Invoke(e) ?? true)
            .Do(e =>
            {
                isHandling = true;
                e.Handled = true;
            });

        // With a parent, moves and releases outside elem's bounds still arrive, since they are
        // read from the larger element.
        var mouseMoveObs = (args.ParentElem?.MouseMoveObservable()
                            ?? elem.MouseMoveObservable());

        var mouseUpObs = args.ParentElem?.MouseUpObservable()
                         ?? elem.MouseUpObservable();

        // Kept in closures across events; each new mouse down overwrites them.
        var dragStartPoint = default(Point);
        var dragStartPointFromTarget = default(Point);
        var mouseMovePoint = default(Point);


        // MouseDownのあとにマウスの移動イベントを取得する
        mouseMoveObs.SkipUntil(mouseDownObs
            .Do(e =>
            {
                // Runs once per accepted press before any move is reported; capturing keeps move
                // and up events flowing to elem even when the pointer leaves it.
                args.MouseDownAction?.Invoke(e);
                elem.CaptureMouse();
                dragStartPoint = e.GetPosition(elem);
                mouseMovePoint = e.GetPosition(elem);
                dragStartPointFromTarget = e.GetPosition(args.TargetElem);
            }))
            .TakeUntil(mouseUpObs
                .Do(e =>
                {
                    // An up with no drag in progress only clears the flag.
                    if (isHandling)
                    {
                        args.MouseUpAction?.Invoke(e);
                        elem.ReleaseMouseCapture();
                    }

                    // TakeUntil completes the pass on this up, and Repeat then resubscribes so the
                    // next accepted press starts a fresh drag.
                    isHandling = false;
                }))
            .Repeat()
            .Subscribe(e =>
            {
                // A move seen with the left button already up is not reported; instead a
                // left-button-up input is sent through user32 mouse_event.
                if (e.LeftButton == MouseButtonState.Released)
                {
                    mouse_event(MouseEventFLeftUp, 0, 0, 0, 0);
                    return;
                }

                var pos = e.GetPosition(elem);
                // MovedVector is the step since the previous report: a press at (10,10) then a
                // move to (15,12) gives (5,2), and a next move to (16,12) gives (1,0).
                args.MouseMoveAction?.Invoke(new DragArgs.MouseMoveArgs()
                {
                    MouseDownPoint = dragStartPoint,
                    MouseDownPointFromTarget = dragStartPointFromTarget,
                    CurrentPoint = pos,
                    CurrentPointFromParent = e.GetPosition(args.ParentElem),
                    CurrentPointFromTarget = e.GetPosition(args.TargetElem),
                    MovedVector = pos - mouseMovePoint,
                });
                mouseMovePoint = pos;
            })
            .AddTo(args.Disposable);
    }

#region PInvoke

    /// <summary>
    /// Win32 flag for a left-button-up in mouse_event.
    /// </summary>
    private const int MouseEventFLeftUp = 0x0004;

    [DllImport("user32.dll")]
    private static extern void mouse_event(int dwFlags, int dx, int dy, int cButtons, int dwExtraInfo);

#endregion

    /// <summary>
    /// Carries HandleDrag's settings and callbacks; every callback is optional and skipped when
    /// null.
    /// </summary>
    public class DragArgs(UIElement parentElem, ICollection<IDisposable> disposable, UIElement? targetElem = null)
    {
        public readonly UIElement? ParentElem = parentElem;
        public readonly ICollection<IDisposable> Disposable = disposable;
        public readonly UIElement? TargetElem = targetElem;
        public Func<MouseButtonEventArgs, bool>? ShouldHandle;
        public Action<MouseButtonEventArgs>? MouseDownAction;
        public Action<MouseMoveArgs>? MouseMoveAction;
        public Action<MouseButtonEventArgs>? MouseUpAction;

        public struct MouseMoveArgs
        {
            /// <summary>
            /// MouseDownされた時のPoint
            /// </summary>
            public Point MouseDownPoint;

            /// <summary>
            /// TargetElemでMouseDownされた時のPoint
            /// </summary>
            public Point MouseDownPointFromTarget;

            /// <summary>
            /// 現在のMouseMoveのPoint
            /// </summary>
            public Point CurrentPoint;

            /// <summary>
            /// 現在のMouseMoveのparentElemからの位置のPoint
            /// </summary>
            public Point CurrentPointFromParent;

            /// <summary>
            /// 現在のMouseMoveのtargetElemからの位置のPoint
            /// </summary>
            public Point CurrentPointFromTarget;

            /// <summary>
            /// 前回のMouseMove(またはMouseDown)からの移動量
            /// </summary>
            public Vector MovedVector;
        }
    }
}
