/*
 * Runs a lobby-style pick round: the picked item plays its state, the others reveal theirs, and
 * completion is reported through OnFinishAnimationCompleted. When a StateMachineExecute is set,
 * the pick is played by executing a named executor state with the state/item-name pairs built by
 * CreateParametrs. Otherwise item states are driven directly, and the picked item's win-select
 * state is chained into StartFinishAntimation. CreateLobby decides whether the base intro scene
 * and executor setup run.
 */
using ValvoRix.Infrastructure;
using ValvoRix.Infrastructure.Helpers;
using ValvoRix.Infrastructure.Sound;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.States;
using Plugin.MiniGame;
using Slots.Common.Plugin.Model;
using Slots.Common;
using SMEditor.App.AutoGenerate;
using System.Collections.Generic;

namespace Plugin.Common.Minigame.SmartMiniGameV2
{
  public class LobbyRound : Round
  {

    protected bool m_isNeedShowIntroScene;
    protected bool m_isNeedInitExecuter;
    /// <summary>
    /// The executor state name passed to Execute; ChangeNameExecuterState replaces it.
    /// </summary>
    protected string m_NameExecuterState = "GotoNextRound";
    /// <summary>
    /// Actions added through AddActionIntoExecuter and passed to every Execute call; Dictionary.Add
    /// throws on a duplicate name.
    /// </summary>
    private readonly Dictionary<string, AbstractAction> m_dictionary = new Dictionary<string, AbstractAction>();

    public LobbyRound(SlotsGame game, string path, XmlNode config, int roundId = 1)
            : base(game, path, config, roundId, ConfigReaderType.RoundLobby)
    {
    }

    public virtual void StartRoundAnimation() { }

    public void ChangeNameExecuterState(string name)
    {
      m_NameExecuterState = name;
    }

    protected override void ShowIntroScene(StartParams startParams, BonusLevelResponse response)
    {
      if (m_isNeedShowIntroScene)
        base.ShowIntroScene(startParams, response);
    }

    protected override void InitExecutor()
    {
      if (m_isNeedInitExecuter)
        base.InitExecutor();
    }

    public StateMachineExecute GetStateMachineExecute()
    {
        return m_executorStates;
    }
    public void SetStateMachineExecute(StateMachineExecute executorStates)
    {
        m_executorStates = executorStates.Copy(true);
    }

    public virtual void CreateLobby(IContentManager contentManager, BonusLevelResponse response, ISoundManager soundManager, StartParams startParams, bool isNeedShowIntroScene = false, bool isNeedInitExecuter = false)
    {
      // Stored before base.Create; the ShowIntroScene and InitExecutor overrides read them and run
      // the base versions only when they are true.
      m_isNeedShowIntroScene = isNeedShowIntroScene;
      m_isNeedInitExecuter = isNeedInitExecuter;
      base.Create(contentManager, response, soundManager, startParams);
    }

    public override void StartFinishAntimation(int selection, BonusLevelResponse response)
    {
      bool isNeedForgetEvent = false;
      // Needs response.icons to have at least as many entries as m_items. With three items and
      // selection 1, items 0 and 2 get WinNotSelectState and only item 0 gets the completion
      // handler.
      for (int i = 0; i < m_items.Count; i++)
      {
        m_items[i].Text = response.icons[i].ToString();
        if (i != selection)
        {
          if (!isNeedForgetEvent)
          {
            // Only the first unselected item reports completion, so OnFinishAnimationCompleted
            // runs once, on that item's first state entry.
            bool isFinishReported = false;
            m_items[i].OnStateEntered += (sender, args) =>
            {
              if (isFinishReported)
                return;
              isFinishReported = true;
              OnFinishAnimationCompleted();
            };
            isNeedForgetEvent = true;
          }
          m_items[i].Text = response.icons[i].ToString();
          m_items[i].SetState(m_configReader.DataLobbyRounds.WinNotSelectState);
        }
      }
    }

    public override void Restore(BonusLevelResponse mBonusStartGameMessage)
    {
      int selection;
      if (m_executorStates != null)
      {
        // With an executor, the selection comes from the additional value named by
        // ItemSelectionPattern. Without one, it comes from NUMBER_OF_ROOM and the icons are
        // rebuilt from the FAILS list. In both cases the selection defaults to 0.
        selection = mBonusStartGameMessage.GetAdditionalValue(m_configReader.DataLobbyRounds.ItemSelectionPattern, 0);
      }
      else
      {
        selection = mBonusStartGameMessage.GetAdditionalValue("NUMBER_OF_ROOM", 0);
        var icons = mBonusStartGameMessage.GetAdditionalValueList<int>("FAILS");
        mBonusStartGameMessage.icons = icons;
      }
      StartSelectedAnimation(selection, mBonusStartGameMessage);
    }

