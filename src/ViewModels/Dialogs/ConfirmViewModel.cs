/*
 * View model for a two-button confirm dialog. Cancel stores false and Confirm stores true in
 * Result, then both call CloseAction so the host can read the choice. Result starts false, so a
 * dialog closed without either button also reads as not confirmed.
 */
using Lantatro.App.Models;
using MahApps.Metro.IconPacks;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Windows.Media;

namespace Lantatro.App.ViewModels.Dialogs
{
    public class ConfirmViewModel : BindableBase, HandyControl.Tools.Extension.IDialogResultable<bool>
    {
        private bool _result;
        private Action _closeAction;
        private string _title;
        private string _contentText;
        private string _cancelButtonText;
        private string _confirmButtonText;
        private PackIconMaterialKind _icon;
        private Brush _iconColor;

        /// <summary>
        /// Each read builds a new command. CloseAction is read only when the button runs, so it
        /// must be set first.
        /// </summary>
        public DelegateCommand CancelCommand => new DelegateCommand(() =>
        {
            Result = false;
            CloseAction.Invoke();
        });

        public DelegateCommand ConfirmCommand => new DelegateCommand(() =>
        {
            Result = true;
            CloseAction.Invoke();
        });

        public bool Result
        {
            get => _result;
            set => SetProperty(ref _result, value);
        }

        public Action CloseAction
        {
            get => _closeAction;
            set
            {
                // Notifying both command properties makes bindings fetch fresh commands after the
                // close action changes. Nothing is raised when the same action is set again, since
                // SetProperty then returns false.
                if (SetProperty(ref _closeAction, value))
                {
                    RaisePropertyChanged(nameof(CancelCommand));
                    RaisePropertyChanged(nameof(ConfirmCommand));
                }
            }
        }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public string ContentText
        {
            get => _contentText;
            set => SetProperty(ref _contentText, value);
        }

        public string CancelButtonText
        {
            get => _cancelButtonText;
            set => SetProperty(ref _cancelButtonText, value);
        }

        public string ConfirmButtonText
        {
            get => _confirmButtonText;
            set => SetProperty(ref _confirmButtonText, value);
        }

        public PackIconMaterialKind Icon
        {
            get => _icon;
            set => SetProperty(ref _icon, value);
        }

        public Brush IconColor
        {
            get => _iconColor;
            set => SetProperty(ref _iconColor, value);
        }
    }
}
