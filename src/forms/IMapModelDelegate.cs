using zalraRen.Core;

namespace zalraRen.forms
{
	/// <summary>
	/// The map view that MapModel fills with the places it finds.
	/// </summary>
	public interface IMapModelDelegate
	{
		object AddAnnotationForPlace(IPlace place);
		void ClearAllAnnotations();
	}
}
