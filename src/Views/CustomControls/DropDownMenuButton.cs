/*
 * A toggle button that opens its DropDownContextMenu when checked and closes it when unchecked. A
 * property-change subscription hooks the Closed event of each menu assigned, so closing the menu
 * any way unchecks the button. Losing focus also unchecks it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

namespace DigitalMicrophoneManager.Views.CustomControls;

internal class DropDownMenuButton : ToggleButton
{
    public DropDownMenuButton()
    {
        var descriptor = DependencyPropertyDescriptor.FromProperty(
            DropDownContextMenuProperty,
            typeof(DropDownMenuButton)
        );
        // Runs on each assignment of DropDownContextMenu and subscribes to the new menu's Closed
        // event.
        EventHandler handler = (s, e) =>
        {
            if (DropDownContextMenu != null)
            {
                DropDownContextMenu.Closed += DropDownContextMenu_Closed;
            }
        };
        descriptor.AddValueChanged(this, handler);
        // Removing before adding leaves a single registration on first load, when the
        // constructor's registration is still in place. Unloaded drops it, and a later Loaded
        // restores it.
        Loaded += (s, e) =>
        {
            descriptor.RemoveValueChanged(this, handler);
            descriptor.AddValueChanged(this, handler);
        };
        Unloaded += (s, e) => descriptor.RemoveValueChanged(this, handler);
    }

    public ContextMenu DropDownContextMenu
    {
        get { return (ContextMenu)GetValue(DropDownContextMenuProperty); }
        set { SetValue(DropDownContextMenuProperty, value); }
    }

    public static readonly DependencyProperty DropDownContextMenuProperty =
        DependencyProperty.Register(
            "DropDownContextMenu",
            typeof(ContextMenu),
            typeof(DropDownMenuButton),
            new UIPropertyMetadata(null)
        );

    /// <summary>
    /// These are plain CLR properties, so XAML can set them but cannot bind them.
    /// </summary>
    public double MenuHorizontalOffset { get; set; }

    public PlacementMode MenuPlacementMode { get; set; }

    protected override void OnClick()
    {
        base.OnClick();

        if (DropDownContextMenu == null)
        {
            return;
        }

        DropDownContextMenu.PlacementTarget = this;
        DropDownContextMenu.Placement = MenuPlacementMode;
        DropDownContextMenu.HorizontalOffset = MenuHorizontalOffset;
        // base.OnClick has already toggled IsChecked, so the menu opens if the button became
        // checked and closes if it became unchecked. A null state counts as unchecked.
        DropDownContextMenu.IsOpen = IsChecked.GetValueOrDefault();
    }

    private void DropDownContextMenu_Closed(object sender, RoutedEventArgs e)
    {
        IsChecked = false;
    }

    protected override void OnLostFocus(RoutedEventArgs e)
    {
        base.OnLostFocus(e);
        IsChecked = false;
    }
}
