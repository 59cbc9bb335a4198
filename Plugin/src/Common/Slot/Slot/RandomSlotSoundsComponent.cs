/*
 * Plays one randomly chosen sound after a spin whose win exceeds a bet-based threshold, unless
 * another win presentation has posted a message. Load must run before Initialize, because
 * Initialize searches the sounds scene that Load stores. Initialize fills the sound list, and Run
 * picks from that list.
 */
using System;
using Evtero;
using Evtero.Scene;
using Plugin.Common.Slot.Components;
using ReelsEngine;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.Slot
{
    internal class RandomSlotSoundsComponent: SlotComponent,IRunnerComponent
    {
        /// <summary>
        /// Format pattern for the scene names searched in Initialize; numbering starts at 0.
        /// </summary>
        private const string SOUND_NAME = "randomSound_{0}";

        private SceneObject _scene;
        private ResponseWrapper _responseWrapper;
        private readonly bool _isMultipler;
        
        public override void Load(LoadContext context)
        {
            _responseWrapper = context.ResponseWrapper;
            _scene = context.SoundsScene;
        }

        public override void Initialize()
        {
            // The search stops at the first index with no matching object, so a gap in the
            // numbering hides every later sound.
            for (int i = 0; ; i++)
            {
                SceneObject so = _scene.BFSearch<SceneObject>(string.Format(SOUND_NAME, i));
                if(so == null)
                    break;
                // Only the first component is checked. An object whose first component is not a
                // sound is skipped, but the search goes on.
                var sound = so.Components.All[0] as BaseSoundSceneObject;
                if (sound != null)
                {
                    _sounds.Add(sound);
                }
            }
        }

        private readonly System.Collections.Generic.List<BaseSoundSceneObject> _sounds = new System.Collections.Generic.List<BaseSoundSceneObject>();
        private readonly Random _random = new Random();

        public RandomSlotSoundsComponent(bool isMultipler = false)
        {
            _isMultipler = isMultipler;
        }

        public void Run(Awaiter<bool> awaiter)
        {
            SpinResult response = _responseWrapper.SpinResult;
            if (response != null && IsCanRun(response))
            {
                // A message from any of these four components suppresses the random sound; the
                // chain yields the first non-null message.
                var orMessage = CommunicationComponentsManager.GetMessage("MegaWinComponent") ??
                                CommunicationComponentsManager.GetMessage("BigWinComponent") ??
                                CommunicationComponentsManager.GetMessage("CustomExtraWinComponent") ??
                                CommunicationComponentsManager.GetMessage("FiveOAKFeatureComponent");
                if (orMessage == null)
                {
                    if (_sounds.Count > 0)
                        _sounds[_random.Next(0, _sounds.Count)].Play();
                }
            }
        }

        private bool IsCanRun(SpinResult response)
        {
            // The threshold is the bet times either the bet multiplier or the line count. For
            // example, a bet of 2 with 20 lines needs a win above 40, and a win of exactly 40
            // plays nothing.
            double sco = _isMultipler ? response.betMultiplier.value : response.linesCount;
            return response.winAmount > sco * response.bet.value;
        }
    }
}
