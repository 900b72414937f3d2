/*
 * Stores one check-in as a SQLite row: position, comment, optional rating, time, and a link to a
 * place. It also converts the check-in to and from JSON for server sync. The place link is either
 * a server place id or a local place guid, and `Place` resolves it at read time. `Save` writes the
 * row first, then may copy the comment onto a local place's description, then stores any attached
 * images not yet in the database, stamping them with this check-in's guid. `Delete` removes the
 * images, and may remove an unsynchronized local place, before the row itself. `FromJSON` reuses
 * an existing row's client id when the incoming guid is already stored.
 */
using System;
using Newtonsoft.Json.Linq;
using SQLite;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Linq;

namespace zalraRen.Core
{
    [Table("local_check_ins")]
    public class LocalCheckIn : LocalModel, ILocation, ICheckIn
    {
        /// <summary>
        /// `Save` only writes images found in this field, so it holds either the constructor's
        /// unsaved images or those that `Images` loaded from the database.
        /// </summary>
        protected List<LocalImage> images;

        /// <summary>
        /// Exposes `ClientGuid` under a second name and has no setter.
        /// </summary>
        [Indexed][Column("guid")] 
        public Guid Guid
        {
            get { return ClientGuid; }
        }
        [Indexed]
        [Column("when")]
        public DateTime When { get; set; }
        
        [Indexed]
        [Column("trip_guid")]
        public Guid TripGuid { get; set; }
        
        [Column("comment")]
        public string Comment { get; set; }
        
        [Column("server_place_id")]
        public int ServerPlaceId { get; set; }
        
        [Column("local_place_guid")]
        public Guid LocalPlaceGuid { get; set; }
        
        [Column("latitude")]
        public double Latitude { get; set; }
        
        [Column("longitude")]
        public double Longitude { get; set; }
        
        [Column("altitude")]
        public double Altitude { get; set; }
        
        [Column("vertical_accuracy")]
        public double VerticalAccuracy { get; set; }
        
        [Column("horizontal_accuracy")]
        public double HorizontalAccuracy { get; set; }

        [Ignore]
        public DateTime Visited { get { return When; } }

        /// <summary>
        /// Builds a fresh placeholder on every read. Its name comes from the device's `BlogUrl`
        /// preference, or "Me" when that is null or empty.
        /// </summary>
        [Ignore]
        public IBlog Blog
        {
            get
            {
                Blog placeholder = new Blog();
                string blogString = DevicePreferences.thePreferences.BlogUrl;
                if (blogString == null || blogString.Length == 0) { blogString = "Me"; }
                placeholder.Name = blogString;
                placeholder.Url = "";
                placeholder.Description = "";
                return placeholder;
            }
        }

        [Ignore]
        public IPlace Place
        {
            get
            {
                IPlace thePlace = null;
                // A non-empty local place guid takes precedence. `Place` is searched first, then
                // `LocalPlace`, and only without a guid is the server id used. The result may be
                // null.
                if (LocalPlaceGuid != Guid.Empty)
                {
                    thePlace = zalraRen.Core.Place.GetPlaceWithGuid(LocalPlaceGuid);
                    if (thePlace == null) { thePlace = LocalPlace.GetPlaceWithGuid(LocalPlaceGuid); }
                }
                else
                {
                    thePlace = zalraRen.Core.Place.GetPlaceWithServerId(ServerPlaceId);
                }
                return thePlace;
            }
        }

        [Ignore]
        public List<LocalImage> Images
        {
            get
            {
                // Loaded once and cached, so images stored for this check-in after the first read
                // are not picked up.
                if(images == null){
                    images = LocalModelDBConnection.DBConnection.Where<LocalImage>((i) => i.CheckInGuid == this.ClientGuid);
                }
                return images;
            }
        }

