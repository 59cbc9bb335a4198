/*
 * Shows and hides the "anticipation" effects for one configured icon on a reel slot: sprites,
 * looping videos, tween actions and loaded sub-scenes, all described by MachineMap configuration
 * keys suffixed with that icon id. The constructor builds every effect object once, hidden, under
 * placeholders in the given scene. Per spin, VerifyResult scans the spin result and sets
 * IsAnticipation and FirstAnticipationReelIndex. Play is then called as each reel lands and
 * highlights that reel or counts it as a miss. Stop(reelIndex) ends the effect once too few
 * configured reels can still hit, and ResetAnticipation clears the per-spin counters before the
 * next spin.
 */
#region using

using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Events;
using Evtero.Scene;
using Plugin.Common.Minigame;
using Plugin.Windows.Plugins.Plugin;
using Slots.Common;
using Slots.Common.Plugin.Model;
using XLog;

#endregion

namespace Plugin.VideoSlot
{
  public class AnticipationItem : IDisposable
  {
    #region private fields

    private readonly SlotsGame m_game;
    private readonly List<string> m_anticipationSounds;
    private readonly List<SpriteSceneObject> m_anticipationSprites;
    /// <summary>
    /// One list of extra sprites per '|' group in the configuration, kept index-aligned with
    /// m_anticipationSprites; an empty group still adds an empty list so later groups keep their
    /// positions.
    /// </summary>
    private readonly List<List<SpriteSceneObject>> m_additionlObjects;
    private readonly List<VideoSceneObject> m_anticipationVideosList;
    private readonly List<SceneObject> m_anticipationScenesList;
    private readonly List<AbstractAction> m_anticipationActions;
    /// <summary>
    /// Holds the activator last started for each action slot so both Stop overloads can stop it;
    /// slots stay null until HighlightReel fills them.
    /// </summary>
    private readonly ActionActivator[] m_anticipationActvtrs;
    /// <summary>
    /// Placeholder per action slot, in the same order as m_anticipationActions; entries may be null
    /// when an id is not found, and the list itself stays null without a placeholder format key.
    /// </summary>
    private List<SceneObject> m_actionsPlaceholders;

    protected readonly int m_currentAnticipationIconId;
    protected readonly int m_anticipationMinIconCount;
    /// <summary>
    /// Count of configured win reels that landed without the anticipation icon during the current
    /// spin; it lowers the remaining chances checked in AnticipationShouldBeStopped.
    /// </summary>
    protected int failAnticipationReelsCount;
    /// <summary>
    /// When set, Play highlights every reel it is given without checking the displayed icons.
    /// </summary>
    protected bool m_isCustomAnticipation;
    protected readonly List<int> m_winAnticipationIndexes = new List<int>();
    protected int winIconCount;
    protected static readonly Logger Log = LogManager.Default.GetLogger(typeof(AnticipationItem).Name);

    private PluginConfiguration m_configuration;

    #endregion

    #region public properties

    public bool IsAnticipation { get; protected set; }

    /// <summary>
    /// Because VerifyResult overwrites IsAnticipation but leaves m_isCustomAnticipation alone, this
    /// must be called after VerifyResult for the forced highlight to take effect; ResetAnticipation
    /// clears both flags.
    /// </summary>
    public void SetCustomAnticipation()
    {
      IsAnticipation = true;
      m_isCustomAnticipation = true;
    }

    #endregion

    #region constructors

