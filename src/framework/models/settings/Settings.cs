/*
 * Key-value settings parsed from a JSON string. Values change in memory through Set, which marks
 * the settings as changed only when a value actually differs. A timer callback then compares the
 * settings with the last published snapshot and, on any difference, publishes a fresh copy through
 * SettingsEvent.Changed. Getters return defaults for missing keys and cast or convert the stored
 * values.
 */
using System;
using System.Collections.Generic;
using assets.framework.core.events;
using assets.framework.core.models;
using assets.framework.models.time;
using assets.framework.models.users;
using Assets.game;
using fastJSON;
using UnityEngine;

namespace Assets.framework.models.settings
{
	public class Settings : ModelBase
	{
		private readonly Dictionary<string, object> _settings;
		/// <summary>
		/// Holds the last published state. It is replaced with a new copy on each publish and never
		/// edited, so listeners that keep the dictionary from an earlier event do not see it
		/// change.
		/// </summary>
		private Dictionary<string, object> _settingsSnapshot;
		public SettingsEvent SettingsEvent { get; private set; }
		public readonly List<string> LanguagesVariant = new List<string>(){ "RUSSIAN", "ENGLISH"};
		private readonly IUser _user;
		/// <summary>
		/// Time of the last publish. It starts at 0, so the first change may publish on the first
		/// tick.
		/// </summary>
		private long _ts;
		private bool _settingsChanged;

        public Settings(string settings, SettingsEvent settingsEvent, IUser user)
        {
            try
            {
                _settings = (Dictionary<string, object>) JSON.Instance.Parse(settings);
            }
            catch (Exception)
            {
                // Invalid JSON, or JSON that is not an object, leaves empty settings instead of
                // throwing.
                _settings = new Dictionary<string, object>();
            }

            _settingsSnapshot = new Dictionary<string, object>(_settings);
            
            SettingsEvent = settingsEvent;
            _user = user;

            Timer.Create(3f, OnTimerTick, false);
        }

	    private void OnTimerTick()
	    {
		    long now = TimeValue.GetUnixTime();
		    // Changes made within one unit of the last publish keep the flag set, so a later tick
		    // can publish them.
		    if (_settingsChanged && now - _ts > 1)
		    {
			    foreach (var setting in _settings)
			    {
				    // A key that is new or holds a different value triggers a publish. Keys that
				    // match are skipped.
				    if (_settingsSnapshot.ContainsKey(setting.Key) && _settingsSnapshot[setting.Key].Equals(setting.Value))
				    {
					    continue;
				    }
				    
				    _settingsSnapshot = new Dictionary<string, object>(_settings);
				    _ts = now;
				    Event.Call(SettingsEvent.Changed, this, new SettingsParams(_settingsSnapshot), _user);
				    break;
			    }
			    // The flag is cleared even when no difference was found. A value changed and then
			    // set back to its published value therefore publishes nothing.
			    _settingsChanged = false;
		    }
	    }

	    public string GetString(string key, string defaultValue = "")
        {
            if (!_settings.ContainsKey(key))
            {
                return defaultValue;
            }
            // A direct cast: a stored value that is not a string throws InvalidCastException.
            return (string) _settings[key];
        }

	    public object GetObject(string key)
	    {
		    if (!_settings.ContainsKey(key))
		    {
			    return null;
		    }
		    return _settings[key];
	    }

        public bool GetBool(string key, bool defaultValue = false)
        {
            if (!_settings.ContainsKey(key))
            {
                return defaultValue;
            }
            return (bool) _settings[key];
        }
        
        public int GetInt(string key, int defaultValue = 0)
        {
            if (!_settings.ContainsKey(key))
            {
                return defaultValue;
            }
            // Convert accepts other numeric types. A value too large for int throws
            // OverflowException.
            return Convert.ToInt32(_settings[key]);
        }
        
        public long GetLong(string key, long defaultValue = 0)
        {
            if (!_settings.ContainsKey(key))
            {
                return defaultValue;
            }
            return Convert.ToInt64(_settings[key]);
        }

        public void SetValue(string key, string value)
        {
            Set(key, value);
        }
        
        public void SetValue(string key, bool value)
        {
            Set(key, value);
        }
        
        public void SetValue(string key, int value)
        {
            Set(key, value);
        }
        
        public void SetValue(string key, long value)
        {
            Set(key, value);
        }
        
        public void Set(string key, object value)
        {
            // Equals also compares the boxed types: an int 5 stored where a long 5 was held counts
            // as a change.
            if (!_settings.ContainsKey(key) || !_settings[key].Equals(value))
            {
	            _settings[key] = value;
	            _settingsChanged = true;
            }
        }

	    public bool CheckRateUs()
	    {
				// The check needs "rated" to be false, and needs more than 86400 to have passed
				// since "last_show_rate_us". A missing timestamp reads as 0, so that condition
				// passes.
				return !GetBool("rated") && TimeValue.GetUnixTime() - GetLong("last_show_rate_us") > 24 * 60 * 60 && UnityEngine.Random.Range(0, 100) < 100;
	    }
	}
}
