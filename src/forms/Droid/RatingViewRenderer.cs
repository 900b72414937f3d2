/*
 * Draws a RatingView as five star images in a horizontal native layout and lets the user set the
 * rating by tapping. Touches reach the renderer's DispatchTouchEvent and pass through a gesture
 * detector, whose listener calls back into the renderer on a single tap. The tap position is
 * turned into a half-star or whole-star value. UpdateStars writes that value back to the shared
 * element and swaps each image among three lazily loaded, cached star bitmaps.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Views.Animations;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using zalraRen.Core;
using Java.Sql;

[assembly: ExportRenderer(typeof(zalraRen.forms.RatingView), typeof(zalraRen.forms.Droid.RatingViewRenderer))]

namespace zalraRen.forms.Droid
{
	public class MyGestureListener : Android.Views.GestureDetector.SimpleOnGestureListener
	{
		/// <summary>
		/// Weak, so the listener (held by the renderer through the detector) keeps no strong
		/// reference back to it; once the renderer is collected, taps do nothing.
		/// </summary>
		public WeakReference<RatingViewRenderer> RatingViewRenderer;
		public override bool OnSingleTapUp( MotionEvent e )
		{
			if( RatingViewRenderer != null )
			{
				RatingViewRenderer ratingViewRenderer;
				RatingViewRenderer.TryGetTarget( out ratingViewRenderer );
				if( ratingViewRenderer != null )
				{
					ratingViewRenderer.UpdateStarsFromMotionEvent( e );
				}
			}
			return true;
		}
	}

	public class RatingViewRenderer : ViewRenderer<RatingView, Android.Views.View>
	{
		/// <summary>
		/// Decoded from the asset on first access and reused for every later star; the half and
		/// empty bitmaps follow the same pattern.
		/// </summary>
		public Android.Graphics.Bitmap StarFullBitmap
		{
			get
			{
				if( _starFullBitmap == null )
				{
					using( Stream assetStream = FileUtil.GetAssetStream( "IconStarFull", "png" ) )
					{
						_starFullBitmap = BitmapFactory.DecodeStream( assetStream );
					}
				}
				return _starFullBitmap;
			}
		}
		public Android.Graphics.Bitmap StarHalfFullBitmap
		{
			get
			{
				if( _starHalfFullBitmap == null )
				{
					using( Stream assetStream = FileUtil.GetAssetStream( "IconStarHalfFull", "png" ) )
					{
						_starHalfFullBitmap = BitmapFactory.DecodeStream( assetStream );
					}
				}
				return _starHalfFullBitmap;
			}
		}
		public Android.Graphics.Bitmap StarEmptyBitmap
		{
			get
			{
				if( _starEmptyBitmap == null )
				{
					using( Stream assetStream = FileUtil.GetAssetStream( "IconStarEmpty", "png" ) )
					{
						_starEmptyBitmap = BitmapFactory.DecodeStream( assetStream );
					}
				}
				return _starEmptyBitmap;
			}
		}

		/// <summary>
		/// Each of the five stars compares what remains of the rating: at least 0.9 gives a full
		/// star, at least 0.4 a half star, and anything less an empty one. For 3.5 the remainders
		/// are 3.5, 2.5, 1.5, 0.5 and -0.5, giving three full, one half and one empty star.
		/// _imageViews must already be filled.
		/// </summary>
		public void UpdateStars( float stars )
		{
			// Writing to the element first means a tap changes the shared rating, not just the
			// images.
			_ratingView.StarRating = stars;
			float currStarNum = 0;
			for( int starNum = 0; starNum < 5; ++starNum, currStarNum += 1 )
			{
				ImageView starImage = _imageViews[starNum];
				Android.Graphics.Bitmap bitmap;
				float starsToConsider = stars - currStarNum;
				if( starsToConsider >= 0.9 )
				{
					bitmap = StarFullBitmap;
				}
				else if( starsToConsider >= 0.4 )
				{
					bitmap = StarHalfFullBitmap;
				}
				else
				{
					bitmap = StarEmptyBitmap;
				}
				starImage.SetImageBitmap( bitmap );
			}
		}

		public override bool OnInterceptTouchEvent( MotionEvent ev )
		{
			return base.OnInterceptTouchEvent( ev );
		}
		public override bool DispatchTouchEvent( MotionEvent e )
		{
			// Events the detector reports as handled, such as a completed single tap, stop here;
			// all others take the normal dispatch path.
			if( _gestureDetector.OnTouchEvent( e ) )
			{
				return true;
			}
			return base.DispatchTouchEvent( e );
		}
		public override bool OnTouchEvent( MotionEvent ev )
		{
			return base.OnTouchEvent( ev );
		}

		/// <summary>
		/// Walks the stars from left to right in screen coordinates, adding one for each star that
		/// does not contain the touch. On the star that is hit, the x offset as a fraction of its
		/// width adds nothing below 0.15, a half below 0.60 and one from 0.60 up, and the walk
		/// stops there. A tap 70% of the way across the third star gives 1 + 1 + 1 = 3.
		/// </summary>
		public void UpdateStarsFromMotionEvent( MotionEvent ev )
		{
			int[] location = new int[2];
			float starLocation = 0;
			float newStars = 0;
			for( int starNum = 0; starNum < 5; ++starNum )
			{
				ImageView starImage = _imageViews[starNum];
				starImage.GetLocationOnScreen( location );
				int ivX = location[0];
				int ivY = location[1];
				float eventX = ev.RawX;
				float eventY = ev.RawY;
				// After the loop this holds the offset relative to the last star examined.
				starLocation = (eventX - ivX) / starImage.Width;
				if( eventX > ivX && eventX < ivX + starImage.Width 
					&& eventY > ivY && eventY < ivY + starImage.Height )
				{
					float relativePosition = (eventX - ivX) / starImage.Width;
					if (relativePosition >= 0.15f && relativePosition < 0.60f)
					{
						newStars += 0.5f;
					}
					else if( relativePosition >= 0.6f )
					{
						newStars += 1;
					}
					break;
				}
				else
				{
					newStars += 1;
				}
			}
			// A touch that hits no star reaches 5, and it is applied only when its x lies before
			// 1.1 star widths past the fifth star's left edge.
			if (newStars < 5 || starLocation < 1.1f)
			{
				UpdateStars(newStars);
			}
		}

		protected override void OnElementChanged( ElementChangedEventArgs<RatingView> e )
		{
			base.OnElementChanged( e );
			// Builds the layout only when a new element is attached; the star images must exist
			// before UpdateStars draws the initial rating.
			if( e.NewElement != null )
			{
				_ratingView = e.NewElement;
				_gestureListener = new MyGestureListener();
				_gestureListener.RatingViewRenderer = new WeakReference<RatingViewRenderer>( this );
				_gestureDetector = new Android.Views.GestureDetector( _gestureListener );
				_imageViews = new ImageView[5];

				LinearLayout layout = new LinearLayout( Context );
				// Taps are read in the renderer's DispatchTouchEvent, not by these disabled views.
				layout.Enabled = false;
				for( int i = 0; i < 5; ++i )
				{
					ImageView image = new ImageView(Context);
					image.Enabled = false;
					_imageViews[i] = image;
					layout.AddView( image );
				}
				UpdateStars( _ratingView.StarRating );
				SetNativeControl( layout );
			}
		}

		#region Protected Members
		protected RatingView _ratingView;
		protected Android.Graphics.Bitmap _starFullBitmap;
		protected Android.Graphics.Bitmap _starHalfFullBitmap;
		protected Android.Graphics.Bitmap _starEmptyBitmap;
		protected MyGestureListener _gestureListener;
		protected Android.Views.GestureDetector _gestureDetector;
		ImageView[] _imageViews;
		#endregion Protected Members
	}
}