    /// <summary>
    /// reelsCount only wraps placeholder numbering for effects; anticipationActions may be null, in
    /// which case no activators or action placeholders are created.
    /// </summary>
    public AnticipationItem(PluginConfiguration configuration,
                            SlotsGame game,
                            IContentManager manager,
                            SceneObject scene,
                            int anticipationKey,
                            int reelsCount = 5,
                            List<AbstractAction> anticipationActions = null)
    {
      m_configuration = configuration;
      m_currentAnticipationIconId = anticipationKey;
      // Comma-separated list, exposed unchanged through AnticipationSounds; the list stays null
      // when the key is missing or empty.
      string tmp = configuration.GetValue(ConfigurationSectionType.MachineMap, "anticipationSound");
      if (!string.IsNullOrEmpty(tmp))
      {
        string[] animationSoundPathes = tmp.Split(',');
        m_anticipationSounds = animationSoundPathes.ToList();
      }
      // The key without the icon suffix takes priority over the suffixed one, so a shared sprite
      // list applies to every anticipation item.
      tmp = configuration.GetValue(ConfigurationSectionType.MachineMap,
                                                             "anticipationSprites")
            ??
            configuration.GetValue(ConfigurationSectionType.MachineMap,
                                                             "anticipationSprites_" + anticipationKey);

      if (!string.IsNullOrEmpty(tmp))
      {
        string[] anticipationSpritesPathes = tmp.Split(',');
        // Format lookup order: the sprite-specific key, then the shared placeholder key, then the
        // built-in pattern; {0} receives a 1-based reel number.
        tmp = configuration.GetValue(ConfigurationSectionType.MachineMap,
                                                      "anticipationSpritesPlacehoderFormat_" + anticipationKey)
              ??
              configuration.GetValue(ConfigurationSectionType.MachineMap,
                                                      "anticipationPlacehoderFormat_" + anticipationKey)
              ?? "anticipation{0}.placeholder";
        m_anticipationSprites = new List<SpriteSceneObject>();
        for (int i = 0; i < anticipationSpritesPathes.Length; i++)
        {
          // creating sprite, hiding it and attaching it to its placeholder
          var sp = new SpriteSceneObject(game, manager, anticipationSpritesPathes[i]);
          sp.Initialize();
          sp.SetVisibility(false);
          // Entries wrap over the reels, so with reelsCount 5 sprite 7 goes to placeholder 3 (7 %
          // 5 + 1); a sprite without a matching placeholder is still kept in the list, unattached.
          var parent = scene.FindById<SceneObject>(string.Format(tmp, i % reelsCount + 1));
          if (parent != null)
          {
            parent.AddChild(sp);
          }
          m_anticipationSprites.Add(sp);
        }
      }
      tmp = configuration.GetValue(ConfigurationSectionType.MachineMap,
                                                   "additionalAnticipationObjects");
      if (!string.IsNullOrEmpty(tmp))
      {
        // Format: groups split by '|', entries inside a group split by ';', each entry being
        // "placeholderId,spritePath".
        string[] additionalAnticipationSpritesPathes = tmp.Split('|');
        m_additionlObjects = new List<List<SpriteSceneObject>>();
        for (int i = 0; i < additionalAnticipationSpritesPathes.Length; ++i)
        {
          List<SpriteSceneObject> list = new List<SpriteSceneObject>();
          if (additionalAnticipationSpritesPathes[i] != "")
          {
            string[] data = additionalAnticipationSpritesPathes[i].Split(';');
            foreach (string d in data)
            {
              if (d != "")
              {
                string[] pair = d.Split(',');
                var parent = scene.FindById<SceneObject>(pair[0]);
                var sp = new SpriteSceneObject(game, manager, pair[1]);
                sp.Initialize();
                parent.AddChild(sp);
                list.Add(sp);
              }
            }
          }
          m_additionlObjects.Add(list);
        }
      }
      tmp = configuration.GetValue(ConfigurationSectionType.MachineMap, "anticipationVideos_" + anticipationKey);
      if (!string.IsNullOrEmpty(tmp))
      {
        string[] animationVideoPathes = tmp.Split(',');
        m_anticipationVideosList = new List<VideoSceneObject>();
        tmp = configuration.GetValue(ConfigurationSectionType.MachineMap,
                                                      "anticipationVideosPlacehoderFormat_" + anticipationKey )
              ??
              configuration.GetValue(ConfigurationSectionType.MachineMap,
                                                      "anticipationPlacehoderFormat_" + anticipationKey)
              ?? "anticipation{0}.placeholder";
        for (int i = 0; i < animationVideoPathes.Length; i++)
        {
          // Videos loop so they keep playing for as long as the reel stays highlighted, until Stop
          // halts the player.
          VideoSceneObject video = new VideoSceneObject(game, manager, null)
                                    {
                                      VideoName = animationVideoPathes[i],
                                      VideoPlayer = {Loop = true}
                                    };
          video.Initialize();
          video.SetVisibility(false);
          var parent = scene.FindById<SceneObject>(string.Format(tmp, i % reelsCount + 1));
          if (parent != null)
          {
            parent.AddChild(video);
          }
          m_anticipationVideosList.Add(video);
        }
      }
      //indexes
      tmp = configuration.GetValue(ConfigurationSectionType.MachineMap,
                                                 "winAnticipationIndexes_" + anticipationKey);
      // A missing key leaves AnticipationIndexes empty, which disables the early-cancel check in
      // VerifyResult; a non-numeric entry makes int.Parse throw from the constructor.
      if (tmp != null)
      {
        var indexes = tmp.Split(',');
        foreach (string index in indexes)
        {
          AnticipationIndexes.Add(int.Parse(index));
        }
      }
      //count
      tmp = configuration.GetValue(ConfigurationSectionType.MachineMap,
                                                 "anticipationMinIconCount_" + anticipationKey);
      if (tmp != null)
      {
        // Without this key the minimum stays 0, so GetMinWinnigIconCount returns -1.
        m_anticipationMinIconCount = int.Parse(tmp);
      }
      m_game = game;
      m_anticipationActions = anticipationActions;
      tmp = configuration.GetValue(ConfigurationSectionType.MachineMap,
                                                   "anticipationTweensPlacehoderFormat_" + anticipationKey);
      if (anticipationActions != null)
      {
        // Sized to the action count so HighlightReel can store an activator at the same index as
        // its action.
        m_anticipationActvtrs = new ActionActivator[anticipationActions.Count];
        if (tmp != null)
        {
          m_actionsPlaceholders = new List<SceneObject>(anticipationActions.Count);
          // Action placeholders use 1-based numbers without wrapping by reelsCount, one per
          // action.
          for (int i = 1; i <= anticipationActions.Count; i++)
          {
            m_actionsPlaceholders.Add(scene.FindById<SceneObject>(string.Format(tmp, i)));
          }
        }
      }

      tmp = configuration.GetValue(ConfigurationSectionType.MachineMap, "anticipationScenes_" + anticipationKey);
      if (!string.IsNullOrEmpty(tmp))
      {
        string[] animationScenePathes = tmp.Split(',');
        m_anticipationScenesList = new List<SceneObject>();
        tmp = configuration.GetValue(ConfigurationSectionType.MachineMap,
                                                      "anticipationScenesPlacehoderFormat_" + anticipationKey)
              ??
              configuration.GetValue(ConfigurationSectionType.MachineMap,
                                                      "anticipationPlacehoderFormat_" + anticipationKey)
              ?? "anticipation{0}.placeholder";
        for (int i = 0; i < animationScenePathes.Length; i++)
        {
          var scenePath = animationScenePathes[i];
          // Each sub-scene is loaded from its own path at its "root" object and reset to a
          // "default" state by Stop.
          var animScene = SceneHelper.LoadScene(manager, game, scenePath, "root");
          m_anticipationScenesList.Add(animScene);
          var parent = scene.FindById<SceneObject>(string.Format(tmp, i % reelsCount + 1));
          if (parent != null)
          {
            parent.AddChild(animScene);
          }
        }
      }
    }