        public static List<LocalCheckIn> LocalCheckInsForPlace(Place p)
        {
            // The guid test is guarded so that a place with an empty guid does not match every
            // check-in whose `LocalPlaceGuid` is also empty.
            Expression <Func<LocalCheckIn, bool>> locateCheckins = (c) => c.ServerPlaceId == p.ServerModelId
                || (p.Guid != Guid.Empty && c.LocalPlaceGuid == p.Guid);

            return LocalModelDBConnection.DBConnection.Where(locateCheckins);
        }

        public static List<LocalCheckIn> LocalCheckInsWithPlaceGuid(Guid guid)
        {
            Expression<Func<LocalCheckIn, bool>> matchesPlaceGuid = (c) => c.LocalPlaceGuid == guid;
            return LocalModelDBConnection.DBConnection.Where(matchesPlaceGuid).ToList();
        }

        public static List<LocalCheckIn> LocalCheckInsWithServerPlaceId(int serverId)
        {
            Expression<Func<LocalCheckIn, bool>> matchesServerPlaceId = (c) => c.ServerPlaceId == serverId;
            return LocalModelDBConnection.DBConnection.Where(matchesServerPlaceId).ToList();
        }

        public static List<LocalCheckIn> GetLocalCheckInPage(int pageCount, int offset)
        {
            return LocalModelDBConnection.DBConnection.GetLocalCheckInPage(pageCount, offset);
        }

        [Column("has_rating")]
        public bool HasRating { get; set; }

        [Column("rating")]
        public float Rating { get; set; }
        
        /// <summary>
        /// Returned by `UserRating` while `HasRating` is false, so an unset stored `Rating` of 0
        /// reads as 0.5 rather than as a real rating of 0.
        /// </summary>
        public const float DEFAULT_RATING = 0.5f;
        [Ignore]
        public float UserRating
        {
            get
            {
                if (HasRating == false) { return DEFAULT_RATING; }
                else { return this.Rating; }
            }
            // Setting the flag makes later reads return this value and makes the sync payload
            // include `rating`.
            set
            {
                this.Rating = value;
                HasRating = true;
            }
        }

        public LocalCheckIn(){
        }

        /// <summary>
        /// `place` and `l` are dereferenced, so neither may be null. No guid is assigned here: the
        /// first `Save` generates one, then saves the given images under it.
        /// </summary>
        public LocalCheckIn(ILocation l, string comment, IPlace place, List<LocalImage> images, DateTime when, float rating)
        {
            this.Latitude = l.Latitude;
            this.Longitude = l.Longitude;
            this.Altitude = l.Altitude;
            this.VerticalAccuracy = l.VerticalAccuracy;
            this.HorizontalAccuracy = l.HorizontalAccuracy;

            this.ServerPlaceId = place.ServerModelId;
            this.LocalPlaceGuid = place.Guid;

            this.UserRating = rating;

            this.TripGuid = Guid.Empty;

            this.When = when;
            this.Comment = comment;
            this.images = images;
        }

        public override void Save()
        {
            // The base save runs first so that a new check-in gets its `ClientGuid` before the
            // guid comparison with the place's first check-in and before images are stamped with
            // it.
            base.Save();

            // If this check-in updates the description of the place, 
            // set that description
            if (this.Place != null &&
                this.Place.IsLocal &&
                this.Place.Description != this.Comment)
            {
                // The description is replaced only when `FirstLocalCheckIn` is null or is this
                // check-in. The place is then marked unsynchronized so the change is sent again.
                LocalPlace locp = this.Place as LocalPlace;
                LocalCheckIn mostRecentCheckIn = locp.FirstLocalCheckIn;
                if (mostRecentCheckIn == null || mostRecentCheckIn.Guid == Guid)
                {
                    locp.UpdateDescription(this.Comment);
                    locp.SaveAsUnsynchronized();
                }
            }

            if (images != null)
            {
                foreach (LocalImage i in images)
                {
                    // Images already in the database keep their row untouched; only new ones get
                    // the check-in guid and are saved.
                    if (i.ExistsInDatabase == false)
                    {
                        i.CheckInGuid = this.ClientGuid;
                        i.Save();
                    }
                }
            }
        }

