// Stand-in for the outside CoreAudioApi library, which no registry serves: a thin adapter with only
// the members PelviDex calls, handing on to NAudio's Core Audio classes (Windows only).
using NAudio.CoreAudioApi;

namespace CoreAudioApi
{
    public enum EDataFlow
    {
        eRender = DataFlow.Render,
    }

    public enum ERole
    {
        eMultimedia = Role.Multimedia,
    }

    public enum EDeviceState
    {
        DEVICE_STATEMASK_ALL = DeviceState.All,
    }

    public enum AudioSessionState
    {
        AudioSessionStateInactive = NAudio.CoreAudioApi.Interfaces.AudioSessionState.AudioSessionStateInactive,
        AudioSessionStateActive = NAudio.CoreAudioApi.Interfaces.AudioSessionState.AudioSessionStateActive,
        AudioSessionStateExpired = NAudio.CoreAudioApi.Interfaces.AudioSessionState.AudioSessionStateExpired,
    }

    public class MMDeviceEnumerator
    {
        private readonly NAudio.CoreAudioApi.MMDeviceEnumerator enumerator = new NAudio.CoreAudioApi.MMDeviceEnumerator();

        public void EnumerateAudioEndPoints(EDataFlow dataFlow, EDeviceState stateMask)
        {
            enumerator.EnumerateAudioEndPoints((DataFlow)dataFlow, (DeviceState)stateMask);
        }

        public MMDevice GetDefaultAudioEndpoint(EDataFlow dataFlow, ERole role)
        {
            return new MMDevice(enumerator.GetDefaultAudioEndpoint((DataFlow)dataFlow, (Role)role));
        }
    }

    public class MMDevice
    {
        private readonly NAudio.CoreAudioApi.MMDevice device;

        internal MMDevice(NAudio.CoreAudioApi.MMDevice device)
        {
            this.device = device;
        }

        public AudioSessionManager AudioSessionManager
        {
            get { return new AudioSessionManager(device.AudioSessionManager); }
        }
    }

    public class AudioSessionManager
    {
        private readonly NAudio.CoreAudioApi.AudioSessionManager manager;

        internal AudioSessionManager(NAudio.CoreAudioApi.AudioSessionManager manager)
        {
            this.manager = manager;
        }

        public SessionCollection Sessions
        {
            get { return new SessionCollection(manager.Sessions); }
        }
    }

    public class SessionCollection
    {
        private readonly NAudio.CoreAudioApi.SessionCollection sessions;

        internal SessionCollection(NAudio.CoreAudioApi.SessionCollection sessions)
        {
            this.sessions = sessions;
        }

        public int Count
        {
            get { return sessions.Count; }
        }

        public AudioSessionControl this[int index]
        {
            get { return new AudioSessionControl(sessions[index]); }
        }
    }

    public class AudioSessionControl
    {
        private readonly NAudio.CoreAudioApi.AudioSessionControl control;

        internal AudioSessionControl(NAudio.CoreAudioApi.AudioSessionControl control)
        {
            this.control = control;
        }

        public uint ProcessID
        {
            get { return control.GetProcessID; }
        }

        public AudioSessionState State
        {
            get { return (AudioSessionState)control.State; }
        }

        public AudioMeterInformation AudioMeterInformation
        {
            get { return new AudioMeterInformation(control.AudioMeterInformation); }
        }
    }

    public class AudioMeterInformation
    {
        private readonly NAudio.CoreAudioApi.AudioMeterInformation meter;

        internal AudioMeterInformation(NAudio.CoreAudioApi.AudioMeterInformation meter)
        {
            this.meter = meter;
        }

        public float MasterPeakValue
        {
            get { return meter.MasterPeakValue; }
        }
    }
}
