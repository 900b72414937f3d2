 using System;
using System.Linq;
using Xamarin.Forms;

namespace zalraRen.forms
{
    /// <summary>
    /// If the page is missing or is the root, this pops to the root; if it is on top, nothing is
    /// popped.
    /// </summary>
    public static class NavigationExtensions
    {
        /// <summary>
        /// Finds the instance of this page within this stack and pops back to this page
        /// </summary>
        public static void PopToPage(this INavigation navigation, Page p)
        {
            var pageStack = navigation.NavigationStack.ToList();
            int stackSize = pageStack.Count;
            int indexOfPage = pageStack.IndexOf(p);

            if (indexOfPage > 0)
            {
                // Removes the pages above p but leaves the top one, which PopAsync then removes
                // with animation, e.g. stack [A,p,B,C,D] removes B and C and pops D.
                for (int i = indexOfPage + 1; i < stackSize - 1; ++i)
                {
                    navigation.RemovePage(pageStack[i]);
                }

                if (indexOfPage < stackSize - 1)
                    navigation.PopAsync();
            }
            else
            {
                // take us to the root
                navigation.PopToRootAsync();
            }
        }
    }
}
