/*
 * An equalizer chart built on the LiveCharts CartesianChart; both members only defer to the base
 * chart.
 */
using LiveCharts.Wpf;
using System.Windows.Input;

namespace DigitalMicrophoneManager.Views.CustomControls
{
    public class AudioEQChart : CartesianChart
    {
        public AudioEQChart() : base()
        {

        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
        }
    }
}
