/*
 * Slider tick bar that draws exactly what the base TickBar draws and adds no rendering of its own.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace DigitalMicrophoneManager.Views
{
    class AudioChannelSliderTickBar : TickBar
    {
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
        }
    }
}
