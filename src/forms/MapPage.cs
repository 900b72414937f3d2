/*
 * A page whose only setup is its "Map" title; it adds no content of its own.
 */
using Xamarin.Forms;


namespace zalraRen.forms
{
    public class MapPage : OLContentPage
    {
        public MapPage()
        {
            Title = "Map";
        }
    }
}
