/*
 * Hands out one shared locator, creating a LocatorAndroid on first access and reusing it
 * afterwards.
 */
namespace zalraRen.Core
{
	public class ServiceLocator
	{
		protected static ILocator _theLocator = null;

		public ServiceLocator ()
		{
		}

		public static ILocator theLocator {
			get {
				if (_theLocator == null) {
					_theLocator = new LocatorAndroid ();
				}
				return _theLocator;
			}
		}
	}
}
