/*
 * Declares an empty abstract base class whose only member is a protected constructor.
 */
namespace ReelsEngine.BaseGame
{
    public abstract class AbstractGameLogic
    {
        protected AbstractGameLogic()
        {
        }
    }
}
