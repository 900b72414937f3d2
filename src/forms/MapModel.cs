/*
 * Splits the globe into 2-by-2-degree grid cells and loads the filtered places of every cell that
 * the visible region touches. Each cell is loaded only once until Clear. SearchForPlaces turns the
 * region's corners into cell indices and visits each cell between them. SearchForPlacesInGrid asks
 * PlaceHelper for a cell that is not yet cached, stores the list, and asks the delegate to create
 * an annotation for each place, kept under the place's IdString. Clear drops both caches and the
 * delegate's annotations, so the next search loads and annotates again.
 */
#region

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using zalraRen.Core;

#endregion

namespace zalraRen.forms
{
    // class to determine what places are referenced by the currently visible region of the map
    public class MapModel
    {
        #region Protected Properties

        /// <summary>
        /// Cell key "x,y" to the places found in that cell; an empty list is cached too, so an
        /// empty cell is not queried again.
        /// </summary>
        private Dictionary<string, List<IPlace>> searchDictionary;
        /// <summary>
        /// Place IdString to whatever object the delegate returned; if the same IdString comes back
        /// from another cell, the later annotation replaces the earlier entry.
        /// </summary>
        private Dictionary<string, object> placeAnnotations;

        const double LATITUDE_MIN = -90.0;
        const double LATITUDE_MAX = 90.0;
        const double LATITUDE_RANGE = LATITUDE_MAX - LATITUDE_MIN;
        const double LONGITUDE_MIN = -180.0;
        const double LONGITUDE_MAX = 180.0;
        const double LONGITUDE_RANGE = LONGITUDE_MAX - LONGITUDE_MIN;
        /// <summary>
        /// 90 latitude divisions over 180 degrees and 180 longitude divisions over 360 degrees both
        /// give 2-degree cells.
        /// </summary>
        const double DIVISIONS_LAT = 90.0;
        const double DIVISIONS_LNG = 180.0;

        #endregion Protected Properties

        #region Public Properties

        public IMapModelDelegate Delegate { get; set; }
        public PlaceFilter Filter { get; set; }

        #endregion Public Properties

        #region Constructor

        public MapModel(IMapModelDelegate del)
        {
            searchDictionary = new Dictionary<string, List<IPlace>>();
            placeAnnotations = new Dictionary<string, object>();
            Filter = new PlaceFilter();
            Delegate = del;
        }

        public void Clear()
        {
            if (null != Delegate)
            {
                Delegate.ClearAllAnnotations();
            }
            searchDictionary.Clear();
            placeAnnotations.Clear();
        }

        public Dictionary<string, object> PlaceAnnotations
        {
            get => placeAnnotations;
        }

        /// <summary>
        /// Returns the latitude cell in X and the longitude cell in Y. For example, lat 51.5 and
        /// lng -0.1 give floor(141.5/180*90)=70 and floor(179.9/360*180)=89, so the result is (70,
        /// 89).
        /// </summary>
        protected PointF GridPointForLocation(double lat, double lng)
        {
            double y = Math.Floor((lat - LATITUDE_MIN) / LATITUDE_RANGE * DIVISIONS_LAT);
            double x = Math.Floor((lng - LONGITUDE_MIN) / LONGITUDE_RANGE * DIVISIONS_LNG);

            return new PointF((float)y, (float)x);
        }

        /// <summary>
        /// x is the latitude cell index and y the longitude cell index, matching the point from
        /// GridPointForLocation. Cells with places need a non-null Delegate.
        /// </summary>
        protected List<IPlace>SearchForPlacesInGrid(int x, int y)
        {
            string key = string.Format("{0},{1}", x, y);

            // Retrieve or create the places we needed
            List<IPlace> places = null;
            if (searchDictionary.ContainsKey(key))
            {
                places = searchDictionary[key];
            }
            else
            {
                // For x=70 and y=89 the bounds are lat 50 to 52 and lng -2 to 0. Rounding snaps
                // the bounds to whole-degree cell edges.
                double minLat = Math.Round(LATITUDE_MIN + ((double)x / DIVISIONS_LAT * LATITUDE_RANGE));
                double minLng = Math.Round(LONGITUDE_MIN + (double)y / DIVISIONS_LNG * LONGITUDE_RANGE);
                double maxLat = Math.Round(LATITUDE_MIN + (((double)x + 1.0f) / DIVISIONS_LAT * LATITUDE_RANGE));
                double maxLng = Math.Round(LONGITUDE_MIN + ((y + 1.0f) / DIVISIONS_LNG * LONGITUDE_RANGE));
                places = PlaceHelper.thePlaceHelper.GetPlacesInBounds(minLat, minLng, maxLat, maxLng, Filter, true).ToList<IPlace>();
                searchDictionary[key] = places;

                foreach (var p in places)
                {
                    var annotation = Delegate.AddAnnotationForPlace(p);
                    placeAnnotations[p.IdString] = annotation;
                }
            }

            return places;
        }

        /// <summary>
        /// Visits every cell from the south-west corner's cell to the north-east corner's cell
        /// inclusive, so a region inside one cell costs one lookup.
        /// </summary>
        public void SearchForPlaces(double latMin, double lngMin, double latMax, double lngMax)
        {
            PointF minPt = GridPointForLocation(latMin, lngMin);
            PointF maxPt = GridPointForLocation(latMax, lngMax);

            for (int y = (int)minPt.Y; y <= (int)maxPt.Y; ++y)
            {
                for (int x = (int)minPt.X; x <= (int)maxPt.X; ++x)
                {
                    SearchForPlacesInGrid(x, y);
                }
            }
        }
        #endregion
    }
}
