/*
 * Drives the expanding-wild animation on reels that show the wild icon. Create reads offsets and
 * placeholders from MachineMap configuration and returns null when the feature is not configured,
 * so callers also set WildIcon and ReelsCount and use only a non-null result. CreateWildIconVideo
 * records which reels turned wild, and OnLinesCycleAnimationStarted then plays a full-reel
 * animation pair in each recorded container, raising Done when the first new pair finishes or at
 * once when no reel is wild. GetDelay and CreateSquare let the caller time and frame win
 * highlights around the expanded reels, and DestroyWildAnimation clears the per-round state.
 */
#region using

using System;
using System.Collections.Generic;
using System.IO;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Scene;
using Evtero.Video;
using Plugin.Windows.Plugins.Plugin;
using Slots.Common;

#endregion

namespace Plugin.VideoSlot
{
  class ExpandingWild : IDisposable
  {
    #region

    private List<SceneObject> m_wildContainers = new List<SceneObject>();

    private VideoPlayer m_wildReelVideo;
    /// <summary>
    /// Maps reel number to the reelId passed to CreateWildIconVideo, which selects that reel's
    /// animation in GetFullWildAnimation; only the first registration per reel is kept.
    /// </summary>
    private Dictionary<int, int> m_wildReel = new Dictionary<int, int>();

    private float m_squareWidthOffset;
    private float m_squareHeightOffset;

    /// <summary>
    /// Duration of the full wild animation, read once in Create from the reel-0 animation.
    /// </summary>
    private float m_wildVideoDuration;
    private PluginConfiguration m_configuration;
    private SlotsGame m_game;
    private IContentManager m_contentManager;
    private SceneObject m_scene;
    private int m_reelsCount;
    private int WILD_ICON;
    /// <summary>
    /// Animation pairs created for each reel number, reused on later line cycles until
    /// DestroyWildAnimation disposes them.
    /// </summary>
    private Dictionary<int, WildVideos> m_wildVideosCached = new Dictionary<int, WildVideos>();

    #endregion

    #region Events

    /// <summary>
    /// Raised once the first newly created animation pair finishes, or immediately when no reel is
    /// wild; DestroyWildAnimation removes all handlers.
    /// </summary>
    public event Action Done;

    #endregion

    #region Properties

    public int WildIcon
    {
      get { return WILD_ICON; }
      set { WILD_ICON = value; }
    }

    public int ReelsCount
    {
      get { return m_reelsCount; }
      set { m_reelsCount = value; }
    }

    #endregion


    #region

    /// <summary>
    /// wildSquareOffset holds width and height shrink percentages as "w;h"; without it, or without
    /// a loadable reel-0 animation, this returns null.
    /// </summary>
    public ExpandingWild Create(PluginConfiguration configuration, SlotsGame game, IContentManager contentManager, SceneObject scene)
    {
      m_configuration = configuration;
      m_game = game;
      m_contentManager = contentManager;
      m_scene = scene;
      string tmp = m_configuration.GetValue(ConfigurationSectionType.MachineMap, "wildSquareOffset");
      string expandingWildPlaceholderFormat = m_configuration.GetValue(ConfigurationSectionType.MachineMap, "expandingWildPlaceholderFormat");
      if (!string.IsNullOrEmpty(tmp))
      {
        string[] WildSquareOffset = tmp.Split(';');
        m_squareWidthOffset = Convert.ToSingle(WildSquareOffset[0]);
        m_squareHeightOffset = Convert.ToSingle(WildSquareOffset[1]);
        // A temporary reel-0 animation is built only to read its duration and is disposed later on
        // the game thread.
        WildVideos wildVideo = GetFullWildAnimation(0);
        if (wildVideo == null)
        {
          return null;
        }
        m_wildVideoDuration = wildVideo.Duration;
        m_game.MarshalAsync(() => wildVideo.Dispose());

        // Five containers are always looked up: first "wild{n}.placeholder" with 1-based n, then
        // the configured format with a 0-based index; a slot may stay null if neither exists.
        for (int i = 0; i < 5; i++)
        {
          SceneObject wildContainer = scene.FindById<SceneObject>(string.Format("wild{0}.placeholder", i + 1))
                                        ?? scene.FindById<SceneObject>(string.Format(expandingWildPlaceholderFormat, i));
          m_wildContainers.Add(wildContainer);
        }

        m_wildReelVideo = GetWildReelVideo();
        return this;
      }
      return null;
    }

