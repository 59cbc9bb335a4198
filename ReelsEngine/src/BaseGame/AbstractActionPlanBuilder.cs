/*
 * Declares an empty abstract base class with only a protected parameterless constructor.
 */
using Evtero;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.Components;
namespace ReelsEngine.BaseGame
{
public abstract class AbstractActionPlanBuilder
{
    protected AbstractActionPlanBuilder()
    {
    }
}
}
