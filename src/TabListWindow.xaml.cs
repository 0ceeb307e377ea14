/*
 * Lets the user choose which tab groups are visible. Each tab is copied into a TabItemViewModel
 * together with a count of its non-blank items. Check states are edited on these copies and
 * written back to the original tabs only when OK succeeds, so Cancel leaves every tab unchanged.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace ORSMPad
{
    public partial class TabListWindow : Window
    {
        public List<TabItemViewModel> TabViewModels { get; set; } = new List<TabItemViewModel>();

        public TabListWindow(IEnumerable<TabGroupItem> tabs)
        {
            InitializeComponent();

            foreach (var tab in tabs)
            {
                // Counts only items with a non-blank TargetPath. For example, two real items plus
                // one empty slot give 2.
                int count = 0;
                foreach (var item in tab.Items)
                {
                    if (!string.IsNullOrWhiteSpace(item.TargetPath))
                    {
                        count++;
                    }
                }

                TabViewModels.Add(new TabItemViewModel
                {
                    Header = tab.Header,
                    ItemCount = count,
                    IsVisible = tab.IsVisible,
                    Icon = tab.Icon,
                    IconColor = tab.IconColor,
                    OriginalTab = tab
                });
            }

            TabButtonsControl.ItemsSource = TabViewModels;
        }

        private void SelectAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (var t in TabViewModels)
            {
                t.IsVisible = true;
            }
        }

        private void DeselectAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (var t in TabViewModels)
            {
                t.IsVisible = false;
            }
        }

        /// <summary>
        /// When no tab is marked visible, a warning is shown and the window stays open. Otherwise
        /// each flag is copied back to its TabGroupItem.
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Check if at least one tab is selected
            bool anySelected = false;
            foreach (var t in TabViewModels)
            {
                if (t.IsVisible)
                {
                    anySelected = true;
                    break;
                }
            }

            if (!anySelected)
            {
                MessageBox.Show(this, "最低1つのタブを表示状態にしてください。", "確認", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            foreach (var t in TabViewModels)
            {
                t.OriginalTab.IsVisible = t.IsVisible;
            }

            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter and Escape call the same handlers as the buttons, so Enter with nothing
            // selected shows the same warning and keeps the window open.
            if (e.Key == Key.Enter)
            {
                OkButton_Click(sender, e);
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                CancelButton_Click(sender, e);
                e.Handled = true;
            }
        }
    }
}