    #endregion


    #region

    public void DestroyWildAnimation()
    {
      foreach (KeyValuePair<int, WildVideos> pair in m_wildVideosCached)
      {
        pair.Value.Visible(false);
        pair.Value.Stop();
        pair.Value.Dispose();
      }
      m_wildVideosCached.Clear();
      m_wildReel.Clear();
      // Clearing Done means subscribers must attach again for the next round.
      Done = null;
    }

    public void OnLinesCycleAnimationStarted()
    {
      bool first = false;
      // With no wild reels Done fires at once so the caller's sequence is not held up.
      if(m_wildReel.Count == 0)
      {
        if(Done!= null)
        {
          Done();
        }
        return;
      }
      foreach (KeyValuePair<int, int> pair in m_wildReel)
      {
        WildVideos videos;
        if (m_wildVideosCached.ContainsKey(pair.Key))
        {
          // Raising the container's draw order keeps the wild animation above the other reel
          // content.
          m_wildContainers[pair.Key].DrawOrder = int.MaxValue;
          m_wildVideosCached.TryGetValue(pair.Key, out videos);
          if (videos != null)
          {
            videos.secondWild.VideoPlayer.Start();
            (videos.secondWild).Visible = true;
          }
        }
        else
        {
          // pair.Value is the reelId, so the animation choice comes from the recorded reel id
          // while the container comes from the reel number.
          videos = GetFullWildAnimation(pair.Value);
          m_wildVideosCached.Add(pair.Key, videos);
          m_wildContainers[pair.Key].DrawOrder = Int32.MaxValue;
          m_wildContainers[pair.Key].AddChild(videos.firstWild);
          m_wildContainers[pair.Key].AddChild(videos.secondWild);
          // Only the first animation created in this call forwards its finish to Done, so Done
          // fires once per call rather than per reel.
          if(!first)
          {
            videos.secondWild.VideoPlayer.Done += () =>
                                                  {
                                                    if (Done != null)
                                                    {
                                                      Done();
                                                    }
                                                  };
            first = true;
          }
          videos.Play();
        }
      }
    }

    public Evtero.Actions.EmptyAction GetDelay(ReelSceneObject[] reelsSceneObjects, float duration)
    {
      EmptyAction delay = new EmptyAction();
      if (m_wildReel.Count == 0)
      {
        return delay;
      }
      for (int i = 0; i < m_reelsCount; i++)
      {
        if (HasWildIcon(reelsSceneObjects[i]))
        {
          // The delay is the part of the wild animation still running after duration, e.g. 3.0
          // minus 1.2 gives 1.8; it stays at EmptyAction's default when no shown reel has the wild
          // icon.
          delay.Duration = m_wildVideoDuration - duration;
          break;
        }
      }
      return delay;
    }

    public RectangleF CreateSquare(int pos, ReelSceneObject[] reelsSceneObjects)
    {
      // Positions are numbered row by row, so with 5 reels position 12 is reel 2, row 2.
      int reelNum = pos % m_reelsCount;
      int yIconPosition = pos / m_reelsCount;
      ReelSceneObject reel = reelsSceneObjects[reelNum];
      SceneObject sceneObject = reel.GetIconPlaceholder(yIconPosition);
      RectangleF rect = new RectangleF(sceneObject.Model.Position.X, sceneObject.Model.Position.Y, sceneObject.Model.Size.Width, sceneObject.Model.Size.Height);
      if (HasWildIcon(reel))
      {
        sceneObject = m_wildContainers[reelNum];
        // On a wild reel the whole container is used, shrunk by the configured percentages and
        // kept centred: a 200-wide container with 10% becomes 180 wide, shifted 10 to the right.
        float width = sceneObject.Model.Size.Width*m_squareWidthOffset/100;
        float height = sceneObject.Model.Size.Height*m_squareHeightOffset/100;
        rect = new RectangleF(sceneObject.Model.Position.X + width * 0.5f, sceneObject.Model.Position.Y + height * 0.5f,
                           sceneObject.Model.Size.Width - width, sceneObject.Model.Size.Height - height);
      }
      return rect;
    }

