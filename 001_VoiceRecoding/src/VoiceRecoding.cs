/*
 * Records microphone audio to a WAV file, reports its length and plays it back, through a static
 * facade over one shared RecordHelper. Init must run first to store the folder, the file path, the
 * config value and the savefile flag. RecordChecked then builds the helper and checks that the
 * default capture endpoint is not muted, and only after that do BeginRecordVoiceId and
 * StopRecordVoiceId do anything. Stopping waits until the capture thread has closed the writer,
 * and the length is then read back from the file's RIFF header. Playback opens the same file with
 * a fresh reader and output each time, and seeking needs that playback to be running already.
 */
using NAudio.CoreAudioApi;
using NAudio.Wave;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Text;
using System.Threading;

namespace VoiceRecoding
{


    public static class Recoding
    {
        /// <summary>
        /// Built by RecordChecked and shared by every later call; while it is null, the record and
        /// seek calls do nothing and BeginPlayVoiceId returns 0.
        /// </summary>
        private static RecordHelper _recordHelper = null;
        private static string _dir;
        private static string _fullfileName;
        private static int _configId = 0;

        private static bool _savefile = false;
        private static int _recordtimes = 0;

        private static bool _isRecording = false;

        public static bool Init(string dir, string filename, int configId, bool savefile)
        {
            _dir = dir;
            // The one path used for both recording and playback; each new helper deletes whatever
            // file is already there.
            _fullfileName = Path.Combine(dir, filename);
            _configId = configId;
            _savefile = savefile;
            return true;
        }

        /// <summary>
        /// Any exception, such as having no default capture endpoint, also yields false, the same
        /// as a muted microphone.
        /// </summary>
        public static bool RecordChecked()
        {
            try
            {
                // Playback from the earlier helper is stopped before that helper is replaced, so
                // its reader no longer holds the file open when the new helper tries to delete it.
                ReleaseAudioResource();
                if (!Directory.Exists(_dir))
                {
                    Directory.CreateDirectory(_dir);
                }
                _recordHelper = new RecordHelper(_configId, _fullfileName);
                if (_recordHelper.GetMicrophoneMuteStatus())
                {
                    return false;
                }
                return true;

            }
            catch (Exception)
            {
                return false;
            }

        }

        public static bool BeginRecordVoiceId()
        {
            if (_recordHelper != null)
            {
                _recordtimes = 0;
                // Ending any running capture and any playback first keeps a single writer or
                // reader on the file; StopRecord waits for the earlier session's stop handler.
                StopRecordVoiceId();
                ReleaseAudioResource();
                _isRecording = true;
                _recordHelper.BeginRecord();
                return true;
            }
            return false;
        }

        public static int StopRecordVoiceId()
        {
            if (_recordHelper != null)
            {
                _isRecording = false;
                _recordHelper.StopRecord();
                // Whole seconds from the header. At 48 kHz stereo float the rate is 384000 bytes
                // per second, so a RIFF size of 7,680,000 gives 20. Anything under 15 seconds is
                // reported as 0, the same value as a missing or unreadable file.
                int duration = GetVoiceDuration(_fullfileName);
                if (duration < 15)
                    return 0;
                return duration;
            }
            _recordHelper = null;
            return 0;
        }

        public static bool ReleaseAudioResource()
        {
            try
            {
                // A null helper counts as success; only an exception while stopping returns false.
                _recordHelper?.StopPlayWave();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        public static bool RemoveVoiceIdFiles()
        {
            bool status = true;

            // Files are deleted only when Init was given savefile true; otherwise this returns
            // true and leaves the folder alone.
            if(!_savefile)
            {
                return true;
            }

            // Every file in the sample folder is removed; a missing folder throws out of this
            // method, not into the per-file catch.
            foreach (var file in Directory.GetFiles(_dir))
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception)
                {
                    // One failed delete makes the result false, but the loop goes on with the
                    // rest.
                    status = false;
                }
            }
            return status;
        }

        /// <summary>
        /// Returns true whatever the deletion outcome, and still runs the file removal when no
        /// helper exists.
        /// </summary>
        public static bool InterruptRecordVocieId()
        {
            if (_recordHelper != null)
            {
                _recordHelper.StopRecord();
                _recordHelper.StopPlayWave();
            }
            RemoveVoiceIdFiles();
            return true;
        }

