using System;
using Xamarin.Forms;

namespace zalraRen.Core
{
	/// <summary>
	/// The device's position source, live from the GPS or set by hand.
	/// </summary>
	public interface ILocator
	{
		Location Location { get; }
		Location GPSLocation { get; }
		bool GPSLockAcquired { get; }
		bool AutoUpdateLocation { get; set; }
		string LocationAccuracyString { get; }
		Color LocationAccuracyColor { get; }
		event EventHandler<ILocator> LocationChanged;
		void SetManualLocation(ILocation location);
	}
}
