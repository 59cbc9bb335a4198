/*
 * Builds the scatter win scene and flies its scatter object into the footer's win holder. Create
 * finds every scatter in the grid, places the scene over the first one and attaches
 * OnFlyObjectReady to the init state of scatter_obj. That handler reparents the object and moves
 * it, and once its fly state exits it disposes the object and calls OnScatterEnded.
 */
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Events;
using Evtero.Scene;
using Evtero.States;
using Evtero.SceneV2;
using ReelsEngine.BaseGame;
using Evtero.SceneV2.Resource;
using Plugin.Common.Slot.Footer;
using System;
using System.Collections.Generic;

namespace Plugin.Common.Slot.Slot.Slot86
{
	class Slot86ScatterPay : ScatterPay
	{
		public Slot86ScatterPay(GameEnvironment env, FooterComponent footerComponent, Game game, ScatterType scatterType)
			: base(env, footerComponent, game, scatterType)
		{
		}

		public override void Create(IReadOnlyList<List<int>> viewReels, int scatterId, SceneBuilder sceneBuilder, IContentManager contentManager, string nameScene)
		{
			SceneResource sceneResource = contentManager.Load<SceneResource>(_animObjectPath, null);
			Scene = sceneBuilder.BuildSceneObject<SceneObject>("root", sceneResource);
			Scene.StateMachine.Start();
			
			Positions = new List<Tuple<int, int>>();
			// The scan goes reel by reel and then row by row, so Positions[0] is the scatter with
			// the lowest reel index and, within that reel, the lowest row. Matches are appended to
			// _columns and _rows without clearing them first.
			for (int i = 0; i < viewReels.Count; i++)
			{
				for (int j = 0; j < viewReels[i].Count; j++)
				{
					if (viewReels[i][j] == scatterId)
					{
						_columns.Add(i);
						_rows.Add(j);
						Positions.Add(new Tuple<int, int>(i, j));
					}
				}
			}

			var flyHolder = Scene.FindById<SceneObject>("scatter_obj");

			flyHolder.StateMachine.FindStateById<State>("init").Entering += OnFlyObjectReady;
			
			Scene.StateMachine.PostEvent(new ParamEvent<FastString>("wild0"));

			_scatterPayText = Scene.FindById<TextSceneObject>(OBJECT_TEXT_NODE);

			if (_scatterPayText != null)
				_scatterPayText.Text = string.Empty;

			// The scene is offset from the icon layer by whole symbols: with 200 by 150 symbols
			// and the first scatter at reel 2, row 1, it moves by (400, 150). With no scatter it
			// keeps its built position.
			if (Positions.Count > 0)
				Scene.Model.Position = ((_environment.IconRenderObject as SceneObject).Model.Position
				                        + new Vector2D(_environment.ReelConfig.SymbolSize.X * Positions[0].Item1,
					                        _environment.ReelConfig.SymbolSize.Y * Positions[0].Item2));
		}

		protected override void OnFlyObjectReady()
		{
			var youWin = _footer.Footer.Scene.FindById<SceneObject>("win_holder");
			var scatterObject = Scene.FindById<SceneObject>("scatter_obj");

			// The world position is read before reparenting and then converted into the local
			// space of win_holder, so the object keeps its place on screen.
			var scatterPosition = scatterObject.Model.WorldPosition;

			scatterObject.DrawOrder = 10;

			scatterObject.SceneParent.RemoveChild(scatterObject);
			youWin.AddChild(scatterObject);

			scatterObject.Model.Position = youWin.TransformWorldToLocal(scatterPosition);
			var flyState = scatterObject.StateMachine.FindStateById("fly");

			Action end = null;
			// The delegate is declared null first so the lambda can remove itself, which means it
			// runs once, when the fly state exits.
			end = () =>
			{
				flyState.Exited -= end;
				youWin.RemoveChild(scatterObject, ComponentRemoveMode.Dispose);
				OnScatterEnded();

			};

			flyState.Exited += end;

			var flyingObj = new MoveToObject(scatterObject, youWin).WithInterpolateFunction((a, b, t) => a + ((b - a) * t))
				.WithDuration(_flyingTextTime);

			flyingObj.Beginning += () => scatterObject.PostStateMachineEventAsync("fly");

			_flyingObjActivator = new ActionActivator(_game, flyingObj);
			_flyingObjActivator.Start();
		}
	}
}
