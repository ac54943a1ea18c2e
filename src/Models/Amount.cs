/*
 * Bindable balance and remark; each setter stores the value and raises PropertyChanged only when
 * it differs, so bound views refresh without redundant notifications.
 */
using Prism.Mvvm;
using System;

namespace Lantatro.App.Models
{
    public class Amount : BindableBase
    {
        private long _balance;
        public long Balance
        {
            get { return _balance; }
            set
            {
                if (_balance == value) return;
                _balance = value;
                OnPropertyChanged(nameof(Balance));
            }
        }

        private string _remark;
        public string Remark
        {
            get { return _remark; }
            set
            {
                // string.Equals here is ordinal and treats two nulls as equal.
                if (string.Equals(_remark, value)) return;
                _remark = value;
                OnPropertyChanged(nameof(Remark));
            }
        }

    }
}
