/*
 * Builds badge overlays such as lock, new or jackpot from one template scene chosen at
 * construction, and attaches them to game icon scene objects. CreateOverlay looks up the named
 * object in the template on first use, caches it in an array indexed by the Overlay value, and
 * builds a new scene object on every call. AddOverlay and RemoveOverlay use the overlay's id to
 * find an existing child. MakeGoldenIcon moves an icon's children under a coming-soon object. A
 * single lock-title overlay is shared by all icons: ShowLockedAnimation moves it to the given icon
 * and plays its show state, and HideLockedAnimation ends that state's enter action.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Content;
using Evtero.SceneV2.Widgets;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Resource;
using Slots.Common.Helpers;
using Slots.Common.Lobby.Model.Games;

namespace BrivaRix.Common.Screens
{
    public class GameIconOverlayFactory
    {
        /// <summary>
        /// Selects the template scene; the constructor loads it by passing template.String() to the
        /// content manager.
        /// </summary>
        public enum OverlayTemplate
        {
            [Value("sceneIcon.object")] 
            Normal,
            [Value("sceneIconFeatured.object")] 
            Featured,
            [Value("sceneIconBig.object")] 
            Big,
        }

        /// <summary>
        /// The integer value of each member is its slot in _overlaysResources, so members must keep
        /// their order and count to match the array.
        /// </summary>
        public enum Overlay
        {
            [Value("New")] 
            New,
            [Value("Lock")]
            Lock,
            [Value("LockTitle")]
            LockTitle,
            [Value("Featured")]
            Featured,
            [Value("Comingsoon")]
            Comingsoon,
            [Value("slot_in_progress")]
            Loading,
            [Value("Maintenance")]
            Maintenance,
            [Value("DownloadIcon")]
            DownloadIcon,
            [Value("PayToUnlock")]
            PayToUnlock,
            [Value("Premium")]
            Premium,
            [Value("Jackpot")]
            Jackpot,
        }

        readonly SceneBuilder _sceneBuilder;
        readonly SceneResource _templateResource;
        /// <summary>
        /// Lazily filled, one slot per Overlay member; a slot stays null when the template lacks
        /// the object, so that lookup is repeated on every call.
        /// </summary>
        readonly SceneObjectResource[] _overlaysResources;
        /// <summary>
        /// Looked up once at construction; when it is null, MakeGoldenIcon does nothing.
        /// </summary>
        readonly SceneObjectResource _comingSoonObjectResource;
        /// <summary>
        /// Shared by every icon: it is created on the first ShowLockedAnimation and then moved from
        /// icon to icon.
        /// </summary>
        SceneObject _lockAnimation;
        /// <summary>
        /// Replaced on every ShowLockedAnimation call, and the previous one is cancelled, so an
        /// earlier call that is still awaiting does not detach the overlay after a newer call has
        /// moved it.
        /// </summary>
        CancellationTokenSource _lockAnimationCancellationTokenSource;
        static readonly FastString ShowState = FastString.Make("show");

        public static readonly FastString ProgressBarId = FastString.Make("progress");

        /// <summary>
        /// The cache is sized from the number of Overlay members, 11 here, so each enum value is a
        /// valid index.
        /// </summary>
        public GameIconOverlayFactory(IContentManager conteneManager, SceneBuilder sceneBuilder, OverlayTemplate template)
        {
            _sceneBuilder = sceneBuilder;
            _templateResource = conteneManager.Load<SceneResource>(template.String());            
            _comingSoonObjectResource = _templateResource.Find("ComingsoonObject");
            var length = System.Enum.GetValues(typeof (Overlay)).Length;
            _overlaysResources = new SceneObjectResource[length];
        }

        /// <summary>
        /// If the icon already has a child with this overlay's id, that child is returned, so
        /// repeated calls add nothing. Otherwise a new overlay is built and given the id that later
        /// Add and Remove calls search for. Returns null when the template has no object for the
        /// overlay.
        /// </summary>
        public SceneObject AddOverlay(SceneObject icon, Overlay overlay)
        {
            var animation = icon.FindById<SceneObject>(overlay.ToFastString());
            if (animation != null)
                return animation;

            animation = CreateOverlay(overlay);
            if (animation != null)
            {
                animation.Id = overlay.ToFastString();
                icon.AddChild(animation);
            }
            return animation;
        }

        /// <summary>
        /// Does nothing when the icon has no child with the overlay's id.
        /// </summary>
        public void RemoveOverlay(SceneObject icon, Overlay overlay)
        {
            var animation = icon.FindById<SceneObject>(overlay.ToFastString());
            if (animation != null)
                icon.RemoveChild(animation, ComponentRemoveMode.AttachedToParent);
        }

        /// <summary>
        /// The resource is cached, but the scene object is built anew each time, so every caller
        /// gets its own instance. Example: the first CreateOverlay(Overlay.Jackpot) searches the
        /// template and stores the result at index 10, and later calls skip the search.
        /// </summary>
        public SceneObject CreateOverlay(Overlay overlay)
        {
            var overlayResource = _overlaysResources[(int) overlay];
            if (overlayResource == null)
            {
                overlayResource = _templateResource.Find(overlay.String());
                _overlaysResources[(int)overlay] = overlayResource;
            }

            if (overlayResource == null)
                return null;

            return _sceneBuilder.BuildSceneObject<SceneObject>(overlayResource, _templateResource);
        }

        /// <summary>
        /// Acts only when the template has a coming-soon object and the icon contains at least one
        /// sprite. The children are captured before removal, because removal empties the icon. The
        /// new object's own children are released, so afterwards the icon has one child holding its
        /// former content.
        /// </summary>
        public void MakeGoldenIcon(SceneObject icon)
        {
            if (_comingSoonObjectResource != null &&
                icon.FindByType<SpriteSceneObject>().Count > 0)
            {
                var children = icon.Components.All.OfType<SceneObject>().ToArray();
                icon.RemoveAllChildren(ComponentRemoveMode.AttachedToTheWorld);
                var overlay = _sceneBuilder.BuildSceneObject<SceneObject>(_comingSoonObjectResource, _templateResource);
                overlay.RemoveAllChildren(ComponentRemoveMode.Release);
                icon.AddChild(overlay);
                foreach (var child in children)
                    overlay.AddChild(child);
            }
        }

        /// <summary>
        /// Does nothing before the first ShowLockedAnimation, or when the show state or its enter
        /// action is missing.
        /// </summary>
        public void HideLockedAnimation()
        {
            if (_lockAnimation != null)
            {
                var lockShowState = _lockAnimation.StateMachine.FindStateById(ShowState);
                if (lockShowState != null && lockShowState.EnterAction != null)
                    lockShowState.EnterAction.End();
            }
        }

        /// <summary>
        /// Creates the shared overlay on first use, cancels the previous call's token, detaches the
        /// overlay from any earlier icon, fills in the level and attaches it to the given icon.
        /// </summary>
        public async void ShowLockedAnimation(Button icon, GameSubType gameInfo)
        {
            if (_lockAnimation == null)
            {
                _lockAnimation = CreateOverlay(Overlay.LockTitle);
            }

            if (_lockAnimationCancellationTokenSource != null)
            {
                _lockAnimationCancellationTokenSource.Cancel();
            }

            _lockAnimationCancellationTokenSource = new CancellationTokenSource();

            if (_lockAnimation.Parent != null)
                _lockAnimation.SceneParent.RemoveChild(_lockAnimation, ComponentRemoveMode.AttachedToParent);

            // The invariant culture keeps the level's digits the same in every locale.
            _lockAnimation.FindById<TextSceneObject>("LevelText").Text = gameInfo.levelTypeId.ToString(CultureInfo.InvariantCulture);

            icon.AddChild(_lockAnimation);

            _lockAnimation.PostStateMachineEvent("hide");
            _lockAnimation.PostStateMachineEvent("show");

            // The token is captured before the await, so this call checks its own source even if a
            // newer call replaces the field meanwhile; if cancelled, it leaves the overlay on the
            // newer icon.
            var token = _lockAnimationCancellationTokenSource.Token;
            await _lockAnimation.PostStateMachineEventAsync(ShowState);

            if (!token.IsCancellationRequested && _lockAnimation != null && _lockAnimation.SceneParent != null)
                _lockAnimation.SceneParent.RemoveChild(_lockAnimation, ComponentRemoveMode.AttachedToParent);
        }

        /// <summary>
        /// Changes only the horizontal scale and keeps the vertical one. Example: 0.25 draws a
        /// quarter of the bar's unscaled width.
        /// </summary>
        public static void SetProgress(SceneObject bar, float progress)
        {
            bar.Model.Scale = new Vector2D(progress, bar.Model.Scale.Y);
        }     
    }
}
