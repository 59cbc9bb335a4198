/*
 * A game component with an Initialize step and disposal through IDisposable.
 */
using System;

namespace Evtero
{
    public interface IGameComponent : IDisposable
    {
        void Initialize();
    }
}
