/*
 * View model for a text prompt dialog. The user edits Text, OK copies it into Result, Cancel sets
 * Result to null, and both then call CloseAction. A null Result therefore means cancelled, except
 * that OK with Text never set also gives null.
 */
using Lantatro.App.Models;
using MahApps.Metro.IconPacks;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Windows.Media;

namespace Lantatro.App.ViewModels.Dialogs
{
    public class PromptViewModel : BindableBase, HandyControl.Tools.Extension.IDialogResultable<string>
    {
        private string _result;
        /// <summary>
        /// Commands are rebuilt on each read and read CloseAction only when run, so the host must
        /// set it before either button is pressed.
        /// </summary>
        public DelegateCommand CancelCommand => new DelegateCommand(() =>
        {
            Result = null;
            CloseAction.Invoke();
        });

        public DelegateCommand OkCommand => new DelegateCommand(() =>
        {
            Result = Text;
            CloseAction.Invoke();
        });

        public string Result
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
                // Raising both command names makes bindings fetch fresh commands once the close
                // action is set.
                if (SetProperty(ref _closeAction, value))
                {
                    RaisePropertyChanged(nameof(CancelCommand));
                    RaisePropertyChanged(nameof(OkCommand));
                }
            }
        }

        private string _title;
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        private string _hint;
        public string Hint
        {
            get => _hint;
            set => SetProperty(ref _hint, value);
        }

        private string _text;
        public string Text
        {
            get => _text;
            set
            {
                // OkCommand is re-raised on each text change, so bindings pick up a new command
                // instance. Its lambda reads Text at run time either way.
                if (SetProperty(ref _text, value))
                {
                    RaisePropertyChanged(nameof(OkCommand));
                }
            }
        }

        private string _cancelButtonText;
        public string CancelButtonText
        {
            get => _cancelButtonText;
            set => SetProperty(ref _cancelButtonText, value);
        }

        private string _okButtonText;
        public string OkButtonText
        {
            get => _okButtonText;
            set => SetProperty(ref _okButtonText, value);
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
