/*
 * Customer holds a balance and proxy usage counters as bindable properties that raise change
 * notifications only when a value actually changes. CheckTodayUsed resets the daily counter once
 * the last use falls on an earlier local calendar day.
 */
using Prism.Mvvm;
using System;

// ReSharper disable once CheckNamespace
namespace Lantatro.App.Models
{
    public class Customer : BindableBase
    {
        public long Balance
        {
            get => balance;
            set
            {
                if (balance == value) return;
                balance = value;
                OnPropertyChanged(nameof(Balance));
            }
        }

        public long TotalUsedProxy
        {
            get => totalUsedProxy;
            set
            {
                if (totalUsedProxy == value) return;
                totalUsedProxy = value;
                OnPropertyChanged(nameof(TotalUsedProxy));
            }
        }

        public long TodayUsedProxy
        {
            get => todayUsedProxy;
            set
            {
                if (todayUsedProxy == value) return;
                todayUsedProxy = value;
                OnPropertyChanged(nameof(TodayUsedProxy));
            }
        }

        public DateTime? LastUsedTime
        {
            get => lastUsedTime;
            set
            {
                // Nullable comparison treats two nulls as equal, so clearing an already empty time
                // raises no notification.
                if (LastUsedTime == value) return;
                lastUsedTime = value;
                OnPropertyChanged(nameof(LastUsedTime));
            }
        }

        /// <summary>
        /// Compares local calendar dates only, so a last use at 23:59 yesterday followed by a check
        /// at 00:01 today resets the counter. A null LastUsedTime falls back to now, so it never
        /// triggers a reset. LastUsedTime itself is left unchanged.
        /// </summary>
        public void CheckTodayUsed()
        {
            var dt = LastUsedTime ?? DateTime.Now;
            if (dt.Date != DateTime.Now.Date)
            {
                TodayUsedProxy = 0;
            }
        }

        private long balance;
        private long totalUsedProxy;
        private long todayUsedProxy;
        private DateTime? lastUsedTime;
    }
}
