/*
 * One tab group: a header, a visibility flag and an ObservableCollection of LauncherItems whose
 * slots may hold blank placeholders. Header and IsVisible raise PropertyChanged on every set,
 * while Icon and IconColor are runtime-only and excluded from JSON.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text.Json.Serialization;
using System.Windows;

namespace ORSMPad
{
    public class TabGroupItem : INotifyPropertyChanged
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();

        private string _header = "新しいタブ";
        public string Header 
        { 
            get => _header; 
            set 
            { 
                _header = value;
                OnPropertyChanged(nameof(Header));
            } 
        }

        private bool _isVisible = true;
        public bool IsVisible 
        { 
            get => _isVisible; 
            set 
            {
                _isVisible = value;
                OnPropertyChanged(nameof(IsVisible));
            }
        }

        [JsonIgnore]
        public string? Icon { get; set; }

        /// <summary>
        /// Computed from Icon, but the Icon setter raises no notification, so changing Icon later
        /// does not update bindings to this property.
        /// </summary>
        [JsonIgnore]
        public Visibility IconVisibility => string.IsNullOrEmpty(Icon) ? Visibility.Collapsed : Visibility.Visible;

        public bool IsDuplicateTab { get; set; } = false;

        [JsonIgnore]
        public string IconColor { get; set; } = "#FF9800";

        /// <summary>
        /// Slot replacements and additions raise collection change events, so views of a tab follow
        /// the edit dialog's filling and vacating of slots.
        /// </summary>
        public ObservableCollection<LauncherItem> Items { get; set; } = new ObservableCollection<LauncherItem>();

        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
