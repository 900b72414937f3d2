namespace zalraRen.Core
{
	public interface ILocation
	{
		double Latitude { get; set; }
		double Longitude { get; set; }
		double Altitude { get; set; }
		double HorizontalAccuracy { get; set; }
		double VerticalAccuracy { get; set; }
	}
}

// Imported by WebUtil and StringUtil; the app's interfaces live in zalraRen.Core.
namespace zalraRen.Interfaces
{
}
