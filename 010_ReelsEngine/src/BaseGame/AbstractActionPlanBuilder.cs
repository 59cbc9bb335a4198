using Evtero;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.MotionControl;
using ReelsEngine.BaseGame.Rendering;
using ReelsEngine.BaseGame.Animation;
using ReelsEngine.BaseGame.PartialGame;
using ReelsEngine.BaseGame.PartialFlow;
using ReelsEngine.Components;
using ReelsEngine.BaseGame.ResultProcessing;
using ReelsEngine.BaseGame.DrawablesState;
using CommonGameLogic;
using ReelsEngine.BaseGame.AnimatedState;
using ReelsEngine.BaseGame.DynamicState;
using ReelsEngine.BaseGame.GameFlow;
namespace ReelsEngine.BaseGame
{
/// <summary>
/// Base for builders of a game's action plans; only subclasses can create it.
/// </summary>
public abstract class AbstractActionPlanBuilder
{
    protected AbstractActionPlanBuilder()
    {
    }
}
}