    #endregion

    #region public methods

    public List<string> AnticipationSounds
    {
      get { return m_anticipationSounds; }
    }

    /// <summary> sets index of first icon of overlapping anticipation </summary>
    public int FirstAnticipationReelIndex { get; private set; }

    /// <summary> sets indexes of all icons of overlapping anticipation </summary>
    public List<int> AnticipationIndexes
    {
      get { return m_winAnticipationIndexes; }
    }

    /// <summary> By setting reelIndex(must be between 0 and amount of reels) 
    /// and index of icon in column, sets the corresponding animation </summary>
    public virtual void Play(int reelIndex, ReelSceneObject reelsSceneObject, int yIconPosition = 1)
    {
      // Called per landed reel while anticipation is active: a reel showing the anticipation icon
      // is highlighted, while a reel from the configured win indexes that lacks it counts as a
      // miss toward stopping.
      if (IsAnticipation)
      {
        if (reelsSceneObject.DisplayedIcons.Any(di => di == m_currentAnticipationIconId) || m_isCustomAnticipation)
        {
          HighlightReel(reelIndex, yIconPosition);
        }
        else if (m_winAnticipationIndexes.Contains(reelIndex))
        {
          failAnticipationReelsCount++;
        }
      }
    }

    /// <summary>
    /// index is the icon row; each effect list must hold more than reelIndex entries to react, and
    /// picks the per-cell entry when it exists or else the per-reel one.
    /// </summary>
    protected void HighlightReel(int reelIndex, int index)
    {
      // Cells are numbered row by row with five columns: row 1, reel 2 gives 7. A list of 15
      // sprites then uses entry 7, while a list of 5 falls back to entry 2.
      int rIndex = index * 5 + reelIndex;
      // Show actions if any on him
      if (m_anticipationSprites != null && m_anticipationSprites.Count > reelIndex)
      {
        m_anticipationSprites[m_anticipationSprites.Count > rIndex ? rIndex : reelIndex].SetVisibility(true);
        if (m_additionlObjects != null)
        {
          // Extra objects follow the index chosen for the sprites, so their group count must match
          // the sprite count.
          foreach (var obj in m_additionlObjects[m_anticipationSprites.Count > rIndex ? rIndex : reelIndex])
          {
            obj.SetVisibility(true);
          }
        }
      }
      if (m_anticipationVideosList != null && m_anticipationVideosList.Count > reelIndex)
      {
        var anticipationVideo = m_anticipationVideosList[m_anticipationVideosList.Count > rIndex ? rIndex : reelIndex];
        anticipationVideo.SetVisibility(true);
        anticipationVideo.VideoPlayer.Start();
      }
      if (m_anticipationActions != null && m_anticipationActions.Count > reelIndex)
      {
        if (m_actionsPlaceholders != null)
        {
          SceneObject actionPlaceholder = m_actionsPlaceholders[m_anticipationActions.Count > rIndex ? rIndex : reelIndex];
          if (actionPlaceholder != null)
          {
            actionPlaceholder.SetVisibility(true);
          }
        }
        var actionActivator = new ActionActivator(m_game,
                                                  m_anticipationActions[
                                                    m_anticipationActions.Count > rIndex ? rIndex : reelIndex]);
        // Stored so Stop can halt it; a later highlight of the same slot replaces the stored
        // activator without stopping the earlier one.
        m_anticipationActvtrs[m_anticipationActions.Count > rIndex ? rIndex : reelIndex] = actionActivator;
        actionActivator.Start();
      }
      if (m_anticipationScenesList != null && m_anticipationScenesList.Count > reelIndex)
      {
        // When the state format key exists, the scene receives a state event named after the
        // 1-based row, e.g. a format "row{0}" with row 0 yields "row1".
        var stateFormat =
            m_configuration.GetValue(ConfigurationSectionType.MachineMap,
                                     string.Format("scenesStatePlacehoderFormat_{0}", m_currentAnticipationIconId));
        m_anticipationScenesList[m_anticipationScenesList.Count > rIndex ? rIndex : reelIndex].SetVisibility(true);
        if (stateFormat != null)
        {
          var state = string.Format(stateFormat, index + 1);
          m_anticipationScenesList[m_anticipationScenesList.Count > rIndex ? rIndex : reelIndex].StateMachine
                                                                                               .PostEvent(
                                                                                                 new ParamEvent
                                                                                                   <FastString>(state));
        }
      }
    }

