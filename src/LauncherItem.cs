/*
 * One launcher entry with its target path, display text and launch options, serialized with
 * System.Text.Json and bound by WPF through INotifyPropertyChanged. Properties marked JsonIgnore
 * hold runtime state, such as the icon and the broken-link and cut flags, and are not saved. The
 * Type and TargetPath setters also raise notifications for the derived DisplayType and
 * ToolTipText. Clone copies the saved fields and the icon into a new item with its own Id.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;
using System.Windows.Media;

namespace ORSMPad
{
    public class LauncherItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Each new instance gets a fresh GUID; Clone does not copy it, so a clone is a distinct
        /// item.
        /// </summary>
        public string Id { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        /// Title and Comment are plain auto-properties and raise no PropertyChanged when set.
        /// </summary>
        public string Title { get; set; } = string.Empty;

        public string Comment { get; set; } = string.Empty;

        private bool _runAsAdmin = false;
        public bool RunAsAdmin 
        { 
            get => _runAsAdmin;
            set { _runAsAdmin = value; OnPropertyChanged(); }
        }

        private bool _hideInFilter = false;
        public bool HideInFilter 
        { 
            get => _hideInFilter;
            set { _hideInFilter = value; OnPropertyChanged(); }
        }

        private ImageSource? _iconSource = null;
        [JsonIgnore]
        public ImageSource? IconSource
        {
            get => _iconSource;
            set { _iconSource = value; OnPropertyChanged(); }
        }

        private string _arguments = string.Empty;
        public string Arguments 
        { 
            get => _arguments;
            set { _arguments = value; OnPropertyChanged(); }
        }

        private bool _isLinkBroken = false;
        [JsonIgnore]
        public bool IsLinkBroken 
        { 
            get => _isLinkBroken;
            set { _isLinkBroken = value; OnPropertyChanged(); }
        }

        private int _launchCount = 0;
        public int LaunchCount 
        { 
            get => _launchCount;
            set { _launchCount = value; OnPropertyChanged(); }
        }

        private bool _isCut = false;
        [JsonIgnore]
        public bool IsCut 
        { 
            get => _isCut; 
            set 
            {
                // Notifies only on an actual change, as do Type and TargetPath; the other
                // notifying setters raise the event on every assignment.
                if (_isCut != value)
                {
                    _isCut = value; 
                    OnPropertyChanged();
                }
            } 
        }

        private string _accessKeyText = string.Empty;
        public string AccessKeyText 
        { 
            get => _accessKeyText; 
            set { _accessKeyText = value; OnPropertyChanged(); } 
        }

        private bool _isAccessKeyVisible = false;
        public bool IsAccessKeyVisible 
        { 
            get => _isAccessKeyVisible; 
            set { _isAccessKeyVisible = value; OnPropertyChanged(); } 
        }

        private ItemType _type = ItemType.Blank;
        public ItemType Type
        {
            get => _type;
            set
            {
                if (_type != value)
                {
                    _type = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(DisplayType));
                }
            }
        }

        /// <summary>
        /// Empty for a blank or pathless item, otherwise the enum name as written, e.g.
        /// "Application" rather than the upper-cased label the edit dialog shows.
        /// </summary>
        [JsonIgnore]
        public string DisplayType
        {
            get
            {
                if (string.IsNullOrEmpty(TargetPath) || Type == ItemType.Blank)
                    return string.Empty;
                return Type.ToString();
            }
        }

        private string _targetPath = string.Empty;
        public string TargetPath
        {
            get => _targetPath;
            set
            {
                if (_targetPath != value)
                {
                    _targetPath = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(DisplayType));
                    OnPropertyChanged(nameof(ToolTipText));
                }
            }
        }

        /// <summary>
        /// Null rather than an empty string when there is no path.
        /// </summary>
        [JsonIgnore]
        public string? ToolTipText => string.IsNullOrEmpty(TargetPath) ? null : TargetPath;

        public ulong FileId { get; set; } = 0;
        public uint VolumeSerial { get; set; } = 0;

        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string? name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// LaunchCount, the access-key state, IsLinkBroken and IsCut are not copied and start at
        /// their defaults; IconSource is copied by reference, so the clone shares the original's
        /// image object.
        /// </summary>
        public LauncherItem Clone()
        {
            return new LauncherItem
            {
                Title = Title,
                TargetPath = TargetPath,
                Comment = Comment,
                Arguments = Arguments,
                Type = Type,
                RunAsAdmin = RunAsAdmin,
                HideInFilter = HideInFilter,
                FileId = FileId,
                VolumeSerial = VolumeSerial,
                IconSource = IconSource
            };
        }
    }
}
