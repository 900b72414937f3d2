/*
 * Base for locally stored rows. It adds a client guid, a server id and a sync flag to `Model`, and
 * chooses insert or update from whether `ClientId` is non-zero. Subclasses extend
 * `SetSynchronizePayload`, calling the base first so `"guid"` is always present. `ToJSON` returns
 * that payload alone, while `ToSynchronizeObject` wraps it in an insert-or-update envelope naming
 * the object type.
 */
using System;
using SQLite;
using Newtonsoft.Json.Linq;

namespace zalraRen.Core
{
    public class LocalModel : Model
    {
        [Indexed]
        [Column("client_guid")]
        public Guid ClientGuid { get; set; }

        [Indexed]
        [Column("model_id")]
        public int ServerModelId { get; set; }

        [Column("synchronized_to_server")]
        public bool SynchronizedToServer { get; set; }

        public LocalModel()
        {
        }

        public void GenerateGuid()
        {
            ClientGuid = Guid.NewGuid();
        }

        public virtual void Delete()
        {
            if (this.ExistsInDatabase)
            {
                LocalModelDBConnection.DBConnection.Delete(this);
            }
            // Resetting the client id makes `ExistsInDatabase` false, so a later `Save` would
            // insert the object again.
            this.SetClientId(0);
        }

        [Ignore]
        public bool ExistsInDatabase { get { return this.ClientId != 0; } }

        public virtual void Save()
        {
            if (!this.ExistsInDatabase)
            {
                // A guid is generated only on first insert and only when none exists, so a guid
                // taken from JSON is kept.
                if (this.ClientGuid == Guid.Empty) { GenerateGuid(); }
                LocalModelDBConnection.DBConnection.Insert(this);
            }
            else
            {
                LocalModelDBConnection.DBConnection.Update(this);
            }
        }

        public virtual void SaveAsUnsynchronized()
        {
            this.SynchronizedToServer = false;
            this.Save();
        }

        protected virtual void SetSynchronizePayload(JObject payload)
        {
            payload["guid"] = this.ClientGuid.ToString();
        }

        public virtual JObject ToJSON()
        {
            JObject json = new JObject();
            this.SetSynchronizePayload(json);
            return json;
        }

        public virtual void FromJSON(JObject json)
        {
            // A missing or blank `"guid"` gives `Guid.Empty`. Non-blank text that is not a guid
            // makes the `Guid` constructor throw.
            this.ClientGuid = json["guid"] != null && json["guid"].ToString().Trim().Length > 0 ? new Guid((string)json["guid"]) : Guid.Empty;
        }

        public virtual JObject ToSynchronizeObject()
        {
            JObject json = new JObject();
            JObject payload = new JObject();

            json["type"] = "insert_or_update_object";
            // Every "local" is removed from the lowercased type name. For example `LocalCheckIn`
            // becomes "checkin" and `LocalImage` becomes "image".
            json["object_type"] = this.GetType().Name.ToLower().Replace("local", "");
            json["payload"] = payload;

            this.SetSynchronizePayload(payload);
            return json;
        }
    }
}