    public void Stop(int reelIndex, bool forceStop = false)
    {
      // forceStop ends anticipation unconditionally; otherwise it ends only when
      // AnticipationShouldBeStopped reports too few remaining reels.
      if ((IsAnticipation && AnticipationShouldBeStopped) || forceStop)
      {
        IsAnticipation = false;
      }
      if (IsAnticipation == false)
      {
        if (m_anticipationSprites != null)
        {
          // Only effects of reels before reelIndex are hidden here; sprites and videos use
          // reelIndex directly as the bound, while placeholders and activators are clamped to
          // their counts.
          for (int i = 0; i < reelIndex; i++)
          {
            m_anticipationSprites[i].SetVisibility(false);
          }
        }
        if (m_anticipationVideosList != null)
        {
          for (int i = 0; i < reelIndex; i++)
          {
            var video = m_anticipationVideosList[i];
            video.SetVisibility(false);
            video.VideoPlayer.Stop();
          }
        }
        if (m_anticipationActvtrs != null)
        {
          if (m_actionsPlaceholders != null)
          {
            for (int i = 0; i < Math.Min(reelIndex, m_actionsPlaceholders.Count); i++)
            {
              SceneObject actionPlaceholder = m_actionsPlaceholders[i];
              if (actionPlaceholder != null)
              {
                actionPlaceholder.SetVisibility(false);
              }
            }
          }
          for (int i = 0; i < Math.Min(reelIndex, m_anticipationActvtrs.Length); i++)
          {
            var action = m_anticipationActvtrs[i];
            if (action != null)
            {
              action.Stop();
            }
          }
        }
        if (m_anticipationScenesList != null)
        {
          // Sub-scenes are all hidden and reset to the "default" state, whatever reelIndex is.
          foreach (var animationScene in m_anticipationScenesList)
          {
            animationScene.SetVisibility(false);
            animationScene.StateMachine.PostEvent(new ParamEvent<FastString>("default"));
          }
        }
      }
    }
    /// <summary> It will be used by Stop(reelIndex) with parameter forceStop
    /// = false. If you creator of class inheritor than
    /// you should override it and check your conditions
    /// underwhich anticipation should be stopped. </summary>
    protected virtual bool AnticipationShouldBeStopped
    {
      get
      {
        // Remaining possible hits are the configured win reels minus the misses; e.g. indexes
        // 2,3,4 with one miss leaves 2, which is below a minimum of 3, so anticipation stops.
        return m_winAnticipationIndexes.Count - failAnticipationReelsCount < m_anticipationMinIconCount;
      }
    }

