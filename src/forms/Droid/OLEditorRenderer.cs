/*
 * Registers a renderer for OLEditor that keeps the stock Android editor rendering.
 */
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views.Animations;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(zalraRen.forms.OLEditor), typeof(zalraRen.forms.Droid.OLEditorRenderer))]

namespace zalraRen.forms.Droid
{
	public class OLEditorRenderer : EditorRenderer
	{
		/// <summary>
		/// All native setup is left to the base editor renderer.
		/// </summary>
		protected override void OnElementChanged( ElementChangedEventArgs<Editor> e )
		{
			base.OnElementChanged (e);

			var element = (OLEditor)Element;
		}
	}
}
