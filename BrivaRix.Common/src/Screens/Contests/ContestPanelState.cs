/*
 * Base class for the screens that ContestPanel switches between: it holds the event handler and
 * sound manager, receives settings through SetSettings after construction, and supplies no-op
 * hooks that subclasses override as needed.
 */
using System;
using BrivaRix.Common.Screens.Contests.Data;
using Evtero;
using Evtero.Scene;
using Slots.Common;
using Slots.Common.Lobby.Model.Contests.Response;

namespace BrivaRix.Common.Screens.Contests
{
  internal abstract class ContestPanelState : IDisposable
  {
    protected IContestPanelEventHandler EventHandler;
    public abstract SceneObject SceneObject { get; }
	  /// <summary>
	  /// Initialised before the constructor body runs, so subclasses can use it in their own
	  /// constructors.
	  /// </summary>
	  protected SoundManager _soundManager = Static.SoundManager;

    protected ContestsSettingsResponse ContestsSettings { get; private set; }

    protected ContestPanelState(IContestPanelEventHandler eventHandler)
		{
      EventHandler = eventHandler;
		}

		public virtual void Update(GameTime time)
		{
		}

    public virtual void Init(ContestUserListDto info)
    {
    }

    public virtual void Update(ContestInfo contest)
    {
    }

    public virtual void Close()
    {
    }

    public virtual bool HandleBack()
    {
      // Returning false tells ContestPanel that the back navigation was not handled.
      return false;
    }

    public virtual void Dispose()
    {
      SceneObject.DisposeIfNotNull();
      EventHandler = null;
    }

    public void SetSettings(ContestsSettingsResponse contestsSettings)
    {
      ContestsSettings = contestsSettings;
    }
	}
}
