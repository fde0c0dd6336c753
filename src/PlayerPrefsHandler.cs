/*
 * Wraps Unity PlayerPrefs for the values the game keeps between sessions: unlock flag, tutorial
 * seen, player name, selected skin, a play counter and the sound toggle. Each setter writes its
 * value and raises a matching static event so listeners can react. It then returns the value it
 * was given. Booleans are stored as the ints 1 and 0. The name, skin, sound and tutorial setters
 * call PlayerPrefs.Save at once. The unlock and counter setters leave their writes unsaved until
 * PlayerPrefs is next saved or the app quits.
 */
using UnityEngine;

class PlayerPrefsHandler{
    static readonly string HAS_UNLOCKED = "HAS_UNLOCKED";
    static readonly string HAS_SEEN_TUTORIAL = "HAS_SEEN_TUTORIAL";
    static readonly string NAME = "NAME";
    static readonly string SKIN = "SKIN";
    /// <summary>
    /// Pregame raises this counter once each time play starts, and TryPlay reads it to decide when
    /// to show an advert.
    /// </summary>
    static readonly string ADS_WATCHED = "ADS_WATCHED";
    static readonly string SOUND_ENABLED = "SOUND_ENABLED";

    public delegate void _OnNameUpdate(string name);
    public static event _OnNameUpdate OnNameUpdate;

    public delegate void _OnHasUnlockedUpdate(bool hasUnlocked);
    public static event _OnHasUnlockedUpdate OnHasUnlockedUpdate;

    public delegate void _OnHasSeenTutorialUpdate(bool hasSeenTutorial);
    public static event _OnHasSeenTutorialUpdate OnHasSeenTutorialUpdate;

    public delegate void _OnAdUpdate(int ads);
    public static event _OnAdUpdate OnAdUpdate;

    public delegate void _OnSkinSelectUpdate(int skin);
    public static event _OnSkinSelectUpdate OnSkinSelectUpdate;

    public delegate void _OnSoundEnabledUpdate(bool enabled);
    public static event _OnSoundEnabledUpdate OnSoundEnabledUpdate;



    public static bool getHasUnlocked() {
        // A missing key reads as 0, so a fresh install starts locked.
        return PlayerPrefs.GetInt(HAS_UNLOCKED, 0) != 0;
    }

    public static bool setHasUnlocked(bool hasUnlocked) {
        setFromBool(HAS_UNLOCKED, hasUnlocked);
        // An event is null until something subscribes, hence the check. Handlers run
        // synchronously, before the value is returned.
        if (OnHasUnlockedUpdate != null) {
            OnHasUnlockedUpdate(hasUnlocked);
        }
        return hasUnlocked;
    }

    public static int getAdCount() {
        return PlayerPrefs.GetInt(ADS_WATCHED, 0);
    }

    public static int setAdCount(int ads) {
        PlayerPrefs.SetInt(ADS_WATCHED, ads);
        if (OnAdUpdate != null) {
            OnAdUpdate(ads);
        }
        return ads;
    }

    public static int getCurrentSkin() {
        return PlayerPrefs.GetInt(SKIN, 0);
    }

    public static int setCurrentSkin(int skin) {
        // The value is written before the event fires, so handlers that reread getCurrentSkin, as
        // SkinManager does, see the new skin.
        PlayerPrefs.SetInt(SKIN, skin);
        if (OnSkinSelectUpdate != null) {
            OnSkinSelectUpdate(skin);
        }
        PlayerPrefs.Save();
        return skin;
    }

    public static bool getIsSoundEnabled() {
        // Unlike the other flags this defaults to 1, so sound is on until the player turns it off.
        return PlayerPrefs.GetInt(SOUND_ENABLED, 1) != 0;
    }

    public static bool setIsSoundEnabled(bool enabled) {
        setFromBool(SOUND_ENABLED, enabled);
        if (OnSoundEnabledUpdate != null) {
            OnSoundEnabledUpdate(enabled);
        }
        PlayerPrefs.Save();
        return enabled;
    }

    public static bool getHasSeenTutorial() {
        return getBoolFromInt(HAS_SEEN_TUTORIAL);
    }

    public static bool setHasSeenTutorial(bool enabled) {
        setFromBool(HAS_SEEN_TUTORIAL, enabled);
        if (OnHasSeenTutorialUpdate != null) {
            OnHasSeenTutorialUpdate(enabled);
        }
        PlayerPrefs.Save();
        return enabled;
    }

    public static string getName() {
        // Returns an empty string for a player who has never saved a name.
        return PlayerPrefs.GetString(NAME, string.Empty);
    }

    public static string setName(string name) {
        PlayerPrefs.SetString(NAME, name);
        if (OnNameUpdate != null) {
            OnNameUpdate(name);
        }
        PlayerPrefs.Save();
        return name;
    }

    static void setFromBool(string key, bool b) {
        PlayerPrefs.SetInt(key, (b) ? 1:0);
    }

    static bool getBoolFromInt(string key) {
        return PlayerPrefs.GetInt(key, 0) != 0;
    }
}
