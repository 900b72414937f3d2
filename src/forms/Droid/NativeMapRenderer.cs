/*
 * Android renderer for OLMap that hands the native GoogleMap to the page that owns the map. When a
 * new element arrives whose page has no map yet, it asks the native MapView for its map
 * asynchronously. OnMapReady then clears the in-flight flag and passes the map to the page.
 */
using Android.Content;
using Android.Gms.Maps;
using Android.Runtime;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Maps.Android;
using Xamarin.Forms.Maps;
using Android.Graphics;
using Android.Widget;
using Android.Views;
using Android.OS;
using Xamarin.Forms;
using Android.App;
using System.Runtime.CompilerServices;

[assembly: ExportRenderer(typeof(zalraRen.forms.OLMap), typeof(zalraRen.forms.Droid.NativeMapRenderer))]

namespace zalraRen.forms.Droid
{
	public class NativeMapRenderer : MapRenderer, IOnMapReadyCallback
	{
		public NativeMapRenderer() : base()
		{
		}

		#region Overrides
		/// <summary>
		/// Set while GetMapAsync is pending, so another element change before the callback cannot
		/// start a second request.
		/// </summary>
		protected  bool _fetchingMap;
		protected override void OnElementChanged( ElementChangedEventArgs<Xamarin.Forms.Maps.Map> e )
		{
			base.OnElementChanged( e );


			NativeMapPage mapPage = ( e.NewElement as OLMap )?.MapPage;
			if( mapPage != null && !_fetchingMap && mapPage.Map == null )
			{
				MapView androidMapView = Control as MapView;
				if( androidMapView != null ) 
				{
					_fetchingMap = true;
					androidMapView.GetMapAsync(this);
				}
			}
		}

		#endregion
		#region IOnMapReadyCallback implementation
		public void OnMapReady(GoogleMap map)
		{
			_fetchingMap = false;
			NativeMapPage mapPage = ( Element as OLMap ).MapPage;
			if( mapPage != null )
			{
				mapPage.OnMapReady( map );
			}
		}
		
		#endregion

	}

}
