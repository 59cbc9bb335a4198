/*
 * Creates an anticipator activator and a background activator for each engine from one shared
 * anticipator scene, then binds each pair to its reel engine. ProcessEnvironment must run before
 * Initialize: it sizes the arrays by EnginesCount and fills them, and Initialize pairs index i
 * with ReelEngines[i].
 */
using System.Collections.Generic;
using Evtero.SceneV2.Resource;
using Plugin.Common.Minigame;
using Plugin.Common.Slot.ReferenceAnticipators;
using ReelsEngine;

namespace Plugin.Common.Slot.MultiEngine
{
	internal class MultiEngineAnticipatorActivatorComponent : ReferenceAnticipatorsActivatorComponent
	{
		private IReelAnimationActivator[] _anticipatorActivators;
		private IReelAnimationActivator[] _anticipatorBgActivators;
		private int _enginesCount;
		private MultiEngineMachineEnvironment _multiEnviroment;

		private const string PREFICS = "_";

		public override void ProcessEnvironment(MachineEnvironment environment)
		{
			_multiEnviroment = (MultiEngineMachineEnvironment) environment;
			_enginesCount = _multiEnviroment.EnginesCount;

			_anticipatorBgActivators = new IReelAnimationActivator[_enginesCount];
			_anticipatorActivators = new IReelAnimationActivator[_enginesCount];
			// Each engine gets one list slot here, but the entries themselves stay null.
			_multiEnviroment.MultiAnticipatorActivators = new List<IReelAnimationActivator>[_enginesCount];

			var sceneResource = SceneHelper.LoadResource(_contentManager, AnticipatorsPath);
			// Without the resource the activator arrays stay full of nulls, and Initialize skips
			// them.
			if (sceneResource == null)
			{
				return;
			}

			_anticipatorsScene = SceneHelper.BuildScene(_contentManager, _game, sceneResource, "root");

			for (int i = 0; i < _enginesCount; i++)
			{
				var dto = GetAnticipatorDto();
				// Container and slot-start names get "_i" while anticipator names get "i_", so
				// engine 2 gets the suffixes "_2" and "2_".
				dto.AnticipatorsContainerTemplate += PREFICS + i;
				dto.AnticipatorsBgContainerTemplate = dto.AnticipatorsBgContainerTemplate + PREFICS + i;
				dto.SlotStartTemplate += PREFICS + i;
				dto.AnticipatorTemplate = dto.AnticipatorTemplate + i + PREFICS;
				dto.AnticipatorBgTemplate = dto.AnticipatorBgTemplate + i + PREFICS;
				dto.AnticipationIcons = _anticipationIcons;
				// This is overwritten on each pass, so the environment keeps the last engine's
				// activator; the per-engine activators are read back from the dto after the call.
				environment.AnticipatorActivator = CreateAnticipatorActivator(dto);
				_anticipatorActivators[i] = dto.AnticipatorsActivator;
				_anticipatorBgActivators[i] = dto.AnticipatorsBgActivator;
			}
		}

		public override void Initialize()
		{
			// There must be at least EnginesCount reel engines, or the indexer throws.
			var engines = _multiEnviroment.MultiReelEngines.ReelEngines;

			for (int i = 0; i < _enginesCount; i++)
			{
				if (_anticipatorActivators[i] != null)
					_anticipatorActivators[i].Engine = engines[i];
				if (_anticipatorBgActivators[i] != null)
					_anticipatorBgActivators[i].Engine = engines[i];
			}
		}
	}
}
