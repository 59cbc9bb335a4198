/*
 * Base for view contexts that present popups and screens on top of themselves. Each presented
 * object goes under a new FadeSceneObject, which is added through the component manager. The
 * object stays registered on the navigation stack until its close task ends; then it is detached
 * and the fade is disposed. A one-slot semaphore lets only one ShowModal or ShowModalScreen run at
 * a time, while ShowNormal skips it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Evtero.Scene;
using Slots.Common.Helpers;
using Slots.Common.Utils;
using Slots.Common.Navigation;
using BrivaRix.Common.Screens.Popups;
using BrivaRix.Common.Utils;
using XLog;

namespace BrivaRix.Common.Screens
{
	public abstract class ViewContextImpl : IViewContext
	{
		/// <summary>
		/// The semaphore is held for the whole time a modal is on screen, not only while it is
		/// being added.
		/// </summary>
		private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1);
		private readonly IComponentManager _componentManager;

		protected ViewContextImpl()
		{
		}

		protected ViewContextImpl(IComponentManager componentManager)
			: this()
		{
			_componentManager = componentManager;
		}

		public bool IsDisposed { get; private set; }

		public void Dispose()
		{
			Dispose(true);
			IsDisposed = true;
			GC.SuppressFinalize(this);
		}

		~ViewContextImpl()
		{
			Dispose(false);
		}

		public void Deinitialize()
		{
			// Children are removed in Dispose mode, not just detached.
			SceneObject.RemoveAllChildren(ComponentRemoveMode.Dispose);
		}

		protected virtual void Dispose(bool disposing)
		{
			// The finalizer path passes false, so it touches no scene objects.
			if (disposing)
			{
				Deinitialize();
				SceneObject.DisposeIfNotNull();
			}
		}

		public abstract SceneObject SceneObject { get; }

		public virtual bool OnNavigateBack()
		{
			return false;
		}

		public async Task WaitForIdle(CancellationToken cancellationToken)
		{
			// Taking the semaphore and releasing it at once just waits until no modal that holds
			// it is in progress.
			await _semaphore.WaitAsync(cancellationToken);
			_semaphore.Release();
		}

		public async Task ShowModalSafe<T>(IPopup<T> popup, CancellationToken cancellationToken)
		{
			// Only cancellation is swallowed; other exceptions still reach the caller.
			try
			{
				await ShowModal(popup, cancellationToken);
			}
			catch (OperationCanceledException)
			{
			}
		}

		public async Task<T> ShowModal<T>(IPopup<T> popup, CancellationToken cancellationToken = default(CancellationToken), float fade = 0.35f)
		{
			if (popup == this)
			{
				throw new InvalidOperationException("Cannot show popup in itself");
			}

			popup.SetCloseToken(cancellationToken);
			try
			{
				// The close task comes from subscribing to the popup's Close event with the given
				// token. The finally block disposes the popup whether it closed, was cancelled or
				// failed.
				return await ShowModal(popup, TaskHelpers.FromEvent<T>(a => popup.Close += a, a => popup.Close -= a, cancellationToken), popup.SetShown, fade, Mode.Modal);
			}
			finally
			{
				popup.Dispose();
			}
		}
		public async Task<T> ShowNormal<T>(IPopup<T> popup, CancellationToken cancellationToken = default(CancellationToken), float fade = 0.35f, Mode mode = Mode.Updatable)
		{
			if (popup == this)
			{
				throw new InvalidOperationException("Cannot show popup in itself");
			}

			popup.SetCloseToken(cancellationToken);
			try
			{
				// Works like the modal overload but goes through ShowNormal, so it never waits on
				// the semaphore. Here the mode defaults to Updatable.
				return await ShowNormal(popup, TaskHelpers.FromEvent<T>(a => popup.Close += a, a => popup.Close -= a, cancellationToken), popup.SetShown, fade, mode);
			}
			finally
			{
				popup.Dispose();
			}
		}
		public virtual async Task ShowModalScreen(IScreen screen, Task closeTask)
		{
			// This waits with no token, so it blocks until any running modal finishes.
			await _semaphore.WaitAsync();

			var fadeSceneObject = new FadeSceneObject(screen.SceneObject.Game, screen.ContentManager);
			_componentManager.Add(fadeSceneObject, new ComponentOption { Mode = Mode.Modal });
			fadeSceneObject.AddChild(screen.SceneObject);
			Static.NavigationStack.RegisterView(screen);

			// Unlike popups, a screen hides this context's own scene and gets no scale or fade
			// animation.
			SceneObject.Hidden = true;
			try
			{
				await closeTask;
			}
			catch (OperationCanceledException)
			{
				// Just continue
			}
			finally
			{
				SceneObject.Hidden = false;

				Static.NavigationStack.UnregisterView(screen);
				// The screen's scene object is removed in Detach mode before the fade object is
				// removed in Dispose mode.
				fadeSceneObject.RemoveChild(screen.SceneObject, ComponentRemoveMode.Detach);
				_componentManager.Remove(fadeSceneObject, ComponentRemoveMode.Dispose);
				_semaphore.Release();
			}
		}

		private async Task<T> ShowModalInternal<T>(ISceneObjectHolder sceneObjectHolder, Task<T> closeTask, Action addedCallback = null,
			float fade = 0.35f, Mode mode = Mode.Modal)
		{
			var sceneObject = sceneObjectHolder.SceneObject;

			var fadeSceneObject = new FadeSceneObject(sceneObjectHolder.SceneObject.Game, sceneObjectHolder.SceneObject.ContentManager)
			{
				Tag = mode.ToString()
			};
			_componentManager.Add(fadeSceneObject, new ComponentOption { Mode = mode });
			// addedCallback runs after the scene is attached; the popup overloads pass SetShown
			// here.
			fadeSceneObject.AddChild(sceneObject);

			if (addedCallback != null)
			{
				addedCallback();
			}

			using (var animator = new Animator())
			{
				// With fade 0.35, f goes from 0.3 to 1, so the fade rises from 0.105 to 0.35 and
				// the scale from 0.3 to 1.
				animator.LinearInterpolation(200f, 0.3f, 1f, f =>
				{
					fadeSceneObject.Fade = fade * f;
					sceneObject.Model.Scale = new Vector2D(f, f);
				});

				try
				{
					// The view stays registered only while the close task is awaited, and the
					// animator is disposed only after that.
					Static.NavigationStack.RegisterView(sceneObjectHolder);
					return await closeTask;
				}
				finally
				{
					Static.NavigationStack.UnregisterView(sceneObjectHolder);
					fadeSceneObject.RemoveChild(sceneObject, ComponentRemoveMode.Detach);
					_componentManager.Remove(fadeSceneObject, ComponentRemoveMode.Dispose);
				}
			}
		}

		public virtual async Task<T> ShowModal<T>(ISceneObjectHolder sceneObjectHolder, Task<T> closeTask,
			Action addedCallback = null, float fade = 0.35f, Mode mode = Mode.Modal)
		{
			await _semaphore.WaitAsync();
			try
			{
				return await ShowModalInternal(sceneObjectHolder, closeTask, addedCallback, fade, mode);
			}
			finally
			{
				_semaphore.Release();
				Log.Trace("Showing modal screen... Completed. Semaphore released");
			}
		}
		public virtual async Task<T> ShowNormal<T>(ISceneObjectHolder sceneObjectHolder, Task<T> closeTask,
			Action addedCallback = null, float fade = 0.35f, Mode mode = Mode.Modal)
		{
			return await ShowModalInternal(sceneObjectHolder, closeTask, addedCallback, fade, mode);
		}

		private static readonly Logger Log = LogManager.Default.GetLogger(typeof(ViewContextImpl).Name);
	}
}
