/*
 * Holds a fixed list of external map apps, each with a URL template, and fills a template with a
 * location and place name to build a link that opens that app. The list is built once on first
 * access and shared through the static property.
 */
using Plugin.Geolocator.Abstractions;
using System;
using System.Collections.Generic;
using System.Net;
using Xamarin.Essentials;

namespace zalraRen.Core
{
    public class ExternalMapProvider
    { 
        protected static List<ExternalMapProvider> _externalMapProviders;
        public static List<ExternalMapProvider> ExternalMapProviders 
        { 
            get 
            { 
                if (_externalMapProviders == null) { 
                    _externalMapProviders = new List<ExternalMapProvider>();
                    // Google
                    _externalMapProviders.Add(new ExternalMapProvider("Google Maps", "comgooglemaps://?q={0},{1}({2})&z=12"));
                    // Maps.me
                    _externalMapProviders.Add(new ExternalMapProvider("Maps.me", "mapswithme://map?v=1&ll={0},{1}&n={2}"));
                    // Skobbler
                    _externalMapProviders.Add(new ExternalMapProvider("Skobbler", "hybridnavigation://cmd=mapOverview&latitude={0}&longitude={1}"));
                    // Galileo
                    _externalMapProviders.Add(new ExternalMapProvider("Galileo", "galileo://{0},{1},12.0"));
                    // Pocket Earth
                    _externalMapProviders.Add(new ExternalMapProvider("Pocket Earth", "magikmap://?lat={0}&lon={1}&name={2}&desc=None"));
                    // GaiaGPS
                    _externalMapProviders.Add(new ExternalMapProvider("Gaia GPS", "gaiagps://map?lat={0}&lng={1}&z=14"));
                }

                return _externalMapProviders; 
            }
        }

        public string Name { get; set; }
        public string UrlString { get; set; }

        /// <summary>
        /// Placeholders are {0} latitude, {1} longitude and {2} the URL-encoded name. Templates
        /// without {2} simply ignore the name, since String.Format allows unused arguments.
        /// Coordinates get five decimals with a dot, so 19.4326 becomes 19.43260, and values under
        /// 1000 get no group separator.
        /// </summary>
        public string FormattedUrlString(ILocation location, string name) 
        {
            var lat = location.Latitude.ToGPSString("N5");
            var lng = location.Longitude.ToGPSString("N5");
            return String.Format(UrlString, lat, lng, WebUtility.UrlEncode(name));
        }

        public ExternalMapProvider(string name, string url)
        {
            Name = name;
            UrlString = url;
        }
    }
}
