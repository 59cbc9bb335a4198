/*
 * Loads social-network avatars as sprites of a requested size, either for the signed-in user or
 * for any user by id. LoadAsync checks for social user info and an authenticated session before
 * delegating to LoadAvatarAsync. LoadAvatarAsync builds the avatar URI through the social service
 * and loads the sprite through a lazily created HTTP content manager backed by the cache manager.
 */
using System;
using System.Threading.Tasks;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Scene;
using Slots.Common;
using Slots.Common.Authentication.Flow;
using Slots.Common.Authentication.SocialNetwork;
using Slots.Common.Cache;
using Slots.Common.Content;
using Slots.Common.DeviceInfo;
using Slots.Common.Network;
using Slots.Common.Plugin;

namespace BrivaRix.Common
{
    public class UserAvatarLoader : IUserAvatarLoader
    {
        readonly CacheManager _cachedStreamManager;
        readonly UserSettings _userSettings;
        readonly ISocialService _socialService;
        readonly GameSession _gameSession;

        private HttpContentManager _iconContentManager;

        public UserAvatarLoader(CacheManager cachedStreamManager, UserSettings userSettings, ISocialService socialService, GameSession gameSession)
        {
            _cachedStreamManager = cachedStreamManager;
            _userSettings = userSettings;
            _socialService = socialService;
            _gameSession = gameSession;
        }

        public HttpContentManager IconContentManager
        {
            // Created on first access and reused afterwards, so all avatar sprites share one
            // content manager.
            get { return _iconContentManager ?? (_iconContentManager = new HttpContentManager(Static.Game, _cachedStreamManager)); }
        }

        public Task<SpriteSceneObject> LoadAsync(Size size)
        {
            // Returns a completed task holding null instead of throwing, so callers must handle a
            // null sprite.
            if (_userSettings.SocialNetworkUserInfo == null || _gameSession.AuthenticationState != AuthenticationState.Authenticated)
                return Task.FromResult((SpriteSceneObject)null);
            
            return LoadAvatarAsync(size, _userSettings.SocialNetworkUserInfo.Id);
        }

        public async Task<SpriteSceneObject> LoadAvatarAsync(Size size, string snId)
        {
            try
            {
                // The requested size goes both into the avatar URI and, below, onto the sprite's
                // model.
                string uri = _socialService.GetUserAvatarUri(snId, size.Width, size.Height);
                var sprite = new SpriteSceneObject(Static.Game, IconContentManager, uri);
                sprite.NormalSprite.DimensionSource = DimensionSource.Source;
                sprite.Model.Size = size;
                await sprite.LoadAsync();
                return sprite;
            }   
            catch (Exception) {}
            return null;
        }
    }

}
