/*
 * Exposes profile fields read-only and changes them only through the Set methods. Callback
 * properties are named for name, photo URL and general changes, UpdateData reads a RawNode,
 * SerializeData produces a dictionary, and Clear resets the profile.
 */
using System;
using System.Collections.Generic;
using assets.framework.core.repositories;

namespace Assets.game.Components.SocialAuth
{
    /// <summary>
    /// One person's profile on one social network.
    /// </summary>
    public interface ISocialInfo
    {
        Action<string> OnChangeName { get; set; }
        Action<string> OnChangePhotoUrl { get; set; }
        Action<string, string> OnChanged { get; set; }

        string Uid { get; }
        string Name { get; }
        string PhotUrl { get; }
        Sex Sex { get; }
        /// <summary>
        /// Sex is read by ShowBoxRequest implementations to choose between male and female texts.
        /// </summary>
        bool IsAppUser { get; }
        string Locale { get; }

        void SetUid(string id);
        void SetName(string name);
        void SetPhotoUrl(string photoUrl);
        void SetCountry(string country);
        void SetDevice(string device);
        void Clear();
        void UpdateData(RawNode node);
        Dictionary<string, object> SerializeData();
    }
}
