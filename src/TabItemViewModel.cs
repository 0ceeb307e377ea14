/*
 * Wraps one tab group for the tab-list dialog. It holds copies of the tab's display values and a
 * reference to the original TabGroupItem.
 */
using System.ComponentModel;
using System.Windows;
using System.Runtime.CompilerServices;

namespace ORSMPad
{
    public class TabItemViewModel : INotifyPropertyChanged
    {
        private bool _isVisible;

        public string Header { get; set; } = string.Empty;
        public string? Icon { get; set; }
        public Visibility IconVisibility => string.IsNullOrEmpty(Icon) ? Visibility.Collapsed : Visibility.Visible;
        public string IconColor { get; set; } = "#FF9800";
        public int ItemCount { get; set; }
        public TabGroupItem OriginalTab { get; set; } = new TabGroupItem();

        /// <summary>
        /// Only IsVisible raises PropertyChanged. Later changes to the other properties are not
        /// announced to bindings.
        /// </summary>
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                _isVisible = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string? name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
