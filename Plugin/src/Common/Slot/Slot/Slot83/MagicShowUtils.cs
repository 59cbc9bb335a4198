/*
 * Shared state for this slot's features, reached through Create as one lazily built static
 * instance. It holds the cloning flag, a TwinkAction wait whose Skip is the inverse of the last
 * TwinkAnimationPlayed value, and a stored recovery respin response. Static and instance helpers
 * test a response for icon 15 on reel index 2 and for a plain spin.
 */
using System.Linq;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using Evtero.Actions;

namespace Plugin.Common.Slot.Slot.Slot83
{
  internal class MagicShowUtils
  {
    public WaitAction TwinkAction { get; private set; }
    public SpinResponse RecoveryRespin { get; private set; }

    public bool IsRunCloning;

    /// <summary>
    /// Write-only. Setting true clears TwinkAction.Skip and setting false sets it.
    /// </summary>
    public bool TwinkAnimationPlayed
    {
      set
      {
        TwinkAction.Skip = !value;
      }
    }
    
    private static MagicShowUtils _instance;

    private MagicShowUtils()
    {
      TwinkAction = new WaitAction();
    }

    public static MagicShowUtils Create()
    {
      // The instance lives in a static field, so its flags persist across components until Clear
      // resets them.
      return _instance ?? (_instance = new MagicShowUtils());
    }

    public void SetRecoveryRespin(SpinResponse response)
    {
      RecoveryRespin = response;
    }

    public void ResetRecoveryRespin()
    {
      RecoveryRespin = null;
    }

    public static bool IsNeedRunCloning(SpinResponse current)
    {
      // Needs at least three reels in ViewReels. For example, reel index 2 holding [4, 15, 6]
      // gives true.
      return current.ViewReels[2].Any(t => t == 15);
    }

    public bool IsStartSlotAnimation(SpinResponse current)
    {
      // True only for a plain spin: not bonus, not scatter, no icon 15 on reel 2 and an empty
      // FreeSpins collection.
      return !current.IsBonus 
             && !current.IsScatter 
             && !IsNeedRunCloning(current) 
             && current.FreeSpins.Count == 0;
    }

    /// <summary>
    /// Leaves RecoveryRespin untouched, since ResetRecoveryRespin clears it separately.
    /// </summary>
    public void Clear()
    {
      IsRunCloning = false;
      TwinkAction.Skip = true;
    }
  }
}
