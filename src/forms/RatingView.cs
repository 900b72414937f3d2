/*
 * Stores a rating as a fraction and exposes it scaled by 5 as StarRating. The default 0.5 reads as
 * 2.5 stars. The content is a plain BoxView, and UserSetValue is a flag kept alongside the rating.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;


namespace zalraRen.forms
{
    public class RatingView : ContentView
    {
        protected float _rating;
        protected bool _userSetValue;

        public float Rating
        {
            get
            {
                return _rating;
            }
            set
            {
                _rating = value;
            }
        }

        public RatingView(float rating = 0.5f)
        {
            _rating = rating;
            Content = new BoxView();
        }

        public float ValueRounded
        {
            get
            {
                // Dividing the star value by 5 gives back the fraction, for example 0.7 gives 3.5
                // stars and then 0.7 again.
                return StarRating / 5;
            }
        }

        public float StarRating
        {
            get
            {
                return _rating * 5;
            }
            set
            {
                // Setting 3 stars stores 0.6, and the value is not clamped.
                _rating = value / 5;
            }
        }

        public bool UserSetValue
        {
            get
            {
                return _userSetValue;
            }
            set
            {
                _userSetValue = value;
            }
        }
    }
}
