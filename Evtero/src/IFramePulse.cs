/*
 * Defines the frame pulse that listeners subscribe to, the options used at platform start-up, and
 * two pulsers driven by hand through Pulsate. ManualFramePulse scales the elapsed time and
 * forwards it once per frame id. MonitorFramePulse forwards every call and also watches a master
 * pulser to tell when its own pulses stop arriving and when they come back.
 */
using System;

namespace Evtero
{
    // ------------------------------------------ //

    public interface IFramePulse
    {
        event Action<float> FramePulsate;

        float TimeScale { get; set; }
    }

    // ------ //

    public class PlatformInitOptions
    {
        public uint SoundSources;
        public Graphics.DisplayMode DisplayMode;

        public PlatformInitOptions()
        {
            RefreshRateDivider = 1;
            DisplayMode.Stencil =8;
        }

        public uint RefreshRateDivider
        {
            get { return _rateDivider; }
            set
            {
                // Zero is ignored and the previous divider kept, so the divider starts at 1 and
                // never becomes 0.
                _rateDivider = value > 0 ? value : _rateDivider;
            }
        }
        uint _rateDivider;
    }

    // ------ //

    public class ManualFramePulse : IManualFramePulse
    {
        public event Action<float> FramePulsate;

        public float TimeScale { get; set; }

        public ManualFramePulse()
        {
            TimeScale = 1;
        }

        public void Pulsate(uint frameUID, float elapsedTime)
        {
            // Repeated calls with the same frame id are dropped, so listeners are pulsed once per
            // frame; since the stored id starts at 0, a first call with id 0 is dropped too, and
            // with no subscribers the id is not recorded.
            if (FramePulsate != null && frameUID != this.frameUID)
            {
                this.frameUID = frameUID;
                elapsedTime *= TimeScale;
                FramePulsate(elapsedTime);
            }
        }

        uint frameUID = 0;
    }

    // ------ //

    public class MonitorFramePulse : IManualFramePulse
    {
        public event Action<float> PausePulsate;
        public event Action<float> ResumePulsate;
        public event Action<float> FramePulsate;

        public float TimeScale { get; set;}

        public MonitorFramePulse(IFramePulse masterPulser)
        {
            _monitorStarted = false;
            _masterPulser = masterPulser;
            TimeScale = 1;
        }

        public void Reset()
        {
            _gamePulseCounter = 0;
        }

        public void StartMonitor()
        {
            if (!_monitorStarted)
            {
                _monitorStarted = true;
                _gamePulseCounter = 0;
                _masterPulser.FramePulsate += OnGameFramePulse;
            }
        }

        public void StopMonitor()
        {
            if (_monitorStarted)
            {
                _monitorStarted = false;
                _masterPulser.FramePulsate -= OnGameFramePulse;
            }
        }

        public void Pulsate(uint frameUID, float elapsedTime)
        {
            elapsedTime *= TimeScale;
            if (_monitorStarted)
            {
                // Two or more master pulses since the last own pulse mean a pause was reported, so
                // resume is raised with the scaled time before the normal pulse.
                if (_gamePulseCounter > 1 && ResumePulsate != null)
                {
                    ResumePulsate(elapsedTime);
                }
                _gamePulseCounter = 0;
            }

            if (FramePulsate != null)
                FramePulsate(elapsedTime);
        }

        void OnGameFramePulse(float elapsedTime)
        {
            if (_monitorStarted)
            {
                _gamePulseCounter ++;
                // Pause is raised only on the second master pulse with no own pulse in between,
                // once per gap, and carries the master's unscaled time.
                if (_gamePulseCounter == 2 && PausePulsate != null)
                {
                    PausePulsate(elapsedTime);
                }
            }
        }

        readonly IFramePulse _masterPulser;
        ulong _gamePulseCounter = 0;

        bool _monitorStarted;
    }
}
