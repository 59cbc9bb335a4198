/*
 * Fades a streaming sound's volume in or out over a set duration by running an interpolation
 * action on the game's action system, and raises Beginning and Done when the fade starts and ends.
 * Only one fade runs per instance: Apply stops the previous one, and Stop halts it and resets the
 * volume.
 */
using System;
using Evtero;
using Evtero.Actions;
using Evtero.AudioPlayers;
using Slots.Common;

namespace Plugin.Common
{
    public class PluginFadeEffect
    {
        private readonly StreamingPlayer sound;
        /// <summary>
        /// Holds the running fade so a later Apply or Stop can halt it; stays null until Apply
        /// runs.
        /// </summary>
        private ActionActivator activator;

        public SlotsGame Game { get; set; }

        public Fade Type { get; set; }

        public float Duration { get; set; }

        public event Action Beginning;
        
        public event Action Done;

        public PluginFadeEffect(StreamingPlayer sound)
        {
            this.sound = sound;
        }

        public void Apply()
        {
            // Fade.In goes from 0 up to the volume the sound has when Apply is called; any other
            // Type goes from that volume down to 0. For a fade-in, the sound's volume must already
            // be at its target level before Apply.
            var startVolume = Type == Fade.In
                ? 0
                : sound.Volume;
            var endVolume = Type == Fade.In
                ? sound.Volume
                : 0;

            // Duration is multiplied by 1000 before it is passed to the action, so 0.5 becomes
            // 500.
            var interpolateVolumeAction = new InterpolateAction<float>()
                .WithParameters( Duration*1000, startVolume, endVolume,
                    (x1, x2, amount) => (float) MathHelper.LinearInterpolation(x1, x2, amount) );

            interpolateVolumeAction.ValueChange += obj =>
                                          {
                                              // Skips writes once the sound is disposed, so a fade
                                              // still running afterwards leaves it alone.
                                              if (sound.IsDisposed == false)
                                                  sound.Volume = obj;
                                          };

            // Stops any earlier fade so two actions never write the volume at once; calling Apply
            // again replaces the running fade.
            if(activator!=null)
                activator.Stop();

            // Game must be set through SetParams or the property before Apply, because the
            // activator is bound to it.
            activator = new ActionActivator(Game, interpolateVolumeAction);

            activator.Action.Beginning += () =>
                                          {
                                              if (Beginning != null)
                                                  Beginning();
                                          };

            activator.Action.Done += () =>
                                     {
                                         if (Done != null)
                                             Done();
                                     };

            activator.Start();
        }

        public void Stop()
        {
            if(activator!=null)
                activator.Stop();

            // Resets the volume to 1 whatever the Type was, not to the level it had before the
            // fade.
            if (sound != null && sound.IsDisposed == false)
                sound.Volume = 1;
        }

        public void SetParams( SlotsGame game, Fade type, float duration )
        {
            Game = game;
            Type = type;
            Duration = duration;
        }
    }
}
