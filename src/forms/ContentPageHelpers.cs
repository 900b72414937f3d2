/*
 * Extension method that shows an error alert on a page and, once the user dismisses it, moves
 * focus to the view that failed validation.
 */
using System;

using Xamarin.Forms;


namespace zalraRen.forms
{
    public static class ContentPageHelpers
    {
        public static async void ShowValidationErrorForView(this ContentPage contentPage, string message, View v)
        {
            // Awaiting the alert means focus moves only after the user taps OK.
            await contentPage.DisplayAlert("Error", message, "OK");
            v.Focus();
        }
    }
}