    public void AddActionIntoExecuter(string name, AbstractAction action)
    {
      m_dictionary.Add(name, action);
    }

    public override void StartSelectedAnimation(int selection, BonusLevelResponse response, bool isMinigameFinished = false)
    {
      if (m_executorStates != null)
      {
        // Subscribed before Execute so an end raised during the call is still caught;
        // FinishAnimationExecution removes it again.
        m_executorStates.OnExecuteEnded += FinishAnimationExecution;
        m_executorStates.Execute(Scene, m_NameExecuterState, CreateParametrs(selection, response.icons), m_dictionary, null);
        SoundManager.Play("item");
      }
      else
      {
        var mScene = m_items[selection].Container.StateMachine;
        m_items[selection].NumberText = response.icons[selection];
        bool isFinishStarted = false;
        // Attached before SetState and guarded, so StartFinishAntimation runs once even if the
        // enter action completes again.
        mScene.FindStateById<State>(new FastString(m_configReader.DataLobbyRounds.WinSelectState)).EnterAction.Done += () =>
        {
          if (isFinishStarted)
            return;
          isFinishStarted = true;
          StartFinishAntimation(selection, response);
        };
        m_items[selection].SetState(m_configReader.DataLobbyRounds.WinSelectState);
      }

    }

    protected virtual void  FinishAnimationExecution(object sender, ExecuteArgs executeArgs)
    {
      // Unsubscribing first keeps a later execution end from reporting completion again.
      m_executorStates.OnExecuteEnded -= FinishAnimationExecution;
      OnFinishAnimationCompleted();
    }

    protected virtual object[] CreateParametrs(int selection, List<int> icons)
    {
      // Slots 0 and 1 hold the picked item's state and name, followed by one pair per other item
      // in index order. For example, icons [5, 0, 7] with selection 1 and ItemPattern item{0} give
      // [LoseSelectedState, item1, WinNotSelectState, item0, WinNotSelectState, item2]. The
      // selection must be a valid index into icons.
      var returnValue = new object[icons.Count * 2];
      int i = 2;
      for (int j = 0; j < icons.Count; j++)
      {
        if (j != selection)
        {
          returnValue[i++] = (icons[j] != 0) ? m_configReader.DataLobbyRounds.WinNotSelectState : m_configReader.DataLobbyRounds.LoseNotSelectedState;
          returnValue[i++] = string.Format(m_configReader.ItemPattern, j);
        }
        else
        {
          returnValue[0] = (icons[j] != 0) ? m_configReader.DataLobbyRounds.WinSelectState : m_configReader.DataLobbyRounds.LoseSelectedState;
          returnValue[1] = string.Format(m_configReader.ItemPattern, j);
        }
        // Each item's text shows its icon value formatted by StringSeparatedByCommaFromNumber.
        m_items[j].Text = StringFormater.StringSeparatedByCommaFromNumber(icons[j]);
      }
      return returnValue;
    }

    public void CenterRound(bool center)
    {
      m_needCenterRound = center;
      if (m_needCenterRound)
      {
        Vector2D tmp = m_scene.Model.Position;
        // Centers horizontally and keeps Y: a width of 1280 and a scene width of 1000 give X 140.
        // A positive origin X moves by the same shift, so going from X 0, an origin X of 500
        // becomes 640.
        m_scene.Model.Position = new Vector2D((Utils.CoordinateSystem.Width - m_scene.Model.Size.Width) * .5f, m_scene.Model.Position.Y);
        if (m_scene.Model.Origin.X > 0f)
        {
          m_scene.Model.Origin = new Vector2D(m_scene.Model.Origin.X + m_scene.Model.Position.X - tmp.X, m_scene.Model.Origin.Y);
        }
      }
    }

    protected override void ButtonOnUp(Evtero.Scene.SceneObject obj, Evtero.Input.Touch touch, Evtero.Input.Touch upTouch)
    {
      // Touch is turned off before the base handler runs, so the round accepts no further taps
      // after this release.
      SetRoundTouchable(false);
      base.ButtonOnUp(obj, touch, upTouch);
    }
  }
}
