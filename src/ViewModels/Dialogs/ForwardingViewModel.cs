/*
 * View model for the dialog that lists port forwardings. The list and the selection drive two
 * actions: FreeOne frees the selected entry and FreeAll frees every entry still in use. Each shows
 * a localized message only when something was freed. CloseCommand always sets Result true and
 * calls CloseAction, which the host must set first.
 */
using Lantatro.App.Managers;
using Lantatro.App.Services;
using Lantatro.NetProxy.Listeners;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Lantatro.App.ViewModels.Dialogs
{
    public class ForwardingViewModel : BindableBase, HandyControl.Tools.Extension.IDialogResultable<bool>
    {
        private readonly I18nService _i18n;
        private bool _result;
        private Action _closeAction;
        private ObservableCollection<Models.PortForwarding> _forwardings = new ObservableCollection<Models.PortForwarding>();
        private Models.PortForwarding _selectedForwarding;

        public DelegateCommand FreeOneCommand { get; }
        public DelegateCommand FreeAllCommand { get; }
        public DelegateCommand CloseCommand { get; }
        public DelegateCommand<Models.PortForwarding> SelectCommand { get; }

        public bool Result
        {
            get => _result;
            set => SetProperty(ref _result, value);
        }

        public Action CloseAction
        {
            get => _closeAction;
            set => SetProperty(ref _closeAction, value);
        }

        public ObservableCollection<Models.PortForwarding> Forwardings
        {
            get => _forwardings;
            set => SetProperty(ref _forwardings, value);
        }

        public Models.PortForwarding SelectedForwarding
        {
            get => _selectedForwarding;
            set => SetProperty(ref _selectedForwarding, value);
        }

        public ForwardingViewModel(I18nService i18N)
        {
            _i18n = i18N;
            // ObservesProperty re-evaluates CanFreeOne whenever SelectedForwarding changes, so the
            // button is enabled only while an item is selected.
            FreeOneCommand = new DelegateCommand(FreeOne, CanFreeOne).ObservesProperty(() => SelectedForwarding);
            FreeAllCommand = new DelegateCommand(FreeAll);
            CloseCommand = new DelegateCommand(Close);
            SelectCommand = new DelegateCommand<Models.PortForwarding>(Select);
        }

        private void FreeOne()
        {
            if (SelectedForwarding == null) return;
            // A selected entry that is not in use is left alone, and no message appears.
            if (SelectedForwarding.Using)
            {
                SelectedForwarding.Free();
                MessageManager.Info(_i18n.L("Text.Forwarding.Message.FreeOne"));
            }
        }

        private bool CanFreeOne()
        {
            return SelectedForwarding != null;
        }

        private void FreeAll()
        {
            // Returning early keeps the message from showing for an empty list or one with no
            // entry in use.
            if (!Forwardings.Any(x => x.Using)) return;
            foreach (var item in Forwardings)
            {
                if (item.Using)
                {
                    item.Free();
                }
            }
            MessageManager.Info(_i18n.L("Text.Forwarding.Message.FreeAll"));
        }

        private void Close()
        {
            Result = true;
            CloseAction.Invoke();
        }

        /// <summary>
        /// Lets a row command set the selection directly, which in turn refreshes FreeOneCommand's
        /// enabled state.
        /// </summary>
        private void Select(Models.PortForwarding forwarding)
        {
            SelectedForwarding = forwarding;
        }
    }
}
