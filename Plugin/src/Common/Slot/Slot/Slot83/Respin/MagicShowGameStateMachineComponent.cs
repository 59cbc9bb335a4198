/*
 * Builds the machine as MagicShowGameStateMachine over SpinResponse, passing this component as its
 * spin requestor, and publishes it on the game environment.
 */
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.Slot.Slot83.Respin
{
  internal class MagicShowGameStateMachineComponent : NewGameStateMachineComponent
  {
    protected override void CreateGameStateMachine()
    {
      _gameStateMachine = new MagicShowGameStateMachine<SpinResponse>(_game, _framePulse, this);
      _gameEnvironment.AbstractGameStateMachine = _gameStateMachine;
    }
  }
}
