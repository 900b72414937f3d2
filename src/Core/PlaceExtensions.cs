/*
 * Adds extension methods on `IPlace`: identity comparison, open-for-business status, sorting
 * amenity properties by their values, one-time application of stored corrections, and an HTML
 * summary for sharing. Amenity sorting reads each amenity property's string value and classifies
 * it by suffix. A value ending in "no" is excluded, one ending in "unknown" is unknown, and any
 * other value is included. Because "unknown" does not end in "no", no value falls into two groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;

namespace zalraRen.Core
{
    public static class PlaceExtensions
    {
        public static bool LocalUserCheckedIn(this IPlace place)
        {
            if (place.LocalCheckIns.Count() > 0) { return true; }
            return false;
        }

        public static bool IsEqualToPlace(this IPlace place, IPlace otherPlace)
        {
            // Guid, then client id, then server id are tried in turn, skipping any that are empty
            // or 0 on this place. Any single match counts, so two places with different guids but
            // the same server id are equal.
            if (place.Guid != Guid.Empty && otherPlace.Guid == place.Guid) { return true; }
            if (place.ClientId != 0 && otherPlace.ClientId == place.ClientId) { return true; }
            if (place.ServerModelId != 0 && otherPlace.ServerModelId == place.ServerModelId) { return true; }
            return false;
        }

        public static bool IsPlaceOpenForBusiness(this IPlace place)
        {
            // A place counts as open unless its category defines `open_for_business` and the value
            // is something other than "open_yes". No category or no such property means open.
            bool isOpen = true;
            if (place.PlaceCategory != null)
            {
                PropertyDef openForBusinessDef = place.PlaceCategory.PropertyDefWithIdentifier("open_for_business");
                if (openForBusinessDef != null) { isOpen = (string)place.GetPropertyValue(openForBusinessDef) == "open_yes"; }
            }
            return isOpen;
        }

        public static List<PropertyDef> Amenities(this IPlace place)
        {
            List<PropertyDef> amenities = new List<PropertyDef>(5);

            foreach(PropertyDef pDef in place.PlaceCategory.PropertyDefs){
                if(pDef.IsAmenity){
                    amenities.Add(pDef);
                }
            }
            return amenities;
        }

        public static List<PropertyDef> AmenitiesIncluded(this IPlace place)
        {
            List<PropertyDef> amenitiesIncluded = new List<PropertyDef>(5);

            foreach (PropertyDef pDef in place.PlaceCategory.PropertyDefs)
            {
                if (pDef.IsAmenity)
                {
                    string valueKey = (string)place.GetPropertyValue(pDef);
                    // For example "wifi_yes" is included, while "wifi_no" and "wifi_unknown" are
                    // not.
                    if(!valueKey.EndsWith("unknown") && !valueKey.EndsWith("no")){
                        amenitiesIncluded.Add(pDef);
                    }
                }
            }
            return amenitiesIncluded;
        }

        public static List<PropertyDef> AmenitiesExcluded(this IPlace place)
        {
            List<PropertyDef> amenitiesExcluded = new List<PropertyDef>(5);

            foreach (PropertyDef pDef in place.PlaceCategory.PropertyDefs)
            {
                if (pDef.IsAmenity)
                {
                    string valueKey = (string)place.GetPropertyValue(pDef);
                    if (valueKey.EndsWith("no") ){
                        amenitiesExcluded.Add(pDef);
                    }
                }
            }
            return amenitiesExcluded;
        }

        public static List<PropertyDef> AmenitiesUnknown(this IPlace place)
        {
            List<PropertyDef> amenitiesUnknown = new List<PropertyDef>(5);

            foreach (PropertyDef pDef in place.PlaceCategory.PropertyDefs)
            {
                if (pDef.IsAmenity)
                {
                    string valueKey = (string)place.GetPropertyValue(pDef);
                    if (valueKey.EndsWith("unknown"))
                    {
                        amenitiesUnknown.Add(pDef);
                    }
                }
            }
            return amenitiesUnknown;
        }

        public static void ApplyCorrections(this IPlace place)
        {
            if (place.AppliedCorrections == false)
            {
                // The flag is set before lookup, so corrections are fetched at most once per
                // place, even when none are found. A local place with an empty guid gets no
                // corrections.
                place.AppliedCorrections = true;
                IEnumerable<LocalPlaceCorrection> corrections = null;
                if (place.IsLocal)
                {
                    if (place.Guid != Guid.Empty) { corrections = LocalPlaceCorrection.GetCorrectionsForPlace(place.Guid); }
                }
                else
                {
                    corrections = LocalPlaceCorrection.GetCorrectionsForPlace(place.ServerModelId);
                }

                if (corrections != null)
                {
                    foreach (LocalPlaceCorrection correctionToApply in corrections)
                    {
                        correctionToApply.ApplyToPlace(place);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the tag unchanged, marking which pieces of the share text are markup rather than
        /// content.
        /// </summary>
        public static string GetHTMLTag(string tag)
        {
            return tag;
        }

        public static string GetShareHTML(this IPlace place)
        {
            string shareEmailBody = GetHTMLTag("<html><body>");
            PlaceCategory placeCategory = place.PlaceCategory;
            // Content from the place is HTML-encoded, while tags and newlines are added as they
            // are, so the body reads both as HTML and as plain text.
            shareEmailBody += "I wanted to share this place with you:" + GetHTMLTag("<br/><br/>") + "\n\n";
            shareEmailBody += GetHTMLTag("<h1>") + WebUtility.HtmlEncode(place.Name) + GetHTMLTag("</h1>") + "\n\n";
            shareEmailBody += GetHTMLTag("<h2>") + WebUtility.HtmlEncode(place.LocationString) + GetHTMLTag("</h2>") + "\n\n";
            shareEmailBody += GetHTMLTag("<h3>") + "Category: " + WebUtility.HtmlEncode(placeCategory.LocalizedName) + GetHTMLTag("</h3>") + "\n\n";
            shareEmailBody += GetHTMLTag("<p>") + WebUtility.HtmlEncode(place.Description) + GetHTMLTag("</p>") + "\n\n\n\n";
            foreach (PropertyDef pDef in placeCategory.PropertyDefs)
            {
                // Name and description are already in the heading and paragraph above, so they are
                // skipped here. Other properties appear only when their display value is
                // non-empty.
                if ((pDef.Identifier != "description") && (pDef.Identifier != "name"))
                {
                    string displayedValue = pDef.GetDisplayValue(place.GetPropertyValue(pDef));
                    if (displayedValue != null && displayedValue.Length > 0)
                    {
                        shareEmailBody += GetHTMLTag("<div>\n");
                        shareEmailBody += GetHTMLTag("  <strong>") + WebUtility.HtmlEncode(pDef.LocalizedName) + ":" + GetHTMLTag("</strong>");
                        shareEmailBody += "  " + WebUtility.HtmlEncode(displayedValue) + "\n";
                        shareEmailBody += GetHTMLTag("</div>\n");
                    }
                }
            }
            shareEmailBody += GetHTMLTag("</body></html>");
            return shareEmailBody;
        }
    }
}
