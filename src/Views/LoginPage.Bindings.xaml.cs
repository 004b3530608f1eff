/*
 * Builds the login page from its XAML at runtime, stores the mail and password entries,
 * reset-password label and login button in fields by name, then binds both entries to
 * BindingContext properties.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ZXing.Mobile;
using ZXing;
using ZXing.Common;
using Acr.UserDialogs;
using SealCheck.Models;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;

namespace SealCheck.Views
{
    public partial class LoginPage : ContentPage
    {
        private void __InitComponentRuntime()
        {
            // Must run first, since FindByName only finds elements once the XAML has created them.
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::SealCheck.Views.LoginPage));
            this.txtMail = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "txtMail");
            this.txtPassword = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "txtPassword");
            this.lblClickResetPassword = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "lblClickResetPassword");
            this.BtnLogin = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ImageButton>(this, "BtnLogin");
            // Runs last because SetBindings uses txtMail and txtPassword, which are null until the
            // lookups above assign them.
            SetBindings();
        }

        private void SetBindings()
        {
            // TwoWay writes typed text back to EmailTxt; both entries share IsEnabledTxt, so they
            // are enabled and disabled together.
            txtMail.SetBinding(global::Xamarin.Forms.Entry.TextProperty, new global::Xamarin.Forms.Binding("EmailTxt", global::Xamarin.Forms.BindingMode.TwoWay));
            txtMail.SetBinding(global::Xamarin.Forms.VisualElement.IsEnabledProperty, new global::Xamarin.Forms.Binding("IsEnabledTxt"));
            txtPassword.SetBinding(global::Xamarin.Forms.Entry.TextProperty, new global::Xamarin.Forms.Binding("PasswordTxt", global::Xamarin.Forms.BindingMode.TwoWay));
            txtPassword.SetBinding(global::Xamarin.Forms.VisualElement.IsEnabledProperty, new global::Xamarin.Forms.Binding("IsEnabledTxt"));
        }
    }
}
