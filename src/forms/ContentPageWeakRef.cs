/*
 * Wraps a ContentPage in a weak reference so code that keeps it can show alerts and reach
 * navigation without keeping the page alive. Implicit conversions let a page and its wrapper stand
 * in for each other in assignments and arguments.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace zalraRen.forms
{
    public class ContentPageWeakRef
    {
        protected WeakReference<ContentPage> _contentPage;

        public ContentPageWeakRef(ContentPage p)
        {
            _contentPage = new WeakReference<ContentPage>(p);
        }

        public static implicit operator ContentPageWeakRef(ContentPage p) => new ContentPageWeakRef(p);
        public static implicit operator ContentPage(ContentPageWeakRef r) => r.Page;

        /// <summary>
        /// TryGetTarget leaves p null once the page has been collected, so this returns null then,
        /// and DisplayAlert and Navigation need the page to still be alive.
        /// </summary>
        public ContentPage Page
        {
            get
            {
                ContentPage p;
                _contentPage.TryGetTarget(out p);
                return p;
            }
        }

        public Task DisplayAlert(string title, string message, string cancel)
        {
            return Page.DisplayAlert(title, message, cancel);
        }

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            return Page.DisplayAlert(title, message, accept, cancel);
        }

        public INavigation Navigation
        {
            get => Page.Navigation;
        }
    }
}
