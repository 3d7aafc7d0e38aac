/*
 * Shows scripted dialogue tutorials in response to game events, using TutorialManager to display
 * them and TutorialData to describe each sequence. Menu tutorials hang off the always-subscribed
 * AfterPrefabLoadEvent and the scene-load event, and they go through ShowGlobalTutorial, which
 * records completion in account save data so each appears once per account. In-world tutorials are
 * wired only between an OnWorldStarted for a world whose config enables the prologue and the next
 * OnWorldEnded. They go through ShowSessionTutorial, whose in-memory set is cleared at both ends,
 * so each run of that world shows them again. Several sequences chain follow-up dialogues or game
 * actions through completion callbacks.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class PrologueTutorial : MonoBehaviour
{
    public bool hasPrologueTutorial=false; // 是否开启新手教程
    /// <summary>
    /// IDs already shown during the current prologue world run; they are never saved, so a new
    /// world start shows them again.
    /// </summary>
    private HashSet<string> sessionCompletedTutorials = new HashSet<string>();


    #region Unity lifecycle
    private void Start() {
        // Forces the flag off whatever the inspector held; only a prologue-enabled world start
        // turns it on.
        hasPrologueTutorial = false;
        // These three subscriptions last from Start to OnDestroy regardless of enable state, and
        // OnDestroy removes exactly these.
        EventHandler.AfterPrefabLoadEvent += EventHandler_AfterPrefabLoadEvent;
        GameProgressManagerHandler.OnWorldStarted += GameProgressManagerHandler_OnWorldStarted;
        GameProgressManagerHandler.OnWorldEnded += GameProgressManagerHandler_OnWorldEnded;
    }

    private void OnDestroy() {
        EventHandler.AfterPrefabLoadEvent -= EventHandler_AfterPrefabLoadEvent;
        GameProgressManagerHandler.OnWorldStarted -= GameProgressManagerHandler_OnWorldStarted;
        GameProgressManagerHandler.OnWorldEnded -= GameProgressManagerHandler_OnWorldEnded;
    }

    private void OnEnable() {
        // The scene-load hook follows enable state instead, so a disabled component shows no
        // basic-controls tutorial on scene loads.
        EventHandler.AfterSceneLoadEvent += OnSceneFullyLoaded;
    }

    private void OnDisable() {
        EventHandler.AfterSceneLoadEvent -= OnSceneFullyLoaded;
    }

    private void OnSceneFullyLoaded(string sceneName) {
        // Runs on every scene load; the global gate inside means it only does anything until the
        // account has the ID marked.
        ShowMultiDialogueTutorial();
    }

    private void GameProgressManagerHandler_OnWorldStarted(WorldConfig worldConfig) {
        // Worlds without the prologue flag leave every in-world handler unsubscribed, so cells,
        // battles, entities and blessing or item screens trigger nothing here.
        if (worldConfig.hasPrologueTutorial) {
            hasPrologueTutorial = true;
            // Clearing here lets a replayed prologue world show every session tutorial again.
            sessionCompletedTutorials.Clear();

            // These four subscriptions are balanced by OnWorldEnded, which removes the same
            // handlers.
            SceneNaviEventHandler.OnCellReached += SceneNaviEventHandler_OnCellReached;
            BattleEventHandler.OnBattleStart += OnBattleStart;
            EventHandler.EntityFullyInitializedEvent += EventHandler_EntityFullyInitializedEvent;
            EventHandler.AfterPrefabLoadEvent += PrologueWorld_AfterPrefabLoadEvent;
        }
    }
    private void GameProgressManagerHandler_OnWorldEnded(WorldConfig worldConfig) {
        // Runs for any world end; removing a handler that was never added does nothing for C#
        // events, so ending a world that never subscribed changes nothing.
        hasPrologueTutorial = false;
        sessionCompletedTutorials.Clear();

        SceneNaviEventHandler.OnCellReached -= SceneNaviEventHandler_OnCellReached;
        BattleEventHandler.OnBattleStart -= OnBattleStart;
        EventHandler.EntityFullyInitializedEvent -= EventHandler_EntityFullyInitializedEvent;
        EventHandler.AfterPrefabLoadEvent -= PrologueWorld_AfterPrefabLoadEvent;
    }

    /// <summary>
    /// Account-wide once-only gate: it returns early if the save data already lists the ID,
    /// otherwise it runs the action and then marks the ID. The ID is marked as soon as the action
    /// returns, regardless of any completion callbacks the action registered, and it is marked even
    /// when the action is null.
    /// </summary>
    private void ShowGlobalTutorial(string tutorialID, Action showTutorialAction) {
        SaveSystem saveSystem = SaveSystem.Instance;

        // 检查教程是否已完成
        if (saveSystem.accountData.IsGlobalTutorialCompleted(tutorialID)) {
            return;
        }

        showTutorialAction?.Invoke();

        // 标记为已完成
        saveSystem.accountData.MarkGlobalTutorialCompleted(tutorialID);
    }

    /// <summary>
    /// Same pattern as ShowGlobalTutorial but backed by sessionCompletedTutorials, so the record
    /// vanishes when a prologue world starts or ends.
    /// </summary>
    private void ShowSessionTutorial(string tutorialID, Action showTutorialAction) {
        // 检查是否已显示过
        if (sessionCompletedTutorials.Contains(tutorialID)) {
            return;
        }

        showTutorialAction?.Invoke();

        // 标记为已显示
        sessionCompletedTutorials.Add(tutorialID);
    }
    #endregion

    #region tutorial
    /// <summary>
    /// 显示多段对话教程
    /// </summary>
    private void ShowMultiDialogueTutorial() {
        // Gated by the account ID, so scene loads after the first one that marks it skip this
        // dialogue.
        ShowGlobalTutorial("tutorial_basic_controls", () => {
            string[] dialogues = new string[]
            {
                "我，马蹄金，负责引导你的新手教程。",
                "首先，让我介绍一下基本操作。",
                "使用WASD键或左下的虚拟摇杆移动角色。",
                "右上角的设置中可以更改分辨率、帧率等。",
                "前往前方装置并点击交互或按F键交互。",
            };

            TutorialManager.Instance.ShowTutorial("tutorial_basic_controls", dialogues);
        });
    }
    
    private void ShowMainMenuTutorial() {
        ShowGlobalTutorial("tutorial_basic_mainmenu", () => {
            string[] dialogues = new string[]
            {
                "这里是主界面。",
                "点击「开始游戏」即可开始游戏，诺，就是我下边的这个。",
                "其它功能你自己看吧。",
            };
            
            // The object initializer shifts the dialogue panel by (-300, 100) from the default
            // zero offset; the timing fields keep their defaults.
            TutorialData tutorialData = new TutorialData("tutorial_basic_mainmenu", dialogues) {
                dialoguePanelOffset = new Vector2(-300f, 100f)
            };
            TutorialManager.Instance.ShowTutorial(tutorialData);
        });
    }

    private void ShowWorldSelectTutorial() {     
        ShowGlobalTutorial("tutorial_basic_worldSelectMenu", () => {
            // Looked up once when the tutorial starts and captured by every nested callback below;
            // the later steps assume it exists in the scene.
            WorldSelector worldSelector = FindObjectOfType<WorldSelector>();
            string[] dialogues = new string[]
            {
                "这里是选择世界的。",
                "我目前只给这里做了两个世界，但是…",
                "我试下，稍等…"
            };
            // Completion callbacks chain three dialogues: the world list moves to index 4, a
            // one-line reply moves it back to 0, and the third dialogue ends in a popup. Only the
            // outer global ID is recorded; the _1 and _2 IDs are passed to TutorialManager only.
            TutorialData tutorialData = new TutorialData("tutorial_basic_worldSelectMenu", dialogues, () => {
                worldSelector.MoveWorldToBottom(4);
                TutorialManager.Instance.ShowTutorial("tutorial_basic_worldSelectMenu_1", "抱歉，不小心点错了…我给你切回来…", () => {
                    worldSelector.MoveWorldToBottom(0);
                    string[] dialogues = new string[] {
                        "你要参加新手教程吗？",
                        "如果不想参加的话，以后再进入「新手教程」世界就行，我随时奉陪。"
                    };
                    TutorialManager.Instance.ShowTutorial("tutorial_basic_worldSelectMenu_2", dialogues, () => {
                        List<PopupOption> popupOptions = new List<PopupOption> {
                            new PopupOption("取消", () => { TutorialManager.Instance.ShowTutorial("qie", "切。"); }),
                            new PopupOption("开始教程", () => { 
                                // Looked up at click time, not at tutorial start; the start option
                                // moves the list back to index 0 and then fires that component's
                                // Button onClick, the same path a manual click takes.
                                UI_WorldSelectMenu_Distortion ui_WorldSelectMenu_Distortion = FindObjectOfType<UI_WorldSelectMenu_Distortion>();
                                worldSelector.MoveWorldToBottom(0);
                                ui_WorldSelectMenu_Distortion.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
                             })
                        };
                        // The popup carries both options; the cancel option only shows a one-line
                        // reply.
                        SystemPopupManager.Instance.ShowPopup("要开启新手教程吗？\n如果取消，再次前往「新手教程」世界并进入会自动开启新手教程，但不再出现部分教程。", "新手教程", popupOptions);
                    });
                });
            });

            TutorialManager.Instance.ShowTutorial(tutorialData);
        });
    }

    private void ShowWorldDetailDataMenuTutorial() {
        ShowGlobalTutorial("tutorial_basic_worldDetailDataMenu", () => {
            string[] dialogues = new string[]
            {
                "这里是世界信息菜单。",
                "最左侧可以选择难度，左侧可以查看世界部分信息，右侧会显示大部分可能遇到的僵尸。",
                "左下角可以进行编队，先去编队试试吧。",
            };
            // After the last line this requests TeamScene; if that load raises
            // AfterPrefabLoadEvent, the TeamScene case below runs ShowTeamMenuTutorial next.
            TutorialData tutorialData = new TutorialData("tutorial_basic_worldDetailDataMenu", dialogues, () => {
                EventHandler.CallPrefabSceneLoadEvent(PrefabSceneType.TeamScene);
            });
            TutorialManager.Instance.ShowTutorial(tutorialData);
        });
    }

    private void ShowTeamMenuTutorial() {
        ShowGlobalTutorial("tutorial_basic_teamMenu", () => {
            string[] dialogues = new string[]
            {
                "这里是编队界面。",
                "点击植物卡片就可以将植物编入队伍，再次点击是取消编队。",
                "我给你示范一下。"
            };
            // The inner ID differs from the global one; on completion, plants 2 and 7 are added to
            // the team, and then two more dialogues are chained.
            TutorialData tutorialData = new TutorialData("tutorial_basic_teamMenu_1", dialogues, () => {
                TeamManager.Instance.AddPlantToTeam(2);
                TeamManager.Instance.AddPlantToTeam(7);
                TutorialManager.Instance.ShowTutorial("tutorial_basic_teamMenu_2", "拖动大的植物卡片就可以交换植物在队中的位置。", () => {
                    string[] dialogues = new string[]
                    {
                        "简单给你介绍下几个植物的特性。",
                        "咕呱坚果可以根据自身防御力为附近植物提供护盾，包括自身。",
                        "路灯花可以根据自身最大生命值为附近植物回血，包括自身。",
                        "机枪射手每次发射四发火属性子弹，伤害与其自身相关",
                        "忧郁菇可以造成少量伤害，并为敌方附加降低防御、速度等效果。",
                        "都是自动的。",
                        "你最多可以把四株植物编入队伍。",
                        "根据在队伍中排序从高到低，每株植物最多在场种植5—2株。",
                        "植物状态在一局游戏内是全局保留的，一会儿到游戏内你就懂了，省得我多解释。",
                        "选好植物后就开始游戏吧。"
                    };
                    TutorialManager.Instance.ShowTutorial("tutorial_basic_teamMenu_3", dialogues);
                });
            });
            TutorialManager.Instance.ShowTutorial(tutorialData);
        });
    }

    /// <summary>
    /// Subscribed only while a prologue world runs; prefab types other than ChooseBlessing and
    /// ItemEffect are ignored.
    /// </summary>
    private void PrologueWorld_AfterPrefabLoadEvent(PrefabSceneType prefabSceneType) {
        switch (prefabSceneType) {
            case PrefabSceneType.ChooseBlessing:
                ShowChooseBlessingTutorial();
                break;
            case PrefabSceneType.ItemEffect:
                ShowItemEffectTutorial();
                break;
        }
    }
    private void SceneNaviEventHandler_OnCellReached(SceneNaviGridCell sceneNaviGridCell) {
        // Checked before the cell type, so on the first cell reached the navigation explanation is
        // requested ahead of the type-specific one; both may fire for the same cell.
        ShowSessionTutorial("tutorial_sceneNavi_controls", ShowSceneNaviTutorial);

        // Each cell type has its own session ID, so a second Foe cell in the same run shows
        // nothing while the first Shop cell still does; unlisted types fall through.
        switch (sceneNaviGridCell.sceneNaviData.sceneType) {
            case SceneNaviType.Foe:
                ShowSessionTutorial("tutorial_battleFoe_controls", ShowBattleFoeTutorial);
                break;
            case SceneNaviType.Event:
                ShowSessionTutorial("tutorial_event_controls", ShowEventTutorial);
                break;
            case SceneNaviType.Reward:
                ShowSessionTutorial("tutorial_reward_controls", ShowRewardTutorial);
                break;
            case SceneNaviType.Game:
                ShowSessionTutorial("tutorial_game_controls", ShowGameTutorial);
                break;
            case SceneNaviType.Shop:
                ShowSessionTutorial("tutorial_shop_controls", ShowShopTutorial);
                break;
            case SceneNaviType.Rest:
                ShowSessionTutorial("tutorial_rest_controls", ShowRestTutorial);
                break;
            case SceneNaviType.Boss:
                ShowSessionTutorial("tutorial_boss_controls", ShowBossTutorial);
                break;
        }
    }

    /// <summary>
    /// Subscribed for the object's lifetime, so menu tutorials fire in any world, each gated only
    /// by its global ID.
    /// </summary>
    private void EventHandler_AfterPrefabLoadEvent(PrefabSceneType prefabSceneType) {

        switch (prefabSceneType) {
            case PrefabSceneType.MainMenu:
                ShowMainMenuTutorial();
                break;
            case PrefabSceneType.WorldSelectMenu:
                ShowWorldSelectTutorial();
                break;
            case PrefabSceneType.WorldDetailDataMenu:
                ShowWorldDetailDataMenuTutorial();
                break;
            case PrefabSceneType.TeamScene:
                ShowTeamMenuTutorial();
                break;
        }
    }

    private void ShowSceneNaviTutorial() {
        string[] dialogues = new string[]
        {
            "刚才那个界面是位面导览界面。",
            "每个世界包含多个位面，只有击败前一个位面的头目，才能到达下一个位面。",
            "每个位面包含多个岛屿（区域），完成岛屿后打开传送装置使用导览界面前往下个岛屿。",
            "最终位面最终岛屿的敌人是首领，击败他后游戏才能胜利。",
            "我知道你很想玩一把正式游戏，但是你得耐心听我讲完。",
            "为了不让你太急躁，我把「新手教程」的位面设为了只有一个，并且是线性岛屿。",
        };
        TutorialManager.Instance.ShowTutorial("tutorial_sceneNavi_controls", dialogues);
    }

    private void ShowBattleFoeTutorial() {
        string[] dialogues = new string[]
        {
            "现在我们在战斗岛屿，战斗岛屿需要战胜普通敌人。",
            "你先去找找敌人在哪里吧，或者让他来找你，如果你愿意的话…",
        };
        TutorialManager.Instance.ShowTutorial("tutorial_battleFoe_controls", dialogues);
    }

    private void ShowEventTutorial() {
        string[] dialogues = new string[]
        {
            "这里是事件岛屿。",
            "看到那个大东西了吗，那就是事件。",
            "模拟宇宙版中会有各种各样的事件，有各种各样的效果。",
            "你去试试就知道了。",
            "希望你有一天能遇到我的事件…"
        };
        TutorialManager.Instance.ShowTutorial("tutorial_event_controls", dialogues);
    }

    private void ShowRewardTutorial() {
        string[] dialogues = new string[]
        {
            "这里是奖励岛屿。",
            "为了恭喜你来到这里，我奖励你一个奇物。",
            "这个…就这个吧",
            "如果你有别的奇物，我得先把它们扔掉，影响我介绍…",
        };
        // Copying into a new list gives RemoveCuriosFromPlayer its own collection instead of the
        // one GetPlayerCurios returned.
        List<CurioSO> curioSOs = new List<CurioSO>(CurioManager.Instance.GetPlayerCurios());
        // Every curio the player holds is removed before the dialogue is requested, with
        // EffectMode.None passed for the removal.
        CurioManager.Instance.RemoveCuriosFromPlayer(curioSOs, CurioEffectEvent.EffectMode.None);

        // On completion, a named curio from the first collection is given and a second dialogue
        // starts; the outer session ID tutorial_reward_controls gates both inner IDs.
        TutorialManager.Instance.ShowTutorial("tutorial_reward_1_controls", dialogues, () => {
            CurioManager.Instance.AddCurioToPlayer(CurioManager.Instance.AllCurioCollections[0].GetCurioByName("马蹄金的凝视"), true);
            string[] dialogues = new string[]
            {
                "这就是奇物。",
                "奇物和祝福不同，祝福提供战斗时效果的加成，但奇物的加成比较综合。",
                "收下吧。",
                "但是请记住，有些奇物是有负面效果的，比如「咕呱钟系列」",
                "说回正题，",
                "这里是奖励区域，和事件类似，但是只会遇到奖励效果的事件。",
                "就这么多，我在下个岛屿等你。",
            };
            TutorialManager.Instance.ShowTutorial("tutorial_reward_2_controls", dialogues);
        });
    }

    private void ShowGameTutorial() {
        string[] dialogues = new string[]
        {
            "游戏岛屿似乎没什么需要我介绍的。",
            "游戏装置里能看游戏规则，你自己看吧。",
            "游戏玩得越好，奖励越多。",
            "如果不会玩，尝试绕圈子吧，真的很有用。"
        };
        TutorialManager.Instance.ShowTutorial("tutorial_game_controls", dialogues);
    }

    private void ShowShopTutorial() {
        string[] dialogues = new string[]
        {
            "我和咕呱会在商店区域给你卖祝福和奇物。",
            "我多给你点宇宙碎片，你把全部的东西都买下来。"
        };
        TutorialManager.Instance.ShowTutorial("tutorial_shop_controls", dialogues, () => {
            // Grants 10000 of the cosmic fragment item once the dialogue finishes; the session
            // gate around this method limits the grant to once per prologue run.
            ItemManager.Instance.AddItem(Settings.ItemName.cosmicFragmentName, 10000);
        });
    }

    private void ShowRestTutorial() {
        string[] dialogues = new string[]
        {
            "休整岛屿可以强化拥有的祝福。",
            "此岛屿只会在最后一个位面首领战前出现。",
            "希望你没有花完我给你的宇宙碎片。"
        };
        TutorialManager.Instance.ShowTutorial("tutorial_rest_controls", dialogues);
    }

    private void ShowBossTutorial() {
        string[] dialogues = new string[]
        {
            "终于到首领战了。",
            "去，干掉首领吧。",
            "如果你后续还想再次体验教程，就再来「新手教程」世界找我。",
        };
        TutorialManager.Instance.ShowTutorial("tutorial_boss_controls", dialogues);
    }

    /// <summary>
    /// Only the first battle start in a session shows anything; the config is not read.
    /// </summary>
    private void OnBattleStart(BattleConfig config) {
        ShowSessionTutorial("tutorial_battleStart_controls", () => {
            string[] dialogues = new string[]
            {
                "虽然没必要，但是我还是向你说明一下玩法吧。",
                "右边出现僵尸，用植物抵抗僵尸，僵尸进家就算你输了。",
                "点击卡槽再点击格子，把卡槽里的植物种植到场上。",
                "也可以使用数字键选中对应卡槽。",
                "你先试试，我等会儿再来，等不及的话就点击右上的那个加速按钮。",
                "也可以点击右上的减速按钮慢放时间。"
            };
            TutorialManager.Instance.ShowTutorial("tutorial_battleStart_controls", dialogues);
        });
    }

    private void EventHandler_EntityFullyInitializedEvent(Entity obj) {
        // Null entities and non-plant factions are skipped without touching the gate, so the first
        // fully initialized plant after the world starts consumes the session ID.
        if (obj != null && obj.CurrentFaction==Faction.Plant) {
            ShowSessionTutorial("tutorial_plantplanting_controls", () => {
                string[] dialogues = new string[]
                {
                    "学得不错。",
                    "点击场地上的植物后点击其它格子可以更改其位置。",
                    "植物被移动的时候是可以被攻击的，注意点。",
                    "如果植物变成蓝色透明状态，说明植物已死亡。",
                    "打完这几波僵尸我再来找你。"
                };
                TutorialManager.Instance.ShowTutorial("tutorial_plantplanting_controls", dialogues);
            });
        }
    }

    private void ShowChooseBlessingTutorial() {
        // Reached only through PrologueWorld_AfterPrefabLoadEvent, so the blessing explanation
        // appears on the first ChooseBlessing load of each prologue run.
        ShowSessionTutorial("tutorial_basic_chooseBlessingTutoria", () => {
            string[] dialogues = new string[]
            {
                "这些都是祝福。",
                "祝福只为战斗提供加成效果，祝福属于不同的命途。",
                "每个命途拥有18个祝福，分别有3个三星祝福、6个二星祝福、9个一星祝福。",
                "每个命途的祝福合起来自成体系，不同命途的祝福加成的效果侧重点也不一致。",
                "极少数祝福可能重叠。",
                "<color=red>祝福的专有名词会标有<u>下划线</u>，点击<u>下划线</u>上的文字可以查看专有名词的介绍。</color>",
                "部分命途祝福被选择后会踏上对应命途，获得专属效果。",
                "部分三星祝福含有特殊效果，选择后才能获得为此效果提供加成的一、二星祝福。",
                "选一个你最喜欢的祝福吧。如果没有，就点击下方重置。",
                "如果你对自己很有信心，那就放弃这些祝福，随便。"
            };
            TutorialData tutorialData = new TutorialData("tutorial_basic_chooseBlessingTutoria", dialogues);
            TutorialManager.Instance.ShowTutorial(tutorialData);
        });
    }

    private void ShowItemEffectTutorial() {
        ShowSessionTutorial("tutorial_basic_itemEffectTutoria", () => {
            string[] dialogues = new string[]
            {
                "这些带有金色光泽的是宇宙碎片。",
                "宇宙碎片是模拟宇宙版运行错误累积的产物，是模拟宇宙版的通用货币。",
                "留着它们，后续会用到的。",
                "点击左上方按钮可以查看当前的信息，包括碎片数、奇物、祝福等等",
                "我帮你打开吧。"
            };
            // Completion requests the GenreBuff prefab scene, opening the info view the last line
            // refers to.
            TutorialData tutorialData = new TutorialData("tutorial_basic_itemEffectTutoria", dialogues, () => {
                EventHandler.CallPrefabSceneLoadEvent(PrefabSceneType.GenreBuff);
            });
            TutorialManager.Instance.ShowTutorial(tutorialData);
        });
    }
    #endregion
}

#region TutorialData
/// <summary>
/// Describes one dialogue sequence for TutorialManager: an ID, the lines in order, an optional
/// completion callback and display settings. It is serializable, so instances edited in the
/// inspector keep every field except onComplete.
/// </summary>
[Serializable]
public class TutorialData
{
    public string tutorialID;
    [TextArea(3, 10)]
    public string[] dialogueTexts;
    /// <summary>
    /// Unity does not serialize delegates, so the callback exists only on instances built in code.
    /// </summary>
    [NonSerialized]
    public Action onComplete;

    /// <summary>
    /// These defaults apply unless an initializer overrides them; no caller here changes the timing
    /// fields.
    /// </summary>
    public float typewriterSpeed = 30f;        // 默认打字速度
    public float fadeInDuration = 0.3f;         // 淡入时间
    public float fadeOutDuration = 0.3f;        // 淡出时间
    public float clickProtectionDelay = 0.8f;   // 防误触延迟
    public float dialogueSwitchDuration = 0.2f;  // 对话切换动画时间
    /// <summary>
    /// Shift applied to the dialogue panel position; only the main menu tutorial sets it here.
    /// </summary>
    public Vector2 dialoguePanelOffset = Vector2.zero;

    /// <summary>
    /// Wraps a single line in a one-element array, so consumers always receive an array.
    /// </summary>
    public TutorialData(string id, string text, Action callback = null) {
        tutorialID = id;
        dialogueTexts = new string[] { text };
        onComplete = callback;
    }

    /// <summary>
    /// Stores the given array itself rather than a copy, so later changes to it show through, and a
    /// null array is stored as null.
    /// </summary>
    public TutorialData(string id, string[] texts, Action callback = null) {
        tutorialID = id;
        dialogueTexts = texts;
        onComplete = callback;
    }
}
#endregion
