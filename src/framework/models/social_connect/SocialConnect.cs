/*
 * Keeps one profile record per social network, all built from the same raw node, plus a Local
 * record that serves as the player's own profile. Name changes from the four external networks,
 * and photo URL changes from Facebook and Vk, are copied into Local when they are non-empty. Any
 * record's OnChanged is republished as a Changed event carrying the key and value. Lookups by
 * TypeSocial treat a missing entry or an empty Uid as not connected, and SerializeData flattens
 * every record into one dictionary.
 */
namespace Assets.framework.models.social_connect
{
    using Assets.game.Components.SocialAuth;
    using Assets.game.Components.SocialAuth.socialData;

    using assets.framework.core.models;
    using assets.framework.core.repositories;
    using assets.framework.models.users;

    using System.Collections.Generic;

    public class SocialConnect : ModelBase
    {
        readonly IUser _user;

        /// <summary>
        /// Both socialConnectEvent and user are optional; when a user is given, the Local record
        /// takes its Id as Uid.
        /// </summary>
        public SocialConnect(RawNode rawNode, SocialConnectEvent socialConnectEvent = null, IUser user = null)
        {
            _user = user;
            SocialConnectEvent = socialConnectEvent;
            Data = new Dictionary<TypeSocial, ISocialInfo>();

            Data[TypeSocial.Facebook] = new FbSocialData(rawNode);
            Data[TypeSocial.Facebook].OnChanged += OnChangedData;
            Data[TypeSocial.Facebook].OnChangePhotoUrl += OnChangedPhotoUrl;
            Data[TypeSocial.Facebook].OnChangeName += OnChangeName;

            Data[TypeSocial.GameCenter] = new GcSocialData(rawNode);
            Data[TypeSocial.GameCenter].OnChanged += OnChangedData;
            Data[TypeSocial.GameCenter].OnChangeName += OnChangeName;

            Data[TypeSocial.GPGS] = new GPGSSocialData(rawNode);
            Data[TypeSocial.GPGS].OnChanged += OnChangedData;
            Data[TypeSocial.GPGS].OnChangeName += OnChangeName;

            Data[TypeSocial.Vk] = new VkSocialData(rawNode);
            Data[TypeSocial.Vk].OnChanged += OnChangedData;
            Data[TypeSocial.Vk].OnChangePhotoUrl += OnChangedPhotoUrl;
            Data[TypeSocial.Vk].OnChangeName += OnChangeName;

            // SocialInfo and Data[Local] are the same object, so a write through either one is
            // seen by both.
            SocialInfo = new LocalSocialData(rawNode);
            if (_user != null)
            {
                SocialInfo.SetUid(_user.Id);
            }

            Data[TypeSocial.Local] = SocialInfo;
            Data[TypeSocial.Local].OnChanged += OnChangedData;
        }

        public SocialConnectEvent SocialConnectEvent { get; private set; }

        public ISocialInfo SocialInfo { get; private set; }

        public Dictionary<TypeSocial, ISocialInfo> Data { get; private set; }

        /// <summary>
        /// A null or empty name is ignored, so a network that reports no name does not blank the
        /// Local one.
        /// </summary>
        void OnChangeName(string name)
        {
            if (!string.IsNullOrEmpty(name))
            {
                Data[TypeSocial.Local].SetName(name);
            }
        }

        void OnChangedPhotoUrl(string photoUrl)
        {
            if (!string.IsNullOrEmpty(photoUrl))
            {
                Data[TypeSocial.Local].SetPhotoUrl(photoUrl);
            }
        }

        void OnChangedData(string key, string value)
        {
            Event.Call(SocialConnectEvent.Changed, this, new SocialConnectParam(key, value), _user);
        }

        public bool IsSocialConnected(TypeSocial type)
        {
            return Data.ContainsKey(type) && !string.IsNullOrEmpty(Data[type].Uid);
        }

        public bool IsValidId(TypeSocial type, string id)
        {
            return Data.ContainsKey(type) && !string.IsNullOrEmpty(Data[type].Uid) && id == Data[type].Uid;
        }

        /// <summary>
        /// Returns string.Empty both for a type that is not in Data and for one whose Uid is null
        /// or empty.
        /// </summary>
        public string GetId(TypeSocial type)
        {
            return !Data.ContainsKey(type) || string.IsNullOrEmpty(Data[type].Uid) ? string.Empty : Data[type].Uid;
        }

        /// <summary>
        /// Indexes Data directly, so a type with no entry throws KeyNotFoundException, unlike the
        /// lookup methods above.
        /// </summary>
        public void UpdateSocialData(TypeSocial type, RawNode node)
        {
            Data[type].UpdateData(node);
        }

        public void ClearSocialData(TypeSocial type)
        {
            Data[type].Clear();
        }

        public void SetName(string name)
        {
            Data[TypeSocial.Local].SetName(name);
        }

        public void SetCounty(string country)
        {
            Data[TypeSocial.Local].SetCountry(country);
        }

        public void SetDevice(string device)
        {
            Data[TypeSocial.Local].SetDevice(device);
        }

        /// <summary>
        /// Nothing is stored here; the token only travels as a ChangedToken event with the key
        /// "token".
        /// </summary>
        public void SetToken(string token)
        {
            Event.Call(SocialConnectEvent.ChangedToken, this, new SocialConnectParam("token", token), _user);
        }

        public Dictionary<string, object> SerializeData()
        {
            var result = new Dictionary<string, object>();
            // Keys from all records share one dictionary, so when two records emit the same key,
            // the one enumerated later overwrites the earlier.
            foreach (var data in Data)
            {
                var dataDic = data.Value.SerializeData();
                foreach (var p in dataDic)
                {
                    result[p.Key] = p.Value;
                }

            }

            return result;
        }
    }
}
