/*
 * Holds only the dialog result and the close action the dialog host supplies; nothing in this
 * class sets Result or calls CloseAction.
 */
using HandyControl.Tools.Extension;
using Prism.Mvvm;
using System;

namespace Lantatro.App.ViewModels.Dialogs
{
    public class AnnouncementDetailViewModel : BindableBase, IDialogResultable<bool>
    {
        private bool _result;
        public bool Result
        {
            get => _result;
            set => SetProperty(ref _result, value);
        }

        private Action _closeAction;
        public Action CloseAction
        {
            get => _closeAction;
            set => SetProperty(ref _closeAction, value);
        }
    }
}
