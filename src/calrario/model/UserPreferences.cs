/*
 * Persists per-device settings through Storage. The on/off toggles are packed into one int bitmask
 * saved under a single key, and each setter saves the whole mask again. The static constructor
 * loads that mask and registers lambdas with AudioManager, so audio code reads the current toggles
 * on each call. The other properties are load/save wrappers with a few rules: music can follow the
 * sound toggle, the device key migrates from an older storage key, and the last-played list is
 * kept separately for each player id.
 */
using System.Collections.Generic;
using velleza;
using Velleza;

namespace calrario.model
{
    public static class UserPreferences
    {
        public const int FLAG_SOUND = 0b0000_0001;
        public const int FLAG_GAME_INVITE = 0b0000_0010;
        public const int FLAG_VIBRATION = 0b0000_0100;
        public const int FLAG_TABLECHAT = 0b0000_1000;
        public const int FLAG_MUSIC = 0b0001_0000;
        public const int FLAG_LOCALNOTIFICATION = 0b0010_0000;
        public const int FLAG_FRIENDREQUEST = 0b0100_0000;
        private const string FlagsStorageKey = "__setting_flags__";

        private static int Flags;

        static UserPreferences()
        {
            // The default mask has every bit set, so on a fresh install every defined flag starts
            // on.
            Flags = Storage.Load<int>(FlagsStorageKey, 0b1111_1111);

            AudioManager.SoundEffectsEnabledProvider = () =>
            {
                return SoundEffect;
            };

            AudioManager.MusicEnabledProvider = () =>
            {
                return Music;
            };

            AudioManager.VibrateEnabledProvider = () =>
            {
                return Vibration;
            };
        }

        private static bool getFlag(int flag)
        {
            return (Flags & flag) != 0;
        }

        /// <summary>
        /// Sets or clears the given bit and persists the whole mask immediately on each call.
        /// </summary>
        private static void setFlag(int flag, bool on)
        {
            if (on)
            {
                Flags |= flag;
            }
            else
            {
                Flags &= ~flag;
            }

            Storage.Save(FlagsStorageKey, Flags);
        }
        public static int ClientType => 1;

        /// <summary>
        /// Does nothing when the value is unchanged. While UseSoundSettingForMusic is true, Music
        /// mirrors this flag, so turning sound off or on also pauses or resumes music.
        /// </summary>
        public static bool SoundEffect
        {
            get { return getFlag(FLAG_SOUND); }
            set
            {
                if (value != SoundEffect)
                {
                    setFlag(FLAG_SOUND, value);

                    if (UseSoundSettingForMusic)
                    {
                        if (value == false) AudioManager.PauseMusic();
                        else AudioManager.ResumeMusic();
                    }
                }
            }
        }

        /// <summary>
        /// In mirror mode the setter stores nothing and only pauses or resumes playback, and the
        /// getter keeps returning SoundEffect. Only when mirroring is off is FLAG_MUSIC stored.
        /// </summary>
        public static bool Music
        {
            get { return UseSoundSettingForMusic ? SoundEffect : getFlag(FLAG_MUSIC); }
            set
            {
                if (value != Music)
                {
                    if (!UseSoundSettingForMusic) setFlag(FLAG_MUSIC, value);

                    if (value == false) AudioManager.PauseMusic();
                    else AudioManager.ResumeMusic();
                }
            }
        }

        public static bool IsNotificationEnabled
        {
            get { return NotificationReceiver.GetApplicationNotificationSettings(); }
        }

        /// <summary>
        /// When the OS reports notifications as disabled, the setter stores false whatever value it
        /// is given.
        /// </summary>
        public static bool LocalNotification
        {
            get { return getFlag(FLAG_LOCALNOTIFICATION); }
            set
            {
                if (IsNotificationEnabled)
                {
                    setFlag(FLAG_LOCALNOTIFICATION, value);
                } else { 
                    setFlag(FLAG_LOCALNOTIFICATION, false);
                }
            }
        }

        public static bool GameInvite
        {
            get { return getFlag(FLAG_GAME_INVITE); }
            set{ setFlag(FLAG_GAME_INVITE, value);}
        }

        public static bool FriendRequest
        {
            get { return getFlag(FLAG_FRIENDREQUEST); }
            set { setFlag(FLAG_FRIENDREQUEST, value); }
        }

        public static bool Vibration
        {
            get { return getFlag(FLAG_VIBRATION); }
            set { setFlag(FLAG_VIBRATION, value); }
        }

        public static bool TableChat
        {
            get { return getFlag(FLAG_TABLECHAT); }
            set { setFlag(FLAG_TABLECHAT, value); }
        }

        /// <summary>
        /// Not persisted; it starts as true on every launch.
        /// </summary>
        public static bool UseSoundSettingForMusic = true;