        public static int BeginPlayVoiceId()
        {
            try
            {
                // A null helper or an unreadable file throws inside this call and the caller gets
                // 0, which looks the same as an empty recording.
                return _recordHelper.PlayWave();
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public static bool SetPlayVoiceIdProgress(int time)
        {
            try
            {
                // With no helper this does nothing and still reports true.
                _recordHelper?.PlayWaveFromPosition(time);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        public static string NetParseJson(string jsonStr, string attr)
        {
            try
            {
                // Returns the property's text, null when the property is absent, and "" when the
                // input is not a JSON object. String values come back without quotes.
                var jsonobj = JObject.Parse(jsonStr);
                return jsonobj[attr]?.ToString();
            }
            catch
            {
            }
            return "";
        }

        //------------------------- private

        private static int GetVoiceDuration(string fileName)
        {
            int duration = 0;
            try
            {
                if (File.Exists(fileName))
                {
                    WavFileInfo info = GetWavInfo(fileName);
                    // Filesize is the RIFF chunk size, which is the file length minus 8. A header
                    // that failed the check leaves the rate at 0, so the division throws and the
                    // catch returns 0.
                    duration = Convert.ToInt32(info.Filesize / Convert.ToInt64(info.Dwavgbytespersec));
                }
            }
            catch (Exception)
            {
            }
            return duration;
        }
        private static WavFileInfo GetWavInfo(string fileName)
        {
            WavFileInfo wavFile = new WavFileInfo();
            using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // Shorter files, or files without the RIFF, WAVE and fmt markers, give back an
                // object with every field at its default.
                if (stream.Length >= 44)
                {
                    byte[] binBuffer = new byte[44];
                    stream.Read(binBuffer, 0, 44);
                    if (Encoding.Default.GetString(binBuffer, 0, 4) == "RIFF" && Encoding.Default.GetString(binBuffer, 8, 4) == "WAVE" && Encoding.Default.GetString(binBuffer, 12, 4) == "fmt ")
                    {
                        wavFile.Groupid = Encoding.Default.GetString(binBuffer, 0, 4);
                        wavFile.Filesize = BitConverter.ToInt32(binBuffer, 4);
                        wavFile.Rifftype = Encoding.Default.GetString(binBuffer, 8, 4);
                        wavFile.Chunkid = Encoding.Default.GetString(binBuffer, 12, 4);
                        wavFile.Chunksize = BitConverter.ToInt32(binBuffer, 16);
                        wavFile.Wformattag = BitConverter.ToInt16(binBuffer, 20);
                        wavFile.Wchannels = BitConverter.ToUInt16(binBuffer, 22);
                        wavFile.Dwsamplespersec = BitConverter.ToUInt32(binBuffer, 24);
                        wavFile.Dwavgbytespersec = BitConverter.ToUInt32(binBuffer, 28);
                        wavFile.Wblockalign = BitConverter.ToUInt16(binBuffer, 32);
                        wavFile.Wbitspersample = BitConverter.ToUInt16(binBuffer, 34);
                        wavFile.Datachunkid = Encoding.Default.GetString(binBuffer, 36, 4);
                        wavFile.Datasize = BitConverter.ToInt32(binBuffer, 40);
                    }

                }
            }
            return wavFile;
        }
    }


    /// <summary>
    /// A plain holder for the first 44 header bytes as GetWavInfo reads them; it does no checking
    /// of its own.
    /// </summary>
    public class WavFileInfo
    {
        public string Groupid;
        public string Rifftype;
        public Int64 Filesize;
        public string Chunkid;
        public Int64 Chunksize;
        public Int16 Wformattag;
        public UInt16 Wchannels;
        public UInt64 Dwsamplespersec;
        public UInt64 Dwavgbytespersec;
        public UInt16 Wblockalign;
        public UInt16 Wbitspersample;
        public string Datachunkid;
        public Int64 Datasize;
    }


    /// <summary>
    /// Owns the capture device and writer, plus the playback reader and output, all for one file
    /// path. Capture events arrive on the capture thread, while the other methods run on the
    /// caller's thread.
    /// </summary>
    public class RecordHelper
    {
        private WaveInEvent _capture;
        private WaveFileWriter _writer;
        private WaveFileReader _reader;
        private WaveOut _waveOut;

        private string _savefilepath;

        /// <summary>
        /// Unsignaled from BeginRecord until the stop handler runs; StopRecord blocks on it.
        /// </summary>
        private ManualResetEvent _manualResetEvent = new ManualResetEvent(false);

        public bool MicrophoneMute { get; private set; }

        /// <summary>
        /// While set, incoming buffers are dropped rather than written, so paused stretches are
        /// missing from both the file and the reported duration.
        /// </summary>
        private bool _paused = false;

        private int _configId = 0;

        public RecordHelper(int configId, string savefilepath)
        {
            _savefilepath = savefilepath;
            _configId = configId;
            // Deletes any earlier recording at this path. The mute query that follows discards its
            // result, but it can throw when there is no default capture endpoint, and then
            // construction fails.
            InitializeCapture();
            GetMicrophoneMuteStatus();
        }

        public void BeginRecord()
        {
            MicrophoneMute = true;
            _capture?.Dispose();
            _capture = new WaveInEvent();
            // Both branches pick 48 kHz, two-channel, 32-bit float, and that format sets the bytes
            // per second that the duration is computed from.
            if (_configId == 0)
                _capture.WaveFormat = NAudio.Wave.WaveFormat.CreateIeeeFloatWaveFormat(48000, 2);
            else
                _capture.WaveFormat = NAudio.Wave.WaveFormat.CreateIeeeFloatWaveFormat(48000, 2);
            DeleteRecordFile();
            // Resetting before StartRecording makes StopRecord wait for this session's stop
            // handler rather than return on the earlier session's signal.
            _manualResetEvent.Reset();
            // The writer exists before the handlers are attached and capture starts, so the first
            // buffer already has somewhere to go.
            _writer = new WaveFileWriter(_savefilepath, _capture.WaveFormat);
            _capture.DataAvailable += RecordAudio_DataAvailable;
            _capture.RecordingStopped += Capture_RecordingStopped;
            _capture.StartRecording();
        }

        public void PauseRecord()
        {
            _paused = true;
        }

        public void RestoreRecord()
        {
            _paused = false;
        }

        public void StopRecord()
        {
            try
            {
                _capture?.StopRecording();
                // Blocks until Capture_RecordingStopped sets the event, even when that handler ran
                // first on the capture thread, so the writer is flushed and closed before the
                // duration is read.
                if (_capture != null)
                    _manualResetEvent.WaitOne();
            }
            catch
            {
                /* ignored */
            }
        }

        public bool GetMicrophoneMuteStatus()
        {
            // The device and the enumerator are disposed on every call, a failing one included, so
            // each check queries the current default endpoint.
            using (var enumerator = new MMDeviceEnumerator())
            using (var device = enumerator.GetDefaultAudioEndpoint(DataFlow.Capture, Role.Multimedia))
            {
                return device.AudioEndpointVolume.Mute;
            }
        }

        public int PlayWave()
        {
            // The previous reader and output are disposed first, so repeated plays do not leave
            // the file open twice.
            _reader?.Dispose();
            _waveOut?.Dispose();
            _reader = new WaveFileReader(_savefilepath);
            _reader.CurrentTime = new TimeSpan(0, 0, 0, 0, 0);
            _waveOut = new WaveOut();
            _waveOut.Init(_reader);
            _waveOut.Play();
            // Playback runs in the background and this returns at once. Convert.ToInt32 rounds the
            // length to the nearest second with ties to even, so 20.5 gives 20 and 21.5 gives 22.
            return Convert.ToInt32(_reader.TotalTime.TotalSeconds);
        }


        public void PlayWaveFromPosition(int seconds)
        {
            // Needs a prior PlayWave; without a reader and output it throws, and
            // SetPlayVoiceIdProgress returns false.
            _waveOut.Stop();
            // The TimeSpan arguments are hours, minutes and seconds, so 90 seeks to 1:30; the
            // output is initialised again on the moved reader before it resumes.
            _reader.CurrentTime = new TimeSpan(0, 0, seconds);
            _waveOut.Init(_reader);
            _waveOut.Play();
        }

        public void StopPlayWave()
        {
            // The output is stopped and released before the reader it pulls from. Nulling both
            // lets later calls start fresh and makes repeat calls harmless.
            _waveOut?.Stop();
            _waveOut?.Dispose();
            _waveOut = null;
            _reader?.Dispose();
            _reader = null;
        }

        private void InitializeCapture()
        {
            // Creating a helper therefore discards any recording left at the path.
            DeleteRecordFile();
        }

        private void RecordAudio_DataAvailable(object sender, WaveInEventArgs e)
        {
            if (!_paused)
            {
                // Only the first BytesRecorded bytes of the buffer are valid, and the buffer can
                // be larger.
                _writer?.Write(e.Buffer, 0, e.BytesRecorded);
            }

        }

        private void Capture_RecordingStopped(object sender, StoppedEventArgs e)
        {
            try
            {
                // This runs on the capture thread after the stop. Disposing the writer fills in
                // the header sizes that GetVoiceDuration later reads.
                _capture?.Dispose();
                _capture = null;
                _writer?.Flush();
                _writer?.Dispose();
                _writer = null;

                // The event stays set until the next BeginRecord, so a wait that starts after this
                // handler ran returns at once.
                _manualResetEvent.Set();
            }
            catch (Exception)
            {
            }
        }

        private void DeleteRecordFile()
        {
            // A failed delete is ignored here.
            if (File.Exists(_savefilepath))
            {
                try
                {
                    File.Delete(_savefilepath);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
