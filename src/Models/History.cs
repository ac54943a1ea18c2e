/*
 * One proxy the user has connected before, with the user's own remark on it.
 */
using Lantatro.App.AbpModels;
using System;

namespace Lantatro.App.Models
{
    public class History : CreationAuditedAggregateRoot<Guid>
    {
        private Proxy _proxy;
        public Proxy Proxy
        {
            get { return _proxy; }
            set
            {
                if (Equals(_proxy, value)) return;
                _proxy = value;
                OnPropertyChanged(nameof(Proxy));
            }
        }

        private string _remark;
        public string Remark
        {
            get { return _remark; }
            set
            {
                if (string.Equals(_remark, value)) return;
                _remark = value;
                OnPropertyChanged(nameof(Remark));
            }
        }

        public override string ToString()
        {
            return $"{Proxy}\t{Remark}";
        }
    }
}
