/*
 * Holds one tab's membership toggle for the item edit dialog. Only IsBelonging raises
 * PropertyChanged, so Header, TargetTab and ItemCount are meant to be set once, when the row is
 * built.
 */
using System.ComponentModel;

namespace ORSMPad
{
    public class GroupSelectViewModel : INotifyPropertyChanged
    {
        public string Header { get; set; } = string.Empty;
        public TabGroupItem TargetTab { get; set; } = new TabGroupItem();
        public int ItemCount { get; set; }

        private bool _isBelonging;
        public bool IsBelonging
        {
            get => _isBelonging;
            set
            {
                _isBelonging = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsBelonging)));
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
    }
}
