/*
 * Page titled Offline Map that sets only its title and adds no content.
 */
using zalraRen.Core;
using Xamarin.Forms;

namespace zalraRen.forms
{
    public class OfflineMapPage : OLContentPage
    {
        public OfflineMapPage()
        {
            Title = "Offline Map";
        }
    }
}
