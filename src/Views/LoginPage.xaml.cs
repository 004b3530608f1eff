/*
 * Sets up the login screen with the shared App.LoginViewModel as its binding context, and makes a
 * tap on the reset-password label run EmailKeyCommand on a new LoginViewModel built from the two
 * entry fields.
 */
using SealCheck.Models;
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SealCheck.Views
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        public LoginPage()
        {
            InitializeComponent();
            txtMail.Text = "";
            txtPassword.Text = "";
            // The reset tap does not use this shared view model; it builds its own from the
            // entries' current text.
            BindingContext = App.LoginViewModel;
            this.lblClickResetFunc();

            // Sin appBar
            NavigationPage.SetHasNavigationBar(this, false);
        }

        private void lblClickResetFunc()
        {
            this.lblClickResetPassword.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    // An unset Text is null, so it is turned into an empty string before the
                    // .ToString() calls below, which would otherwise throw.
                    if (string.IsNullOrEmpty(txtMail.Text))
                    {
                        txtMail.Text = "";
                    }
                    if (string.IsNullOrEmpty(txtPassword.Text))
                    {
                        txtPassword.Text = "";
                    }
                    LoginViewModel loginViewModel = new LoginViewModel()
                    {
                        EmailTxt = txtMail.Text.ToString(),
                        PasswordTxt = txtPassword.Text.ToString(),

                    };
                    // The page is passed as the command parameter, and this view model is not kept
                    // once the command runs.
                    loginViewModel.EmailKeyCommand.Execute(this);

                })
            });
        }
    }
}
