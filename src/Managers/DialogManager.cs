/*
 * Opens modal dialogs in a single named container by pairing each view with its view model,
 * setting the view model's properties through Initialize, and awaiting the result the dialog
 * returns. The static methods take every text and color as arguments. The instance methods look up
 * localized button labels through the i18n service and brushes by key in the resource dictionary,
 * then pass them to the static methods. The info, success, error and warning alerts differ only in
 * the brush key they use.
 */
using HandyControl.Controls;
using HandyControl.Tools.Extension;
using Lantatro.App.Models;
using Lantatro.App.Services;
using Lantatro.App.ViewModels.Dialogs;
using Lantatro.App.Views.Dialogs;
using MahApps.Metro.IconPacks;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace Lantatro.App.Managers
{
    public class DialogManager
    {
        private const PackIconMaterialKind ICON = PackIconMaterialKind.Information;
        /// <summary>
        /// Every Dialog.Show call here uses this token, so all dialogs appear in the container
        /// registered under this name.
        /// </summary>
        private const string TOKEN = "MainDialogContainer";

        private readonly I18nService _i18n;
        private readonly ResourceDictionary _resources;


        public DialogManager(I18nService i18N, ResourceDictionary resources)
        {
            _i18n = i18N;
            _resources = resources;
        }


        /// <summary>
        /// The returned task completes with the bool result the dialog sets; AlertViewModel decides
        /// what that value means.
        /// </summary>
        public static async Task<bool> AlertAsync(string title, string contentText, string buttonText, Brush iconColor, PackIconMaterialKind icon = ICON)
        {
            return await Dialog.Show(new AlertView(), TOKEN).Initialize<AlertViewModel>(x =>
            {
                x.Title = title;
                x.ContentText = contentText;
                x.ButtonText = buttonText;
                x.Icon = icon;
                x.IconColor = iconColor;
            }).GetResultAsync<bool>();
        }

        public static async Task<bool> ConfirmAsync(string title, string contentText, string confirmButtonText, string cancelButtonText, Brush iconColor, PackIconMaterialKind icon = ICON)
        {
            return await Dialog.Show(new ConfirmView(), TOKEN).Initialize<ConfirmViewModel>(x =>
            {
                x.Title = title;
                x.ContentText = contentText;
                x.ConfirmButtonText = confirmButtonText;
                x.CancelButtonText = cancelButtonText;
                x.Icon = icon;
                x.IconColor = iconColor;
            }).GetResultAsync<bool>();
        }

        /// <summary>
        /// The result is the string the prompt dialog sets, with the icon defaulting to a question
        /// mark rather than ICON.
        /// </summary>
        public static async Task<string> PromptAsync(string title, string hint, string text, string cancelButtonText, string okButtonText, Brush iconColor, PackIconMaterialKind icon = PackIconMaterialKind.MessageQuestion)
        {
            return await Dialog.Show(new PromptView(), TOKEN).Initialize<PromptViewModel>(x =>
            {
                x.Title = title;
                x.Hint = hint;
                x.Text = text;
                x.CancelButtonText = cancelButtonText;
                x.OkButtonText = okButtonText;
                x.Icon = icon;
                x.IconColor = iconColor;
            }).GetResultAsync<string>();
        }
        
        /// <summary>
        /// The bool result is awaited but discarded, so callers can only wait for the dialog to
        /// produce it.
        /// </summary>
        public static async Task ViewForwardingAsync(ObservableCollection<PortForwarding> forwardings)
        {
            await Dialog.Show(new ForwardingView(), TOKEN).Initialize<ForwardingViewModel>(x =>
            {
                x.Forwardings = forwardings;
            }).GetResultAsync<bool>();
        }

        /// <summary>
        /// The as-cast gives null when the key is missing or the resource is not a Brush, and that
        /// null is passed on as the icon color.
        /// </summary>
        private Brush GetColor(string key) => _resources[key] as Brush;

        private string L(string key) => _i18n.L(key);

        public async Task InfoAsync(string title, string content)
        {
            await AlertAsync(title, content, L("Text.OK"), GetColor("InfoBrush"));
        }

        public async Task SuccessAsync(string title, string content)
        {
            await AlertAsync(title, content, L("Text.OK"), GetColor("SuccessBrush"));
        }

        public async Task ErrorAsync(string title, string content)
        {
            await AlertAsync(title, content, L("Text.OK"), GetColor("DangerBrush"));
        }

        public async Task WarningAsync(string title, string content)
        {
            await AlertAsync(title, content, L("Text.OK"), GetColor("WarningBrush"));
        }

        /// <summary>
        /// This two-argument overload sits beside the static overload of the same name and keeps
        /// the default Information icon with the info brush.
        /// </summary>
        public async Task<bool> ConfirmAsync(string title, string content)
        {
            return await ConfirmAsync(title, content, L("Text.Confirm"), L("Text.Cancel"), GetColor("InfoBrush"));
        }

        public async Task<string> PromptAsync(string title, string hint, string text)
        {
            // The question icon passed here is the same as the static method's default, and the
            // warning brush is used for its color.
            return await PromptAsync(title, hint, text, L("Text.Cancel"), L("Text.OK"), GetColor("WarningBrush"), PackIconMaterialKind.MessageQuestion);
        }

        /// <summary>
        /// The initializer sets nothing, so the announcement view model must supply its own
        /// content.
        /// </summary>
        public static async Task<bool> ReadAnnouncementAsync()
        {
            return await Dialog.Show(new AnnouncementDetailView(), TOKEN).Initialize<AnnouncementDetailViewModel>(x =>
            {
            }).GetResultAsync<bool>();
        }
    }
}
