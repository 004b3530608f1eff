// Stand-in for Acr.UserDialogs: the phone's progress, loading and message dialogs. It shows them through
// the app's own top page (Page.IsBusy, DisplayAlert), where the phone host sees them.
using System;
using System.Linq;
using Xamarin.Forms;

namespace Acr.UserDialogs
{
    public interface IProgressDialog : IDisposable
    {
        int PercentComplete { get; set; }
    }

    public class ConfirmConfig
    {
        public string Message { get; set; }
        public string OkText { get; set; }
        public string CancelText { get; set; }
        public Action<bool> OnAction { get; set; }
    }

    public class UserDialogs
    {
        public static UserDialogs Instance { get; } = new UserDialogs();

        Page loading;

        static Page TopPage =>
            Application.Current.MainPage.Navigation.ModalStack.LastOrDefault() ?? Application.Current.MainPage;

        /// <summary>
        /// This only marks the top page busy and ignores the title, cancel action and cancel text.
        /// Acr.UserDialogs shows a progress dialog with them.
        /// </summary>
        public IProgressDialog Progress(string title, Action onCancel, string cancelText, bool show)
        {
            var dialog = new ProgressDialog(TopPage);
            dialog.Page.IsBusy = show;
            return dialog;
        }

        public void ShowLoading(string title = null)
        {
            loading = TopPage;
            loading.IsBusy = true;
        }

        public void HideLoading()
        {
            if (loading != null) loading.IsBusy = false;
            loading = null;
        }

        public async void Confirm(ConfirmConfig config)
        {
            bool ok = await TopPage.DisplayAlert("", config.Message, config.OkText, config.CancelText);
            config.OnAction?.Invoke(ok);
        }

        public void ShowMessageBox(string text) => TopPage.DisplayAlert("", text, "OK");

        class ProgressDialog : IProgressDialog
        {
            public ProgressDialog(Page page) { Page = page; }

            public Page Page { get; }

            public int PercentComplete { get; set; }

            public void Dispose() => Page.IsBusy = false;
        }
    }
}