    /// <summary> Stops any activity of this instance when anticipation is not active </summary>
    public void Stop()
    {
      // Does nothing while anticipation is active, so callers end it first through Stop(reelIndex,
      // true) or ResetAnticipation.
      if (IsAnticipation == false)
      {
        if (m_anticipationScenesList != null)
        {
          foreach (var animationScene in m_anticipationScenesList)
          {
            animationScene.SetVisibility(false);
            animationScene.StateMachine.PostEvent(new ParamEvent<FastString>("default"));
          }
        }
        if (m_anticipationSprites != null)
        {
          foreach (var sp in m_anticipationSprites)
          {
            sp.SetVisibility(false);
          }
        }
        if (m_additionlObjects != null)
        {
          foreach (var spriteSO in m_additionlObjects)
          {
            foreach (var so in spriteSO)
            {
              so.SetVisibility(false);
            }
          }
        }
        if (m_anticipationVideosList != null)
        {
          foreach (var videoSO in m_anticipationVideosList)
          {
            videoSO.SetVisibility(false);
            videoSO.VideoPlayer.Stop();
          }
        }
        if (m_anticipationActvtrs != null)
        {
          if (m_actionsPlaceholders != null)
          {
            foreach (SceneObject actionPlaceholder in m_actionsPlaceholders)
            {
              if (actionPlaceholder != null)
              {
                actionPlaceholder.SetVisibility(false);
              }
            }
          }
          foreach (ActionActivator actionActivator in m_anticipationActvtrs)
          {
            if (actionActivator != null)
            {
              actionActivator.Stop();
            }
          }
        }
      }
    }

