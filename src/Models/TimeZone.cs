/*
 * TimeZone is a bindable description of one time zone, holding its IANA identifier, two display
 * strings and an integer offset. Each setter stores the value and raises a change notification
 * through BindableBase only when the value differs. String properties use ordinal comparison, so a
 * change in letter case alone still counts as a change. Offset is kept as a plain int, and no
 * conversion or validation of it happens here.
 */
using Prism.Mvvm;

// ReSharper disable once CheckNamespace
namespace Lantatro.App.Models
{
    public class TimeZone : BindableBase
    {
        public string IanaName
        {
            get => ianaName;
            set
            {
                if (string.Equals(ianaName, value, System.StringComparison.Ordinal)) return;
                ianaName = value;
                OnPropertyChanged(nameof(IanaName));
            }
        }

        public string DisplayName
        {
            get => displayName;
            set
            {
                if (string.Equals(displayName, value, System.StringComparison.Ordinal)) return;
                displayName = value;
                OnPropertyChanged(nameof(DisplayName));
            }
        }

        public string StandardName
        {
            get => standardName;
            set
            {
                if (string.Equals(standardName, value, System.StringComparison.Ordinal)) return;
                standardName = value;
                OnPropertyChanged(nameof(StandardName));
            }
        }

        /// <summary>
        /// The unit of this offset is not fixed by this class; it is stored exactly as given.
        /// </summary>
        public int Offset
        {
            get => offset;
            set
            {
                if (offset == value) return;
                offset = value;
                OnPropertyChanged(nameof(Offset));
            }
        }

        private string ianaName;
        private string displayName;
        private string standardName;
        private int offset;
    }
}
