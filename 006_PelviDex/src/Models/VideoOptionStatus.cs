/*
 * Data contract holding the last pause and resume times as strings, plus a flag for whether the
 * last set succeeded.
 */
using System.Runtime.Serialization;

namespace PelviDex.Models
{
    [DataContract]
    public class VideoOptionStatus
    {
        [DataMember(Name = "last_pause_time")]
        public string LastPauseTime { get; set; }

        [DataMember(Name = "last_resume_time")]
        public string LastResumeTime { get; set; }

        [DataMember(Name = "is_last_set_successed")]
        public bool IsLastSetSuccessed { get; set; }
    }
}