        /// <summary>
        /// `trip_guid` and `server_place_id` are always sent, even when empty or 0. `rating` is
        /// sent only if one was set, and `local_place_guid` only when non-empty.
        /// </summary>
        protected override void SetSynchronizePayload(JObject payload)
        {
            base.SetSynchronizePayload(payload);
            payload["when"] = StringUtil.DateTimeToDatabaseString(When);
            payload["latitude"] = Latitude;
            payload["longitude"] = Longitude;
            payload["altitude"] = Altitude;
            payload["vertical_accuracy"] = VerticalAccuracy;
            payload["horizontal_accuracy"] = HorizontalAccuracy;
            payload["trip_guid"] = TripGuid.ToString();
            payload["comment"] = Comment;
            payload["server_place_id"] = ServerPlaceId;
            if(this.HasRating){  payload["rating"] = Rating; }
            if (this.LocalPlaceGuid != Guid.Empty) { payload["local_place_guid"] = LocalPlaceGuid.ToString(); }
        }

        public override void Delete()
        {
            // Reading `Images` here loads the stored images if needed, so each one deletes its
            // data row and files before the check-in goes.
            foreach (LocalImage img in this.Images) { img.Delete(); }
            IPlace thePlace = this.Place;
            if(thePlace != null && thePlace.IsLocal){
                LocalPlace localP = thePlace as LocalPlace;
                // Only delete local places that haven't been synchronized to the server
                if (localP.SynchronizedToServer == false && thePlace.LocalCheckIns.Count() == 1) { 
                    localP.Delete();
                }
            }
            base.Delete();
        }

        public string WhenString { get { return this.When.ToShortDateString(); } }

        /// <summary>
        /// Valid means present, not JSON null, and with non-empty text. For example `""` is invalid
        /// while `0` is valid.
        /// </summary>
        protected bool IsValidToken(JToken token)
        {
            bool valid = false;
            if (token != null && token.Type != JTokenType.Null && token.ToString().Length > 0) { valid = true; }
            return valid;
        }

        public override void FromJSON(JObject json)
        {
            // The base call sets `ClientGuid` from `"guid"` or to `Guid.Empty`. Taking the
            // matching row's client id makes a later `Save` update that row instead of inserting a
            // duplicate.
            base.FromJSON(json);
            if (this.ClientGuid != Guid.Empty)
            {
                LocalCheckIn existingLocal = LocalModelDBConnection.DBConnection.TryGetModelWithGuid<LocalCheckIn>(ClientGuid);
                if (existingLocal != null) { this.SetClientId(existingLocal.ClientId); }
            }
            else if (json["guid"] != null && json["guid"].ToString().Trim().Length > 0)
            {
                ClientGuid = new Guid(json["guid"].ToString());
            }

            // Data that came from the server is marked as already synchronized.
            SynchronizedToServer = true;

            // `comment`, `visited`, `location.latitude`, `location.longitude` and `place.id` are
            // required. A missing key throws here. `visited` is parsed with `DateTime.Parse` under
            // the current culture.
            Comment = json["comment"].ToString();
            When = DateTime.Parse(json["visited"].ToString());
            Latitude = (double)json["location"]["latitude"];
            Longitude = (double)json["location"]["longitude"];
            if (IsValidToken(json["location"]["altitude"])) { Altitude = (double)json["location"]["altitude"]; }
            if (IsValidToken(json["location"]["vertical_accuracy"])) { VerticalAccuracy = (double)json["location"]["vertical_accuracy"]; }
            if (IsValidToken(json["location"]["horizontal_accuracy"])) { HorizontalAccuracy = (double)json["location"]["horizontal_accuracy"]; }
            ServerPlaceId = (int)json["place"]["id"];
            // Assigned through `UserRating` so `HasRating` is set as well.
            if (IsValidToken(json["rating"])) { UserRating = (float)json["rating"]; }
        }
    }
}