    private bool HasWildIcon(ReelSceneObject reel)
    {
      foreach (int icon in reel.DisplayedIcons)
      {
        if (icon == WildIcon)
        {
          return true;
        }
      }
      return false;
    }

    private VideoPlayer GetWildReelVideo()
    {
      string tmp = m_configuration.GetValue(ConfigurationSectionType.MachineMap, "wild_expand_video");
      // The configured video path is used when present, otherwise a default path; a null stream
      // leaves the player null, which makes CreateWildIconVideo return null.
      Stream stream = m_contentManager.OpenStream(tmp ?? "slot/video_wild.bik");
      VideoPlayer player = null;
      if (stream != null)
      {
        player = new VideoPlayer(m_game.Platform, m_game) { VideoDecoder = m_game.Platform.ContentProviderFactory.GetVideoDecoder(stream) };
      }
      return player;
    }

    /// <summary>
    /// All icon videos share the single wild reel player; the returned video is placed at the
    /// centre of that reel's container in world coordinates.
    /// </summary>
    public IconVideo CreateWildIconVideo(int pos, int reelId)
    {
      int reelNum = pos % m_reelsCount;
      int yIconPosition = pos / m_reelsCount;
      VideoPlayer wildVideo = m_wildReelVideo;
      if (wildVideo == null)
      {
        return null;
      }
      SceneObjectModel so = m_wildContainers[reelNum].Model;
      Vector2D position = so.WorldPosition - new Vector2D(so.Origin) + new Vector2D(so.Size.Width * 0.5f, so.Size.Height * 0.5f);
      // Registering the reel here is what makes OnLinesCycleAnimationStarted and GetDelay treat it
      // as wild.
      if (!m_wildReel.ContainsKey(reelNum))
      {
        m_wildReel.Add(reelNum, reelId);
      }
      return new IconVideo(wildVideo, m_game, WildIcon, reelNum, yIconPosition, position);
    }

    /// <summary>
    /// No conversion effect is applied: the result is always null.
    /// </summary>
    public Effect GetVideoConversionEffect(VideoPlayer player)
    {
      return null;
    }

    /// <summary>
    /// The first video comes from the per-reel key and the second from the shared wild_expand_video
    /// key, each falling back to a default path built from reelIndex.
    /// </summary>
    public WildVideos GetFullWildAnimation(int reelIndex)
    {
      string tmp = m_configuration.GetValue(ConfigurationSectionType.MachineMap, "wild_expand_video_" + reelIndex);
      string tmp2 = m_configuration.GetValue(ConfigurationSectionType.MachineMap, "wild_expand_video");
      VideoSceneObject firstWild = new VideoSceneObject(m_game, m_contentManager, null)
                                    { VideoName = tmp ?? String.Format("slot/video_wild{0}.bik", reelIndex) };
      VideoSceneObject secondWild = new VideoSceneObject(m_game, m_contentManager, null)
                                   { VideoName = tmp2 ?? String.Format("slot/video_wild{0}.bik", reelIndex) };
      WildVideos videos = new WildVideos(ref firstWild, ref secondWild);
      return videos.Init();
    }

    #endregion


    #region

    public void Dispose()
    {
      DestroyWildAnimation();
      if (m_wildReelVideo != null)
      {
        m_wildReelVideo.Dispose();
      }
      m_wildContainers.Clear();
      m_wildReel.Clear();
    }

    #endregion
  }
}
