/*
 * View model for a one-button alert dialog. The host fills the title, text, button text, icon and
 * colour, sets CloseAction, and reads Result after the dialog closes. CloseCommand always reports
 * true.
 */
using Lantatro.App.Models;
using MahApps.Metro.IconPacks;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Windows.Media;

namespace Lantatro.App.ViewModels.Dialogs
{
    public class AlertViewModel : BindableBase, HandyControl.Tools.Extension.IDialogResultable<bool>
    {
        private bool _result;
        /// <summary>
        /// A new command is built on every read. The lambda reads CloseAction only when it runs, so
        /// CloseAction must be set before the button is pressed.
        /// </summary>
        public DelegateCommand CloseCommand => new DelegateCommand(() =>
        {
            Result = true;
            CloseAction.Invoke();
        });

        public bool Result
        {
            get => _result;
            set => SetProperty(ref _result, value);
        }

        private Action _closeAction;
        public Action CloseAction
        {
            get => _closeAction;
            set
            {
                // Raising the change for CloseCommand makes bindings fetch a fresh command once
                // the close action is in place.
                if (SetProperty(ref _closeAction, value))
                {
                    RaisePropertyChanged(nameof(CloseCommand));
                }
            }
        }

        private string _title;
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        private string _contentText;
        public string ContentText
        {
            get => _contentText;
            set => SetProperty(ref _contentText, value);
        }

        private string _buttonText;
        public string ButtonText
        {
            get => _buttonText;
            set => SetProperty(ref _buttonText, value);
        }

        private PackIconMaterialKind _icon;
        public PackIconMaterialKind Icon
        {
            get => _icon;
            set => SetProperty(ref _icon, value);
        }

        private Brush _iconColor;
        public Brush IconColor
        {
            get => _iconColor;
            set => SetProperty(ref _iconColor, value);
        }
    }
}
