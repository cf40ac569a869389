/*
 * Data contracts that read a serialized support list into VideoClient entries. Each entry names a
 * process and its window process, a pause hotkey, an app name and type, and flags that choose how
 * it is handled. Only members marked DataMember are read or written.
 */
using System.Runtime.Serialization;

namespace PelviDex.Models
{
    [DataContract]
    public class VideoSupportCollection
    {
        [DataMember(Name = "hpd_viedo_pause_support_list")]
        public VideoClient[] VideoClientList { get; set; }
    }

    [DataContract]
    public class VideoClient
    {
        /// <summary>
        /// Not a DataMember, so it is never serialized and stays null after deserialization until
        /// code sets it; the same holds for WinProcess.
        /// </summary>
        public System.Diagnostics.Process Process { get; set; }

        [DataMember(Name = "process_name")]
        public string ProcessName { get; set; }

        [DataMember(Name = "hotkey_pause")]
        public string HotkeyPause { get; set; }


        [DataMember(Name = "app_name")]
        public string AppName { get; set; }


        [DataMember(Name = "app_type")]
        public string AppType { get; set; }

        [DataMember(Name = "can_audio_session_sync_immediately")]
        public bool CanAudioSessionSyncImmediately { get; set; }

        public System.Diagnostics.Process WinProcess { get; set; }


        [DataMember(Name = "win_process_name")]
        public string WindowProcessName { get; set; }

        [DataMember(Name = "use_help_lock")]
        public bool UseHelpLock { get; set; }

        [DataMember(Name = "special_player")]
        public bool SpecialPlayer { get; set; }
    }
}
