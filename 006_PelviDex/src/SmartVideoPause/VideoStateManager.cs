/*
 * Finds a process's audio session on the default playback device and turns its state or its peak
 * level into a VideoStateType. GetAudioSessionById does the lookup that both state methods build
 * on. One state method maps the Core Audio session state by number, and the other reads the
 * session's peak meter. Failures in the lookup and in GetProcessNameByPid are swallowed and yield
 * null or an empty string.
 */
using CoreAudioApi;
using PelviDex.Models;
using System;
using System.Diagnostics;
using System.Linq;

namespace PelviDex.SmartVideoPause
{
    public class VideoStateManager
    {
        /// <summary>
        /// Created once per manager and reused for every lookup.
        /// </summary>
        private MMDeviceEnumerator _MMDeviceEnumerator;

        public VideoStateManager()
        {
            _MMDeviceEnumerator = new MMDeviceEnumerator();
        }

        public AudioSessionControl GetAudioSessionById(int pId)
        {
            AudioSessionControl audioSession = null;
            try
            {
                _MMDeviceEnumerator?.EnumerateAudioEndPoints(EDataFlow.eRender, EDeviceState.DEVICE_STATEMASK_ALL);
                // Only the default render endpoint for the multimedia role is searched, so a
                // process playing on another device is not found.
                MMDevice mMDevice = _MMDeviceEnumerator?.GetDefaultAudioEndpoint(EDataFlow.eRender, ERole.eMultimedia);
                SessionCollection sessions = mMDevice?.AudioSessionManager?.Sessions;
                if (sessions == null || sessions.Count == 0)
                {
                    PluginAPI.LogHelper.WriteLog("HPD video sessions can not find");
                    return audioSession;
                }

                // Returns the first session whose ProcessID matches, or null when none matches or
                // when an exception is swallowed below.
                for (int i = 0; i < sessions.Count; i++)
                {
                    if (sessions[i]?.ProcessID == pId)
                    {
                        audioSession = sessions[i];
                        break;
                    }
                }
            }
            catch (Exception e)
            {
            }

            return audioSession;
        }

        public string GetProcessNameByPid(int pId)
        {
            string processName = "";
            try
            {
                // Yields null when no process has this id; the initial empty string is returned
                // only when enumeration throws.
                processName = Process.GetProcesses().Where(x => x.Id == pId).FirstOrDefault()?.ProcessName;
            }
            catch (Exception e)
            {
            }

            return processName;
        }

        public VideoStateType GetVideoStateBySession(int pId)
        {
            VideoStateType result = VideoStateType.UnKnown;
            try
            {
                var session = GetAudioSessionById(pId);
                if (session == null)
                {
                    return result;
                }
                // Cast by number: the Core Audio session states inactive 0, active 1 and expired 2
                // land on InActive, Active and Expired.
                result = (VideoStateType)session.State;
            }
            catch (System.Exception e)
            {
                PluginAPI.LogHelper.WriteLog(e.Message);
            }
            return result;
        }

        public VideoStateType GetVideoStateByAudioEndpointVolume(int pId)
        {
            VideoStateType result = VideoStateType.UnKnown;
            try
            {
                var session = GetAudioSessionById(pId);

                // Null when the session or its meter is missing; this is reported as
                // MasterPeakValueIsNull (99) so callers can tell it apart from UnKnown.
                var masterPeakValue = session?.AudioMeterInformation?.MasterPeakValue;
                if (masterPeakValue == null)
                {
                    PluginAPI.LogHelper.WriteLog("HPD video VideoStateManager GetVideoStateByAudioEndpointVolume masterPeakValue = null");
                    result = VideoStateType.MasterPeakValueIsNull;
                    return result;
                }
                // The tests run in order, and later ones overwrite result. A peak of 0 gives
                // InActiveOrMute when the session is active and InActive otherwise, 0.3 gives
                // Active, and -0.1 gives InActive.
                if (masterPeakValue == 0)
                {
                    if (session.State == AudioSessionState.AudioSessionStateActive)
                    {
                        result = VideoStateType.InActiveOrMute;
                    }
                    else
                    {
                        result = VideoStateType.InActive;
                    }
                }
                // The "E-" test catches values whose string form uses an exponent, such as 1E-05;
                // a negative one, such as -1E-05, is set back to InActive by the next test.
                if (masterPeakValue > 0 || masterPeakValue.ToString().Contains("E-"))
                {
                    result = VideoStateType.Active;
                }
                if (masterPeakValue < 0)
                {
                    result = VideoStateType.InActive;
                }
                PluginAPI.LogHelper.WriteLog(string.Format("HPD video VideoStateManager GetVideoStateByAudioEndpointVolume masterPeakValue:{0}, sessionState:{1}, ProcessID: {2}，state:{3}",
                    masterPeakValue,
                    session.State,
                    session.ProcessID,
                     result
                    ));
            }
            catch (Exception e)
            {
                PluginAPI.LogHelper.WriteLog("HPD video VideoStateManager GetVideoStateByAudioEndpointVolume error:" + e.Message);
            }

            return result;
        }
    }
}
