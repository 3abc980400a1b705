/*
 * Shows and focuses, or hides, a device's name text box when that device item publishes a Prism
 * focus or lost-focus event carrying its row index. Subscriptions are made for the items in
 * DeviceList at construction. They are made again each time ViewRefreshCounter emits. Both
 * handlers go from the row index to the generated ListViewItem, then to its ContentPresenter, and
 * then look up the named box inside the data template.
 */
using DigitalMicrophoneManager.Models;
using DigitalMicrophoneManager.ViewModels;
using DigitalMicrophoneManager.Views.CustomControls;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DigitalMicrophoneManager.Views
{
	/// <summary>
	/// DeviceListControl.xaml の相互作用ロジック
	/// </summary>
	public partial class DeviceListControl
	{
		public DeviceListControl()
		{
			InitializeComponent();

			if (DataContext is not DeviceListControlViewModel vm)
			{
				return;
			}
			foreach (var item in vm.DeviceList)
			{
				// The published int is used as a row index into DevicesListView, so it must match
				// the item's position in the list view.
				item.FocusTextBoxRequest.GetEvent<Prism.Events.PubSubEvent<int>>().Subscribe(FocusTextBox);
				item.LostFocusTextBoxRequest.GetEvent<Prism.Events.PubSubEvent<int>>().Subscribe(LostFocusTextBox);
			}

			EditorStateModel? editorStateModel = EditorStateModel.Instance;
			if (editorStateModel == null)
			{
				return;
			}
			// Items in DeviceList when the counter emits are subscribed again, replacing any earlier subscription.
			editorStateModel.ViewRefreshCounter.Subscribe(_ =>
			{
				foreach (var item in vm.DeviceList)
				{
					item.FocusTextBoxRequest.GetEvent<Prism.Events.PubSubEvent<int>>().Unsubscribe(FocusTextBox);
					item.LostFocusTextBoxRequest.GetEvent<Prism.Events.PubSubEvent<int>>().Unsubscribe(LostFocusTextBox);
					item.FocusTextBoxRequest.GetEvent<Prism.Events.PubSubEvent<int>>().Subscribe(FocusTextBox);
					item.LostFocusTextBoxRequest.GetEvent<Prism.Events.PubSubEvent<int>>().Subscribe(LostFocusTextBox);
				}
			});
		}

		public void FocusTextBox(int index)
		{
			// indexの場所にフォーカスを当てる
			if (index >= DevicesListView.Items.Count)
			{
				return;
			}
			var item = DevicesListView.Items[index];

			// テンプレートをVisualTreeHelper.GetParentで親要素をたどる方法だと取得できないので，ListView⇒ListViewItem，さらにListViewItem⇒ContentPresentorと取得し，
			// ItemsControl.ItemContainerGeneratorでitemの親要素であるContentPresentorを取得し，これの子要素のText_HTextBoxを取得
			if (DevicesListView.ItemContainerGenerator.ContainerFromItem(item) is ListViewItem listViewItem)
			{
				// ListViewItemから指定したコントロールを探す
				ContentPresenter templatedParent = FindVisualChild<ContentPresenter>(listViewItem);
				// The box lives inside the ContentTemplate, so it is found by name relative to the
				// presenter, not through the window's name scope.
				if (templatedParent.ContentTemplate.FindName("DeviceNameTextBox", templatedParent) is InputRestrictionTextBox inputRestrictionTextBox)
				{
					// The box is made visible before Focus is called, because a hidden element
					// cannot take keyboard focus.
					inputRestrictionTextBox.Visibility = Visibility.Visible;
					inputRestrictionTextBox.Focus();
				}
			}
		}

		public void LostFocusTextBox(int index)
		{
			// indexの場所にフォーカスを失わせる
			if (index >= DevicesListView.Items.Count)
			{
				return;
			}
			var item = DevicesListView.Items[index];

			// テンプレートをVisualTreeHelper.GetParentで親要素をたどる方法だと取得できないので，ListView⇒ListViewItem，さらにListViewItem⇒ContentPresentorと取得し，
			// ItemsControl.ItemContainerGeneratorでitemの親要素であるContentPresentorを取得し，これの子要素のText_HTextBoxを取得
			if (DevicesListView.ItemContainerGenerator.ContainerFromItem(item) is ListViewItem listViewItem)
			{
				// ListViewItemから指定したコントロールを探す
				ContentPresenter templatedParent = FindVisualChild<ContentPresenter>(listViewItem);
				if (templatedParent.ContentTemplate.FindName("DeviceNameTextBox", templatedParent) is InputRestrictionTextBox inputRestrictionTextBox)
				{
					// Hidden, unlike Collapsed, keeps the box's layout space, so the row does not
					// change size.
					inputRestrictionTextBox.Visibility = Visibility.Hidden;
				}
			}
		}

		/// <summary>
		/// Searches depth-first, checking each child before descending into it. It returns the
		/// first TChild found, or null if the subtree has none.
		/// </summary>
		private static TChild? FindVisualChild<TChild>(DependencyObject parent) where TChild : DependencyObject
		{
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
			{
				DependencyObject child = VisualTreeHelper.GetChild(parent, i);
				if (child != null && child is TChild tChild)
				{
					return tChild;
				}
				else
				{
					TChild? childOfChild = FindVisualChild<TChild>(child);
					if (childOfChild != null)
						return childOfChild;
				}
			}
			return null;
		}
	}
}
