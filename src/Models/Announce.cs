/*
 * Announcement with a title, summary, detail and release time, keyed by a Guid through
 * FullAuditedEntity; each setter raises a change notification only when the new value differs.
 */
using Lantatro.App.AbpModels;
using System;

namespace Lantatro.App.Models
{
    public class Announce : FullAuditedEntity<Guid>
    {
        private string _title;
        public string Title
        {
            get { return _title; }
            set
            {
                // Ordinal, case-sensitive comparison: changing only the letter case still
                // notifies, while null to null does not.
                if (string.Equals(_title, value)) return;
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        private string _summary;
        public string Summary
        {
            get { return _summary; }
            set
            {
                if (string.Equals(_summary, value)) return;
                _summary = value;
                OnPropertyChanged(nameof(Summary));
            }
        }

        private string _detail;
        public string Detail
        {
            get { return _detail; }
            set
            {
                if (string.Equals(_detail, value)) return;
                _detail = value;
                OnPropertyChanged(nameof(Detail));
            }
        }

        private DateTime _releaseTime;
        public DateTime ReleaseTime
        {
            get { return _releaseTime; }
            set
            {
                // DateTime.Equals compares ticks only, so a value that differs just in Kind counts
                // as unchanged and raises nothing.
                if (DateTime.Equals(_releaseTime, value)) return;
                _releaseTime = value;
                OnPropertyChanged(nameof(ReleaseTime));
            }
        }
    }
}
