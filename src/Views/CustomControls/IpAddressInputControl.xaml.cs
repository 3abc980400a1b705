/*
 * Entry of an IPv4 address in four octet boxes. The IPAddress property is bindable (two-way by
 * default) and kept in step with the boxes: setting it fills the boxes (IPAddress.None or null shows
 * four empty boxes, as Misc.ParseIPAddress reads "..." as None), and editing a box sets it to the
 * parsed boxes (IPAddress.Any while they do not form an address). The boxes take digits only; "."
 * moves to the next box, and a box leaving focus is clamped to 0–255. Hosts that read the raw
 * boxes use TextBox0…TextBox3 and the control's bubbling LostFocus.
 */
using DigitalMicrophoneManager.Extensions;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DigitalMicrophoneManager.Views.CustomControls;

public partial class IpAddressInputControl
{
    private readonly TextBox[] _boxes;

    /// <summary>
    /// True while one side (IPAddress or the boxes) is writing the other, so the write does not echo back.
    /// </summary>
    private bool _syncing;

    public IpAddressInputControl()
    {
        InitializeComponent();

        _boxes = new[] { TextBox0, TextBox1, TextBox2, TextBox3 };
        for (var i = 0; i < _boxes.Length; i++)
        {
            var box = _boxes[i];
            var next = i + 1 < _boxes.Length ? _boxes[i + 1] : null;
            box.TextChanged += (s, e) => UpdateAddressFromBoxes();
            box.LostFocus += (s, e) => box.Text = box.Text.ClampIPText();
            box.PreviewTextInput += (s, e) =>
            {
                if (e.Text == ".") next?.Focus();
                e.Handled = !e.Text.All(char.IsDigit);
            };
        }
        UpdateBoxesFromAddress();
    }

    public static DependencyProperty IPAddressProperty =
        DependencyProperty.Register(
            nameof(IPAddress), typeof(IPAddress), typeof(IpAddressInputControl),
            new FrameworkPropertyMetadata(IPAddress.None, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, _) => ((IpAddressInputControl)d).UpdateBoxesFromAddress()));

    public IPAddress IPAddress
    {
        get => (IPAddress)GetValue(IPAddressProperty);
        set => SetValue(IPAddressProperty, value);
    }

    private void UpdateBoxesFromAddress()
    {
        if (_syncing) return;
        _syncing = true;
        var address = IPAddress;
        var bytes = address == null || address.Equals(IPAddress.None) ? null : address.MapToIPv4().GetAddressBytes();
        for (var i = 0; i < _boxes.Length; i++)
            _boxes[i].Text = bytes == null ? "" : bytes[i].ToString();
        _syncing = false;
    }

    private void UpdateAddressFromBoxes()
    {
        if (_syncing) return;
        _syncing = true;
        Misc.ParseIPAddress(string.Join(".", _boxes.Select(b => b.Text.ClampIPText())), out var address);
        IPAddress = address;
        _syncing = false;
    }
}