        private const string DeviceKeyStorageKey = "__devkey__";
        private const string OldVersionDeviceStorageKey = "storedDeviceKey";

        /// <summary>
        /// Reads the current key first. If that key is null or empty, it reads the older storage
        /// key, strips double quotes from it and copies the result under the current key, so the
        /// migration runs once. It can still return null or "" when neither key holds a value.
        /// </summary>
        public static string LastDeviceKey
        {
            get
            {
                string devKey = Storage.Load<string>(DeviceKeyStorageKey);

                if (devKey == null || devKey == "")
                {
                    devKey = Storage.Load<string>(OldVersionDeviceStorageKey);

                    if (devKey != null && devKey != "")
                    {
                        devKey = devKey.Replace("\"", "");
                        Storage.Save(DeviceKeyStorageKey, devKey);
                    }
                }

                return devKey;
            }
            set { Storage.Save(DeviceKeyStorageKey, value); }
        }

        private const string LastLoginTypeStorageKey = "__logintype__";

        public static LoginType LastLoginType
        {
            // Yields the enum value -1 when nothing has been stored.
            get { return (LoginType)Storage.Load<int>(LastLoginTypeStorageKey, -1); }
            set { Storage.Save(LastLoginTypeStorageKey, (int)value); }
        }

        private const string TableFlagsKey = "__tableFlagskey__";
        public static int LastTableFlags
        {
            get { return Storage.Load<int>(TableFlagsKey); }
            set { Storage.Save(TableFlagsKey, value); }
        }

        private const string TablePercentKey = "__tablePercentkey__";
        public static float LastTablePercent
        {
            get { return Storage.Load<float>(TablePercentKey); }
            set { Storage.Save(TablePercentKey, value); }
        }

        private const string InstallSourceStorageKey = "__installsrc__";

        public static string InstallSource
        {
            get { return Storage.Load<string>(InstallSourceStorageKey); }
            set { Storage.Save(InstallSourceStorageKey, value); }
        }

        private const string LanguageStorageKey = "__language__";

        public static string Language
        {
            get { return Storage.Load<string>(LanguageStorageKey); }
            set { Storage.Save(LanguageStorageKey, value); }
        }

        private const string LastPlayedStorageKey = "__lastPlayed__";

        /// <summary>
        /// Stored as one Dynamic keyed by the player id as a string, so several accounts on one
        /// device each keep their own list. The getter returns an empty list when there is no entry
        /// for myId. The setter replaces only the current player's entry.
        /// </summary>
        public static List<FriendModel> LastPlayed
        {
            get
            {
                var lp = Storage.Load<Dynamic>(LastPlayedStorageKey);
                if (lp == null || lp.ContainsKey("" + GlobalModel.myId) == false) return new List<FriendModel>();

                var playerLp = lp.ToList<object>("" + GlobalModel.myId);

                return JsonModel.Deserialize<List<FriendModel>>(playerLp);
            }
            set
            {
                var lp = Storage.Load<Dynamic>(LastPlayedStorageKey) ?? new Dynamic();
                var playerLp = new List<object>();
                foreach (var item in value)
                {
                    playerLp.Add(JsonModel.Serialize(item));
                }
                lp["" + GlobalModel.myId] = playerLp;

                Storage.Save(LastPlayedStorageKey, lp);
            }
        }

        private static readonly string FbImageHashKey = "__imageHashKey__";

        public static string FbImageHash
        {
            get { return Storage.Load<string>(FbImageHashKey); }
            set { Storage.Save(FbImageHashKey, value); }
        }

        public static bool IsFacebookLogin
        {

            get
            {
                if (LastLoginType != LoginType.Facebook) return false;
                return true;            
            }
        }

        private const string UserMailStorageKey = "__mailkey__";

        /// <summary>
        /// The mail and OneSignal getters return "" instead of null when nothing is stored.
        /// </summary>
        public static string UserMail
        {
            get
            {
                var mail = Storage.Load<string>(UserMailStorageKey);
                return mail ?? "";
            }
            set
            {
                Storage.Save(UserMailStorageKey, value);
            }
        }

        private const string OneSignalUserIdKey = "__onesignal__";
        public static string OneSignalUserId
        {
            get
            {
                var key = Storage.Load<string>(OneSignalUserIdKey);
                return key ?? "";
            }
            set
            {
                Storage.Save(OneSignalUserIdKey, value);
            }
        }

        private const string AskPushNotifKey = "__askpushnotif__";
        public static long LastPushNotifAskTime
        {
            get
            {
                // The stored value is loaded as object and converted with ToLong.
                return Storage.Load<object>(AskPushNotifKey).ToLong();
            }
            set
            {
                Storage.Save(AskPushNotifKey, value);
            }
        }
    }
}