    /// <summary> sets overlapping anticipation according to pluginResult </summary>
    public virtual bool VerifyResult(SpinResult result)
    {
      // Starts at the last reel, meaning no anticipation reel was found yet.
      FirstAnticipationReelIndex = Slot.ReelsCount - 1;
      List<List<int>> viewReels = result.viewReels;
      var isAnticipation = false;
      winIconCount = 0;
      List<int> anticipationIndexes = new List<int>();
      // The outer index runs up to Slot.IconsCount and each inner position i where the icon
      // appears is recorded as a reel index; a short viewReels list is only logged.
      for (int r = 0; r < Slot.IconsCount; r++)
      {
        if (viewReels.Count > r)
        {
          var d = viewReels[r];
          for (int i = 0; i < d.Count; i++)
          {
            if (d.Count > i)
            {
              if (d[i] == m_currentAnticipationIconId)
              {
                isAnticipation = true;
                FirstAnticipationReelIndex = System.Math.Min(FirstAnticipationReelIndex, i);
                anticipationIndexes.Add(i);
                winIconCount++;
              }
            }
            else
            {
              Log.Debug("Possible unexpected rows count: " + d.Count + " should be less than " + i);
            }
          }
        }
        else
        {
          Log.Debug("Unexpected count of ViewReels: " + viewReels.Count + " should be less than " + r);
        }
      }
      // Cancels when fewer icons were found than needed and the earliest hit is at or past the
      // first configured win reel. With a minimum count of 3 (need 2) and win indexes 2,3,4, a
      // single icon at position 3 cancels, while one at position 0 does not.
      if (winIconCount < GetMinWinnigIconCount() && m_winAnticipationIndexes.Count > 0 &&
          (FirstAnticipationReelIndex >= m_winAnticipationIndexes[0]))
      {
        isAnticipation = false;
      }
      else
      {
        // The second-lowest position becomes the first anticipation reel, e.g. hits at 0 and 2
        // give 2; with fewer than two hits it falls back to the last reel.
        anticipationIndexes.Sort();
        if(anticipationIndexes.Count > 1)
        {
          FirstAnticipationReelIndex = anticipationIndexes[1];
        }
        else
        {
          FirstAnticipationReelIndex = Slot.ReelsCount - 1;
        }
      }
      // isAnticipation stays true whenever at least one icon was found and the cancel branch was
      // not taken.
      IsAnticipation = isAnticipation;
      return isAnticipation;
    }

    /// <summary>
    /// Virtual so subclasses can change the threshold; by default it is one less than the
    /// configured minimum.
    /// </summary>
    protected virtual int GetMinWinnigIconCount()
    {
      return m_anticipationMinIconCount - 1;
    }

    /// <summary>clears all game variables and class states </summary>
    public void ResetAnticipation()
    {
      // Clears only per-spin state; configured win indexes, loaded effects and
      // FirstAnticipationReelIndex are kept for the next spin.
      winIconCount = 0;
      failAnticipationReelsCount = 0;
      IsAnticipation = false;
      m_isCustomAnticipation = false;
    }

    /// <summary>frees all objects used by class</summary>
    public void Dispose()
    {
      // Releases videos, sprites, extra sprites and sub-scenes and empties their lists; activators
      // and action placeholders are left as they are.
      if (m_anticipationVideosList != null)
      {
        foreach (var sp in m_anticipationVideosList)
        {
          sp.Dispose();
        }
        m_anticipationVideosList.Clear();
      }
      if (m_anticipationSprites != null)
      {
        foreach (var sp in m_anticipationSprites)
        {
          sp.Dispose();
        }
        m_anticipationSprites.Clear();
      }
      if (m_additionlObjects != null)
      {
        foreach (var sps in m_additionlObjects)
        {
          foreach(var sp in sps)
          {
            sp.Dispose();
          }
        }
        m_additionlObjects.Clear();
      }
      if (m_anticipationScenesList != null)
      {
        foreach (var animationScene in m_anticipationScenesList)
        {
          animationScene.Dispose();
        }
        m_anticipationScenesList.Clear();
      }
    }

    #endregion
  }
}
