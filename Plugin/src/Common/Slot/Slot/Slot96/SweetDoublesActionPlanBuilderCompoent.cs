/*
 * Wires the Sweet Doubles stop logic into the machine. Load keeps the column count and sounds
 * scene, ProcessEnvironment uses them to create the shared border helper and the plan builder that
 * receives it, and Run stops the borders. Load must precede ProcessEnvironment, and
 * ProcessEnvironment must precede Run.
 */
using System.Linq;
using Evtero.Scene;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.EnvironmentComponents;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot96
{
	/// <summary>
	/// Инициализирует фабрику создающую планы действий
	/// и менеджер отвечающий за распределение состояний барабанного комплекса 
	/// </summary>
	internal class SweetDoublesActionPlanBuilderCompoent : BaseActionPlanBuilderComponent, IRunnerComponent
	{
		private int _slotColumns;
		private SweetDoublesSpecificAnticipatorBorders _borders;
		private SceneObject _soundsScene;

		public override void Load(LoadContext context)
		{
			base.Load(context);
			_slotColumns = context.SlotParams.SlotColumns;
			_soundsScene = context.SoundsScene;
		}

		public override void ProcessEnvironment(MachineEnvironment environment)
		{
			// The last anticipator activator drives the identical-reel borders, while the
			// builder's own anticipation uses the first one.
			var specificBorderActivator = environment.AnticipatorActivator.Last();

			_borders = new SweetDoublesSpecificAnticipatorBorders(specificBorderActivator, _slotColumns, _soundsScene);

			environment.AbstractActionPlanBuilder = new SweetDoublesActionPlanBuilder(environment.ReelEngine,
				environment.LineModel,
				environment.LineRenderObject,
				environment.AnimationName,
				environment.AnticipatorActivator,
				environment.WildActivator,
				environment.FeatureActivator,
				_graphicsSlotParams.WildIcons,
				_graphicsSlotParams.WildEnumerator,
				_borders);
		}

		public void Run(ReelsEngine.Awaiter<bool> awaiter)
		{
			_borders.Stop();
		}
	}
}
