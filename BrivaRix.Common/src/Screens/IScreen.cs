/*
 * A view context that also exposes its content manager and sync and async Load.
 */
using Evtero.Content;
using System.Threading.Tasks;

namespace BrivaRix.Common.Screens
{
    public interface IScreen : IViewContext
    {
        IContentManager ContentManager { get; }

        void Load();

        Task LoadAsync();
    }
}
