/*
 * Validates the email and password fields in order, then either reloads the URL configuration or
 * sets the busy flag and runs the shared login command.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SealCheck.Models;
using Acr.UserDialogs;

namespace SealCheck.Views
{
    public partial class LoginPage : ContentPage
    {
        private void BtnLogin_Clicked(object sender, EventArgs e)
        {
            try
            {
                // A null email is treated as empty, so it fails the "@" check. If App.CS or
                // App.CRM is empty, this click only calls LoadURLConfig and does not start login.
                if ((txtMail.Text ?? "").Contains("@") == false)
                    DisplayAlert("Atención", "Inserte un correo electrónico válido", "OK");
                else if (string.IsNullOrEmpty(txtPassword.Text))
                    DisplayAlert("Atención", "Inserte una contraseña", "OK");
                else if (App.CS == "" || App.CRM == "")
                    ((App)App.Current).LoadURLConfig();
                else
                {
                    App.LoginViewModel.IsRunningTxt = true;
                    App.LoginViewModel.LoginCommand.Execute(null);
                }
            } 
            catch (Exception ex)
            {
                // ex.ToString() includes the stack trace, so the alert shows the full exception.
                DisplayAlert("Error", ex.ToString(), "OK");
            }
        }
    }
}
