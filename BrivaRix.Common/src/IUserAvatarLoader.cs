using System.Threading.Tasks;
using Evtero;
using Evtero.Scene;

namespace BrivaRix.Common
{
    /// <summary>
    /// Loads the signed-in player's avatar at the given size.
    /// </summary>
    public interface IUserAvatarLoader
    {
        Task<SpriteSceneObject> LoadAsync(Size size);
    }
}
