/*
 * Placeholder page showing a single centred, bold, 24-point notice that the screen is not yet
 * available.
 */
using Xamarin.Forms;

namespace zalraRen.forms
{
    public class TodoPage : OLContentPage
    {
        public TodoPage()
        {
            var stack = new StackLayout()
            {
                Children = {
                    new Label()
                    {
                        // The label fills the page in both directions and centres its text, so the
                        // notice sits in the middle of the screen.
                        Text = "This page hasn't been implemented yet..  Please check back soon :)",
                        FontSize = 24,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalTextAlignment = TextAlignment.Center,
                        FontAttributes = FontAttributes.Bold
                    }
                }
            };

            Content = stack;
        }
    }
}
