/*
 * Loads dragon scene objects for the feature. StartLoadAsync fills a per-type path pattern with an
 * index and loads the scene's root on a worker task tied to the shared cancellation token.
 * StartLoad loads the blue or red icon animation scene on the calling thread. Cancellation reaches
 * callers of StartLoadAsync as OperationCanceledException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Plugin.Common.Minigame;

namespace Plugin.Common.Slot.Slot.Slot81
{
	internal class DragonChaseSceneLoader
	{
		#region Fields

		private readonly Game _game;
		private readonly IContentManager _contentManager;
		private readonly CancellationTokenSource _cancellationTokenSource;
		
		private const string BLUE_DRAGON_PATH = "slot/dragon/blue/way{0}.object";
		private const string RED_DRAGON_PATH = "slot/dragon/red/way{0}.object";
		private const string START_DRAGONS_PATH = "slot/dragon/start/dragon_{0}.object";

		private const string ANIMATION_BLUE_DRAGON_PATH = "slot/dragon/blue_icon/scene.object";
		private const string ANIMATION_RED_DRAGON_PATH = "slot/dragon/red_icon/scene.object";

		private const string FINISH_BLUE_DRAGON_PATH = "slot/dragon/finish/dragon_{0}.object";

		#endregion

		#region Members

		public DragonChaseSceneLoader(Game game, IContentManager contentManager, CancellationTokenSource cancellationTokenSource)
		{
			_game = game;
			_contentManager = contentManager;
			_cancellationTokenSource = cancellationTokenSource;
		}

		public async Task<SceneObject> StartLoadAsync(DragonsType dragonsType, int index)
		{
			try
			{
				string path = GetPathPattern(dragonsType);
				// For example, Blue with index 2 loads slot/dragon/blue/way2.object. If the token
				// is already cancelled, awaiting throws TaskCanceledException, which the catch
				// rethrows as OperationCanceledException.
				var task = Task.Run(() => SceneHelper.LoadScene(_contentManager, _game, string.Format(path, index), "root"), _cancellationTokenSource.Token);
				return await task;
			}
			catch (TaskCanceledException)
			{
				throw new OperationCanceledException();
			}
		}

		public SceneObject StartLoad(DragonsType dragonsType)
		{
			// Any type other than Blue loads the red animation scene.
			string path = dragonsType == DragonsType.Blue ? ANIMATION_BLUE_DRAGON_PATH : ANIMATION_RED_DRAGON_PATH;
			return SceneHelper.LoadScene(_contentManager, _game, path, "root");
		}

		private string GetPathPattern(DragonsType dragonsType)
		{
			switch (dragonsType)
			{
				case DragonsType.Blue: return BLUE_DRAGON_PATH;
				case DragonsType.Red: return RED_DRAGON_PATH;
				case DragonsType.StartFreeSpins: return START_DRAGONS_PATH;
				case DragonsType.FinishDragon: return FINISH_BLUE_DRAGON_PATH;

				// An unlisted type throws TaskCanceledException inside StartLoadAsync's try, so
				// the caller sees it as OperationCanceledException, the same as a cancellation.
				default:
					throw new TaskCanceledException();
			}
		}

		#endregion
	}
}
