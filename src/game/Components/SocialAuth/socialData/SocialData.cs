/*
 * Forms the shared base for per-platform player profiles: it stores the common fields and offers
 * virtual setters that subclasses extend. Subclasses override the setters to report each change
 * through OnChanged with their own storage key, and they define how a fresh platform node is read
 * and how the profile is saved. Clear goes through the virtual setters, so each subclass's change
 * events fire with empty strings.
 */
using System;
using System.Collections.Generic;
using assets.framework.core.repositories;

namespace Assets.game.Components.SocialAuth.socialData
{
    public abstract class SocialData : ISocialInfo
    {
        public Action<string> OnChangeName { get; set; }
        public Action<string> OnChangePhotoUrl { get; set; }

        public bool Initialized { get; protected set; }
        public string Uid { get; protected set; }
        public string Name { get; protected set; }
        public string Country { get; protected set; }
        public string Device { get; protected set; }
        public string PhotUrl { get; protected set; }
        public Sex Sex { get; protected set; }
        public bool IsAppUser { get; set; }
        public string Locale { get; set; }
        /// <summary>
        /// Receives (key, value) pairs from CallEvent; the key is whatever storage name the
        /// subclass passes.
        /// </summary>
        public Action<string, string> OnChanged { get; set; }

        public virtual void SetName(string name)
        {
            Name = name;
        }

        public virtual void SetLocale(string locale)
        {
            Locale = locale;
        }

        public virtual void SetCountry(string country)
        {
            Country = country;
        }

        public virtual void SetDevice(string device)
        {
            Device = device;
        }

        public virtual void SetUid(string id)
        {
            Uid = id;
        }

        public virtual void SetPhotoUrl(string photoUrl)
        {
            PhotUrl = photoUrl;
        }

        /// <summary>
        /// Locale is not reset here, and Sex and IsAppUser also keep their values.
        /// </summary>
        public void Clear()
        {
            SetUid(String.Empty);
            SetName(String.Empty);
            SetCountry(String.Empty);
            SetDevice(String.Empty);
            SetPhotoUrl(String.Empty);
        }

        /// <summary>
        /// A no-op when nobody has subscribed, so setters can be called safely before any listener
        /// is attached.
        /// </summary>
        protected void CallEvent(string key, string value)
        {
            if (OnChanged != null)
            {
                OnChanged(key, value);
            }
        }

        public abstract void UpdateData(RawNode node);
        public abstract Dictionary<string, object> SerializeData();
    }
}
