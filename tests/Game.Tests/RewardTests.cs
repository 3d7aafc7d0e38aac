/*
 * Checks the reward flows by building each screen from templates, driving it with simulated clicks
 * and then checking what the managers own. The constructor makes one path with four blessings and
 * three curios (two positive, one negative). It then registers the attribute, item, blessing and
 * curio managers, and each test adds only the further managers and screens it needs. Screens are
 * located by PrefabSceneType, their children by name, and cards through Names and Cards. Card
 * screens and choices pass through EventQueueManager, so tests step until a screen opens, closes
 * or the queue idles instead of asserting right after a click.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>Events, the shop, reward choices, gain/loss cards and the owned-buffs screen.</summary>
public class RewardTests : GameTest
{
    /// <summary>
    /// The cosmic fragment item name, used as the currency in every shop and reward here.
    /// </summary>
    private static string Fragment => Settings.ItemName.cosmicFragmentName;

    /// <summary>
    /// Blessings by index: 0 流星 one-star, 1 彗星 two-star, 2 新星 three-star, 3 晨星 one-star. Tests pick
    /// them by these indexes.
    /// </summary>
    private readonly List<BlessingSO> blessings = new List<BlessingSO>();
    /// <summary>
    /// Curios by index: 0 银河棒球棍 positive one-star, 1 福灵胶 positive two-star, 2 破碎的镜子 negative
    /// one-star.
    /// </summary>
    private readonly List<CurioSO> curios = new List<CurioSO>();

    public RewardTests()
    {
        Boot();

        var path = ScriptableObject.CreateInstance<PathSO>();
        path.PathName = "巡猎";
        var pathBlessings = ScriptableObject.CreateInstance<PathBlessingsSO>();
        pathBlessings.PathSO = path;
        foreach ((string name, BlsRarity rarity) in new[] { ("流星", BlsRarity.OneStar), ("彗星", BlsRarity.TwoStar), ("新星", BlsRarity.ThreeStar), ("晨星", BlsRarity.OneStar) })
        {
            var blessing = ScriptableObject.CreateInstance<BlessingSO>();
            blessing.BlessingName = name;
            // The plain description says 10% and the enhanced one 20%. The buffs-tab test tells an
            // enhanced blessing apart by its 20%.
            blessing.BlessingDescription = name + "：攻击力提高10%";
            blessing.EnhancedDescription = name + "：攻击力提高20%";
            blessing.rarity = rarity;
            blessing.PathSO = path;
            blessings.Add(blessing);
        }
        // The path gets its own copy of the list.
        pathBlessings.Blessings = new List<BlessingSO>(blessings);

        var curioCollection = ScriptableObject.CreateInstance<CurioCollectionSO>();
        foreach ((string name, CurioType type, CurioRarity rarity) in new[] { ("银河棒球棍", CurioType.Positive, CurioRarity.OneStar), ("福灵胶", CurioType.Positive, CurioRarity.TwoStar), ("破碎的镜子", CurioType.Negative, CurioRarity.OneStar) })
        {
            var curio = ScriptableObject.CreateInstance<CurioSO>();
            curio.CurioName = name;
            curio.CurioDescription = name + "的描述";
            curio.curioType = type;
            curio.rarity = rarity;
            curios.Add(curio);
        }
        curioCollection.Curios = new List<CurioSO>(curios);

        AddManager<AttributeManager>("AttributeManager");
        AddItemManager();
        AddManager<BlessingManager>("BlessingManager", m => m.AllPathBlessings = new List<PathBlessingsSO> { pathBlessings });
        AddManager<CurioManager>("CurioManager", m => m.AllCurioCollections = new List<CurioCollectionSO> { curioCollection });
        // Two steps let the managers added above start before a test runs.
        Engine.Step(2);
    }

    // ---- scene and prefab building ----

    private static bool IsOpen(PrefabSceneType type) => Loaded(type) != null;

    /// <summary>A left click on the object, delivered to its pointer handlers.</summary>
    private static void Click(GameObject target) => ExecuteEvents.Execute(target, new PointerEventData(EventSystem.current)
    {
        button = PointerEventData.InputButton.Left,
        pointerCurrentRaycast = new RaycastResult { gameObject = target },
    }, ExecuteEvents.pointerClickHandler);

    /// <summary>
    /// Card template whose texts are children named Name, Description and PathName. Names() reads
    /// blsName from cards cloned from it, and the effect-order test reads the child named Name.
    /// </summary>
    private BlessingCard BlessingCardPrefab()
    {
        var card = Template("BlessingCard");
        var blessingCard = card.AddComponent<BlessingCard>();
        blessingCard.blsName = Text(card, "Name");
        blessingCard.blsDescription = Text(card, "Description");
        blessingCard.blsPathName = Text(card, "PathName");
        blessingCard.blsPathIcon = Part<Image>(card, "PathIcon");
        blessingCard.blsCardOutline = Part<Image>(card, "Outline");
        // An empty rarity-background list, so no rarity styling is supplied.
        blessingCard.rarityBackgrounds = new List<RarityPair>();
        return blessingCard;
    }

    /// <summary>
    /// Curio card template; Names() reads its curioName text.
    /// </summary>
    private CurioCard CurioCardPrefab()
    {
        var card = Template("CurioCard");
        var curioCard = card.AddComponent<CurioCard>();
        curioCard.curioName = Text(card, "Name");
        curioCard.curioDescription = Text(card, "Description");
        curioCard.cardOutline = Part<Image>(card, "Outline");
        return curioCard;
    }

    private ItemCard ItemCardPrefab()
    {
        var itemCard = Template("ItemCard").AddComponent<ItemCard>();
        // The count text is a child named "Count", which the effect-order test reads on item
        // cards.
        Engine.SetField(itemCard, "itemCountText", Text(itemCard.gameObject, "Count"));
        return itemCard;
    }

    /// <summary>A named child of the open screen.</summary>
    private static GameObject Part(PrefabSceneType type, string name) => Loaded(type).transform.Find(name).gameObject;

    /// <summary>A full-screen effect screen: the clickable background image, a card container and a title.</summary>
    private T AddEffectScreen<T>(PrefabSceneType type, string cardField, Component cardPrefab, string containerField) where T : Component
    {
        // The screen pauses and sits on the popup layer. The Image added to its root is what
        // ClickAwayCard and the effect-order test click.
        var screen = AddScreen<T>(type, SceneLayer.Popup, pause: true);
        screen.gameObject.AddComponent<Image>();
        // The card-prefab and container fields differ per screen type, so the caller names them.
        // The container is a child named Cards and the title a child named Title.
        Engine.SetField(screen, cardField, cardPrefab);
        Engine.SetField(screen, containerField, Child(screen.gameObject, "Cards").GetComponent<RectTransform>());
        Engine.SetField(screen, "effectTitleText", Text(screen.gameObject, "Title"));
        return screen;
    }

    /// <summary>Waits for the gain/loss card screen to show, then clicks its background away.</summary>
    private static void ClickAwayCard(PrefabSceneType type)
    {
        StepUntil(() => IsOpen(type));
        Engine.Step(30);
        // The click goes to the screen's root object.
        Click(Loaded(type));
        StepUntil(() => !IsOpen(type));
    }

    /// <summary>The names on the blessing and curio cards under the object.</summary>
    private static List<string> Names(GameObject screen) =>
        screen.GetComponentsInChildren<BlessingCard>().Select(c => c.blsName.text)
            .Concat(screen.GetComponentsInChildren<CurioCard>().Select(c => c.curioName.text)).ToList();

    // ---- the event island ----

    private static TNode Node<TNode>(EventSO evt, string id) where TNode : NodeSO
    {
        // Creates a node of the given type, gives it an id and adds it to the event. Nodes refer
        // to each other only by these ids through nextNodeId and targetNodeId.
        var node = ScriptableObject.CreateInstance<TNode>();
        node.nodeId = id;
        evt.AddNode(node);
        return node;
    }

    /// <summary>An event: a line of dialogue, a follow-or-leave choice, then two effect options, one of them locked by a fragment count.</summary>
    private EventSO PigeonEvent()
    {
        var evt = ScriptableObject.CreateInstance<EventSO>();
        evt.eventName = "鸽子的礼物";
        // Graph: start → line → follow. "follow" leads to offer or end, and "offer" leads to end
        // (locked) or gift. "gift" leads to end.
        Node<StartNodeSO>(evt, "start").nextNodeId = "line";
        var line = Node<DialogueNodeSO>(evt, "line");
        line.dialogueContent = "一只鸽子落在你面前。";
        line.nextNodeId = "follow";
        Node<ChoiceDialogueNodeSO>(evt, "follow").choices = new List<ChoiceDialogueNodeSO.DialogueChoice>
        {
            new ChoiceDialogueNodeSO.DialogueChoice { choiceText = "跟上它", targetNodeId = "offer" },
            new ChoiceDialogueNodeSO.DialogueChoice { choiceText = "离开", targetNodeId = "end" },
        };
        Node<ChoiceEffectNodeSO>(evt, "offer").choices = new List<ChoiceEffectNodeSO.EffectChoice>
        {
            new ChoiceEffectNodeSO.EffectChoice { choiceText = "献出碎片", targetNodeId = "end", conditions = new List<ConditionSO> { ItemCountConditionSO.CreateCustomCondition(Fragment, ItemCountConditionSO.ComparisonType.GreaterOrEqual, 50) } },
            new ChoiceEffectNodeSO.EffectChoice { choiceText = "收下礼物", targetNodeId = "gift" },
        };
        var gift = Node<EffectNodeSO>(evt, "gift");
        var fragments = ScriptableObject.CreateInstance<ItemEffectSO>();
        fragments.targetItemID = Fragment;
        fragments.isGain = true;
        // +20 fragments: from the test's 30 this gives the asserted 50.
        fragments.count = 20;
        var steps = ScriptableObject.CreateInstance<StepAdjustEffectSO>();
        // Adjusts the step count by 2, which the test then reads back as 2.
        steps.stepAmount = 2;
        var blessing = ScriptableObject.CreateInstance<DirectBlessingModificationSO>();
        // Grants 新星 (index 2) with effect mode None.
        blessing.specificBlessings = new List<BlessingSO> { blessings[2] };
        blessing.effectMode = BlessingEffectEvent.EffectMode.None;
        var curio = ScriptableObject.CreateInstance<GrantSpecificCuriosSO>();
        // Grants 福灵胶 (index 1) with effect mode None.
        curio.curios = new List<CurioSO> { curios[1] };
        curio.effectMode = CurioEffectEvent.EffectMode.None;
        gift.effects = new List<EffectComponentSO> { fragments, steps, blessing, curio };
        gift.nextNodeId = "end";
        Node<EndNodeSO>(evt, "end");
        return evt;
    }

    /// <summary>The event screen and the option prefabs the EventManager hands it.</summary>
    private void AddEventScreen(EventManager events)
    {
        var screen = AddScreen<EventUIManager>(PrefabSceneType.Event, SceneLayer.Popup, pause: true);
        Engine.SetField(screen, "eventNameText", Text(screen.gameObject, "EventName"));
        Engine.SetField(screen, "dialogAreaCanvasGroup", Part<CanvasGroup>(screen.gameObject, "DialogArea"));
        Engine.SetField(screen, "effectOptionsAreaCanvasGroup", Part<CanvasGroup>(screen.gameObject, "EffectArea"));
        Engine.SetField(screen, "dialogParent", Child(screen.gameObject, "Dialogs").GetComponent<RectTransform>());
        Engine.SetField(screen, "choiceParent", Child(screen.gameObject, "Choices").GetComponent<RectTransform>());
        Engine.SetField(screen, "effectChoiceParent", Child(screen.gameObject, "EffectChoices").GetComponent<RectTransform>());
        // The Continue child carries the DialogueContinueButton that the test clicks to pass the
        // dialogue line.
        Part<DialogueContinueButton>(screen.gameObject, "Continue");

        var dialog = Template("Dialog").AddComponent<PerDialogUI>();
        dialog.contentText = Text(dialog.gameObject, "Content");
        var option = Template("Option").AddComponent<EventOption>();
        option.choiceText = Text(option.gameObject, "Text");
        var effectOption = Template("EffectOption").AddComponent<EffectOption>();
        effectOption.choiceText = Text(effectOption.gameObject, "Text");
        effectOption.confirmButton = Part<Button>(effectOption.gameObject, "Confirm");
        // The dialogue, option and effect-option templates go to the EventManager, not to the
        // screen.
        Engine.SetField(events, "perDialogUIPrefab", dialog.gameObject);
        Engine.SetField(events, "eventOptionPrefab", option.gameObject);
        Engine.SetField(events, "effectOptionPrefab", effectOption.gameObject);
    }

    /// <summary>
    /// The single option under the parent whose first text equals the given text. LINQ's Single
    /// throws if none or several match.
    /// </summary>
    private static T Option<T>(string parent, string text) where T : Component =>
        Part(PrefabSceneType.Event, parent).GetComponentsInChildren<T>().Single(o => o.GetComponentInChildren<TMP_Text>().text == text);

    [Fact]
    public void AnEventRunsItsDialogueAndChoicesAndAppliesTheChosenOptionsEffects()
    {
        var database = ScriptableObject.CreateInstance<EventDatabase>();
        database.AddEvent(PigeonEvent());
        AddManager<EventManager>("EventManager", m =>
        {
            m.eventDatabase = database;
            AddEventScreen(m);
        });
        AddManager<SceneNaviManager>("SceneNaviManager");
        AddManager<GameProgressManager>("GameProgressManager");
        // 30 fragments, below the locked option's 50.
        ItemManager.Instance.AddItem(Fragment, 30);
        var island = new GameObject("EventFrame");
        // The object stays inactive while its parts are added. By Unity's rules their Awake runs
        // only at SetActive(true), after the draw screen's canvas group has been set.
        island.SetActive(false);
        island.AddComponent<InteractionPoint>();
        var frame = island.AddComponent<EventFrameEquipment>();
        // The island scene's draw screen fades in and rolls the event card once the event screen has loaded.
        var draw = Part<EventDrawUIManager>(island, "EventDraw");
        Engine.SetField(draw, "drawCanvasGroup", draw.gameObject.AddComponent<CanvasGroup>());
        island.SetActive(true);
        int ended = 0;
        System.Action onEnded = () => ended++;
        // Counts event-ended notifications; exactly one is expected.
        EventHandler.EventEndedEvent += onEnded;

        // Interacting with the frame starts the draw and then the event.
        frame.OnInteractionTriggered();
        StepUntil(() => IsOpen(PrefabSceneType.Event) && Part(PrefabSceneType.Event, "Dialogs").GetComponentInChildren<PerDialogUI>() != null);
        Assert.Equal("鸽子的礼物", Part(PrefabSceneType.Event, "EventName").GetComponent<TMP_Text>().text);
        Assert.Equal("一只鸽子落在你面前。", Part(PrefabSceneType.Event, "Dialogs").GetComponentInChildren<TMP_Text>().text);

        Click(Part(PrefabSceneType.Event, "Continue"));
        Engine.Step();
        Click(Option<EventOption>("Choices", "跟上它").gameObject);
        Engine.Step(30);
        var locked = Option<EffectOption>("EffectChoices", "献出碎片");
        // Clicking the locked option and its confirm selects nothing, since 30 fragments is below
        // 50.
        Click(locked.gameObject);
        Click(locked.confirmButton.gameObject);
        Assert.False(locked.IsConditionMet);
        Assert.False(locked.IsSelected);
        Assert.False(locked.GetComponent<CanvasGroup>().interactable);
        var gift = Option<EffectOption>("EffectChoices", "收下礼物");
        Click(gift.gameObject);
        // Confirming the gift applies its effects and runs on to the end node, which closes the
        // screen.
        Click(gift.confirmButton.gameObject);
        StepUntil(() => !IsOpen(PrefabSceneType.Event));
        Engine.Step(30);
        EventHandler.EventEndedEvent -= onEnded;

        Assert.Equal(1, ended);
        Assert.True(frame.IsCompleted);
        // 30 held plus 20 from the gift.
        Assert.Equal(50, ItemManager.Instance.GetItemCount(Fragment));
        Assert.Equal(2, GameProgressManager.Instance.GetCurrentStepCount());
        Assert.Equal(new[] { "新星" }, BlessingManager.Instance.GetPlayerBlessings().Select(b => b.BlessingName));
        Assert.Equal(new[] { "福灵胶" }, CurioManager.Instance.GetPlayerCurios().Select(c => c.CurioName));
        Assert.Empty(Errors);
    }

    // ---- the shop ----

    /// <summary>A shop screen: the product list, the product row template, the info panel and the confirm button.</summary>
    private void AddShopScreen(PrefabSceneType type)
    {
        var shop = AddScreen<ShopUIManager>(type, SceneLayer.Popup, pause: true);
        var row = Template("ProductItem");
        var rowUI = row.AddComponent<ProductItemUI>();
        Engine.SetField(rowUI, "canvasGroup", row.AddComponent<CanvasGroup>());
        Engine.SetField(rowUI, "cantBuyOverlay", Child(row, "SoldOut"));
        Engine.SetField(shop, "productItemPrefab", row);
        Engine.SetField(shop, "productListContainer", Child(shop.gameObject, "Products").transform);
        var info = Child(shop.gameObject, "Introduction");
        Engine.SetField(shop, "introductionDisplay", info);
        Engine.SetField(shop, "tmpText_ProductName", Text(info, "ProductName"));
        var confirm = Part<Button>(shop.gameObject, "Confirm");
        Engine.SetField(shop, "btn_ConfirmSelection", confirm);
        Engine.SetField(shop, "tmpText_ConfirmCost", Text(confirm.gameObject, "Cost"));
    }

    private static void OpenShop(ShopCategory category, PrefabSceneType type)
    {
        var opener = new GameObject(category + "Shop").AddComponent<ShopOpener>();
        opener.shopCategory = category;
        Engine.Step();
        opener.OpenShop();
        StepUntil(() => IsOpen(type));
        Engine.Step(30);
    }

    private static List<ProductItemUI> Rows(PrefabSceneType type) => Part(type, "Products").GetComponentsInChildren<ProductItemUI>().ToList();

    private static ProductItemUI Row(PrefabSceneType type, string name) => Rows(type).Single(r => r.GetProduct().GetProductName() == name);

    private static string Selected(PrefabSceneType type) => Part(type, "Introduction").GetComponentInChildren<TMP_Text>().text;

    private static int Fragments => ItemManager.Instance.GetItemCount(Fragment);

    [Fact]
    public void BuyingABlessingSpendsFragmentsOwnsItAndSellsItOutAndConfirmIsRefusedWhenShort()
    {
        AddManager<ShopManager>("ShopManager");
        AddManager<BlessingShopManager>("BlessingShopManager");
        AddShopScreen(PrefabSceneType.BlessingShop);
        AddEffectScreen<BlsEffectUIManager>(PrefabSceneType.BlsEffect, "cardPrefab", BlessingCardPrefab(), "cardContainer");
        // 100 fragments, exactly the price shown for 彗星.
        ItemManager.Instance.AddItem(Fragment, 100);

        OpenShop(ShopCategory.Blessing, PrefabSceneType.BlessingShop);
        var names = Rows(PrefabSceneType.BlessingShop).Select(r => r.GetProduct().GetProductName()).ToList();
        // The three-star and two-star rows must come first in that order. The two one-star rows
        // are sorted before comparing, so their order is not checked.
        Assert.Equal(new[] { "新星", "彗星", "晨星", "流星" }, names.Take(2).Concat(names.Skip(2).OrderBy(n => n, System.StringComparer.Ordinal)));
        Assert.Equal("新星", Selected(PrefabSceneType.BlessingShop));
        // Confirming the preselected 新星 leaves all 100 fragments, so nothing is bought.
        Click(Part(PrefabSceneType.BlessingShop, "Confirm"));
        Engine.Step();
        Assert.Equal(100, Fragments);

        Click(Row(PrefabSceneType.BlessingShop, "彗星").gameObject);
        // The confirm label shows the selected row's price.
        Assert.Equal("<sprite=0> x 100", Part(PrefabSceneType.BlessingShop, "Confirm").GetComponentInChildren<TMP_Text>().text);
        Click(Part(PrefabSceneType.BlessingShop, "Confirm"));
        Engine.Step();

        // 100 − 100 leaves nothing.
        Assert.Equal(0, Fragments);
        Assert.Equal(new[] { "彗星" }, BlessingManager.Instance.GetPlayerBlessings().Select(b => b.BlessingName));
        // Only the bought row shows its SoldOut overlay.
        Assert.True(Row(PrefabSceneType.BlessingShop, "彗星").transform.Find("SoldOut").gameObject.activeSelf);
        Assert.False(Row(PrefabSceneType.BlessingShop, "流星").transform.Find("SoldOut").gameObject.activeSelf);
        // The purchase shows a blessing card that must be clicked away before the shop is used
        // again.
        ClickAwayCard(PrefabSceneType.BlsEffect);

        // With 0 fragments, buying 流星 is refused and the owned list is unchanged.
        Click(Row(PrefabSceneType.BlessingShop, "流星").gameObject);
        Click(Part(PrefabSceneType.BlessingShop, "Confirm"));
        Engine.Step();
        Assert.Equal(new[] { "彗星" }, BlessingManager.Instance.GetPlayerBlessings().Select(b => b.BlessingName));
        Assert.Empty(Errors);
    }

    [Fact]
    public void TheCurioShopSellsACurioAndTheEnhanceShopEnhancesAnOwnedBlessing()
    {
        AddManager<ShopManager>("ShopManager");
        AddManager<CurioShopManager>("CurioShopManager");
        AddManager<BlessingEnhanceShopManager>("BlessingEnhanceShopManager");
        AddShopScreen(PrefabSceneType.CurioShop);
        AddShopScreen(PrefabSceneType.BlessingEnhanceShop);
        AddEffectScreen<BlsEffectUIManager>(PrefabSceneType.BlsEffect, "cardPrefab", BlessingCardPrefab(), "cardContainer");
        AddEffectScreen<CurioEffectUIManager>(PrefabSceneType.CurioEffect, "cardPrefab", CurioCardPrefab(), "cardContainer");
        // 彗星 is owned so the enhance shop has a blessing to offer.
        BlessingManager.Instance.AddBlessingToPlayer(blessings[1]);
        ItemManager.Instance.AddItem(Fragment, 400);

        OpenShop(ShopCategory.Curio, PrefabSceneType.CurioShop);
        // Only the two positive curios are listed, 福灵胶 first; the negative curio is not sold.
        Assert.Equal(new[] { "福灵胶", "银河棒球棍" }, Rows(PrefabSceneType.CurioShop).Select(r => r.GetProduct().GetProductName()));
        // Confirm buys the preselected first row, 福灵胶, which then shows a curio card.
        Click(Part(PrefabSceneType.CurioShop, "Confirm"));
        ClickAwayCard(PrefabSceneType.CurioEffect);

        OpenShop(ShopCategory.BlessingEnhance, PrefabSceneType.BlessingEnhanceShop);
        // The enhance shop preselects the only owned blessing.
        Assert.Equal("彗星", Selected(PrefabSceneType.BlessingEnhanceShop));
        Click(Part(PrefabSceneType.BlessingEnhanceShop, "Confirm"));
        StepUntil(() => IsOpen(PrefabSceneType.BlsEffect));

        Assert.Equal(new[] { "福灵胶" }, CurioManager.Instance.GetPlayerCurios().Select(c => c.CurioName));
        Assert.True(blessings[1].IsEnhanced);
        // The two purchases total 350 of the 400 fragments.
        Assert.Equal(400 - 250 - 100, Fragments);
        // Once the only owned blessing is enhanced, confirm stays disabled.
        Assert.False(Part(PrefabSceneType.BlessingEnhanceShop, "Confirm").GetComponent<Button>().interactable);
        Assert.Empty(Errors);
    }

    // ---- choose a blessing or a curio ----

    /// <summary>The choice screen: a card group under the screen, and confirm, reset and cancel buttons.</summary>
    private void AddChoiceScreen<TGroup, TCard, TConfirm, TReset, TCancel>(PrefabSceneType type, TCard cardPrefab)
        where TGroup : GenericCardGroupController<TCard> where TCard : MonoBehaviour, ISelectionCard
        where TConfirm : GenericConfirmController where TReset : GenericResetController where TCancel : GenericCancelController
    {
        // The card group sits on a child named Cards. Confirm, Cancel and Reset are button
        // children, each given its controller, and the reset count text is a child named
        // ResetCount.
        GameObject screen = AddScreen(type, SceneLayer.Popup, pause: true);
        Part<TGroup>(screen, "Cards").cardPrefab = cardPrefab;
        var confirm = Part<Button>(screen, "Confirm");
        confirm.gameObject.AddComponent<TConfirm>().confirmButton = confirm;
        var cancel = Part<Button>(screen, "Cancel");
        cancel.gameObject.AddComponent<TCancel>().cancelButton = cancel;
        var reset = Part<Button>(screen, "Reset");
        var resetController = reset.gameObject.AddComponent<TReset>();
        resetController.resetButton = reset;
        resetController.resetButtonText = Text(reset.gameObject, "ResetCount");
    }

    private static List<GameObject> Cards(PrefabSceneType type) =>
        Part(type, "Cards").GetComponentsInChildren<ISelectionCard>().Select(c => c.GetGameObject()).ToList();

    [Fact]
    public void ABlessingIsChosenByClickingACardThenConfirmAfterOneLimitedReset()
    {
        AddManager<ChooseBlsManager>("ChooseBlsManager");
        AddChoiceScreen<BlessingCardGroupController, BlessingCard, BlessingConfirmController, BlessingResetController, BlessingCancelController>(PrefabSceneType.ChooseBlessing, BlessingCardPrefab());

        // Queues a random choice of 3 blessings from the four this class made.
        ChooseBlsManager.QueueRandomChoose(3);
        StepUntil(() => IsOpen(PrefabSceneType.ChooseBlessing));
        Engine.Step(30);
        var offered = Names(Part(PrefabSceneType.ChooseBlessing, "Cards"));
        Assert.Equal(3, offered.Distinct().Count());

        // Confirm with no card selected is refused and the screen stays open.
        Click(Part(PrefabSceneType.ChooseBlessing, "Confirm"));
        Engine.Step(30);
        Assert.True(IsOpen(PrefabSceneType.ChooseBlessing), "confirm with nothing chosen is refused");

        var firstCards = Cards(PrefabSceneType.ChooseBlessing);
        // One reset replaces all three cards. Unity's == reports the destroyed old cards as null,
        // and the counter reads 0/1.
        Click(Part(PrefabSceneType.ChooseBlessing, "Reset"));
        Engine.Step(2);
        var rerolledCards = Cards(PrefabSceneType.ChooseBlessing);
        Assert.Equal(3, rerolledCards.Count);
        Assert.All(firstCards, c => Assert.True(c == null, "the first cards are cleared"));
        Assert.Equal("0/1", Part(PrefabSceneType.ChooseBlessing, "Reset").GetComponentInChildren<TMP_Text>().text);
        // A second reset is refused: the same card objects remain.
        Click(Part(PrefabSceneType.ChooseBlessing, "Reset"));
        Engine.Step(2);
        Assert.Equal(rerolledCards, Cards(PrefabSceneType.ChooseBlessing));
        var rerolled = Names(Part(PrefabSceneType.ChooseBlessing, "Cards"));

        // The second rerolled card is chosen, and exactly that blessing is then owned.
        var chosen = Cards(PrefabSceneType.ChooseBlessing)[1];
        Click(chosen);
        Click(Part(PrefabSceneType.ChooseBlessing, "Confirm"));
        StepUntil(() => !IsOpen(PrefabSceneType.ChooseBlessing));
        StepUntil(() => !EventQueueManager.Instance.IsProcessing());

        Assert.Equal(new[] { rerolled[1] }, BlessingManager.Instance.GetPlayerBlessings().Select(b => b.BlessingName));
        Assert.False(ChooseBlsManager.Instance.IsChoosingActive());
        Assert.Empty(Errors);
    }

    [Fact]
    public void ACurioIsChosenFromTheCurioChoiceScreen()
    {
        AddManager<ChooseCurioManager>("ChooseCurioManager");
        AddChoiceScreen<CurioCardGroupController, CurioCard, CurioConfirmController, CurioResetController, CurioCancelController>(PrefabSceneType.ChooseCurio, CurioCardPrefab());

        // Queues a choice of 2 positive curios. Both positive curios are offered in any order, and
        // the negative one never is.
        ChooseCurioManager.QueueTypeChoose(2, CurioType.Positive);
        StepUntil(() => IsOpen(PrefabSceneType.ChooseCurio));
        Engine.Step(30);
        var offered = Names(Part(PrefabSceneType.ChooseCurio, "Cards"));
        Click(Cards(PrefabSceneType.ChooseCurio)[0]);
        Click(Part(PrefabSceneType.ChooseCurio, "Confirm"));
        StepUntil(() => !IsOpen(PrefabSceneType.ChooseCurio));

        // Ordering by whether the name is 福灵胶 puts it last, so the check ignores the offered
        // order.
        Assert.Equal(new[] { "银河棒球棍", "福灵胶" }, offered.OrderBy(n => n == "福灵胶"));
        Assert.Equal(new[] { offered[0] }, CurioManager.Instance.GetPlayerCurios().Select(c => c.CurioName));
        Assert.Empty(Errors);
    }

    [Fact]
    public void AChoiceWithNothingToOfferIsCancelledAndTheQueueGoesOn()
    {
        AddManager<ChooseBlsManager>("ChooseBlsManager");
        AddChoiceScreen<BlessingCardGroupController, BlessingCard, BlessingConfirmController, BlessingResetController, BlessingCancelController>(PrefabSceneType.ChooseBlessing, BlessingCardPrefab());
        AddEffectScreen<ItemEffectUIManager>(PrefabSceneType.ItemEffect, "itemCardPrefab", ItemCardPrefab(), "itemCardTransform");
        // The only three-star blessing is owned, so a three-star choice has nothing to offer.
        BlessingManager.Instance.AddBlessingToPlayer(blessings[2]);

        // The elite victory's reward, with every three-star blessing owned.
        ChooseBlsManager.QueueRarityChoose(3, BlsRarity.ThreeStar, 1, false);
        // The fragment reward is queued behind the choice. Its card must not show until the choice
        // is cancelled.
        ItemManager.Instance.AddBattleFragmentReward(AttributeManager.Instance.GetIntAttribute("BattleCosmicFragmentReward_Elite"));
        StepUntil(() => IsOpen(PrefabSceneType.ChooseBlessing));
        Engine.Step(30);
        // The choice screen opens with no cards, and the item card waits behind it.
        Assert.Empty(Cards(PrefabSceneType.ChooseBlessing));
        Assert.False(IsOpen(PrefabSceneType.ItemEffect));
        Click(Part(PrefabSceneType.ChooseBlessing, "Cancel"));
        // Cancelling ends the choice and the queue moves on to the item card.
        StepUntil(() => IsOpen(PrefabSceneType.ItemEffect));

        Assert.False(IsOpen(PrefabSceneType.ChooseBlessing));
        Assert.False(ChooseBlsManager.Instance.IsChoosingActive());
        Assert.Equal(new[] { "新星" }, BlessingManager.Instance.GetPlayerBlessings().Select(b => b.BlessingName));
        Assert.Empty(Errors);
    }

    // ---- gain, loss and enhance cards ----

    [Fact]
    public void GainLossAndEnhanceCardsShowInQueueOrderAndEachClickClosesOne()
    {
        AddEffectScreen<ItemEffectUIManager>(PrefabSceneType.ItemEffect, "itemCardPrefab", ItemCardPrefab(), "itemCardTransform");
        AddEffectScreen<BlsEffectUIManager>(PrefabSceneType.BlsEffect, "cardPrefab", BlessingCardPrefab(), "cardContainer");
        AddEffectScreen<CurioEffectUIManager>(PrefabSceneType.CurioEffect, "cardPrefab", CurioCardPrefab(), "cardContainer");
        bool curioLossClosed = false;
        var curioLoss = new CurioEffectEvent(new List<CurioSO> { curios[2] }, isLoss: true);
        // Set when the loss event completes. The loop checks that this happens only after its card
        // is clicked away.
        curioLoss.OnCompleted += () => curioLossClosed = true;

        // Four cards queue in this order: item gain, blessing gain, the curio loss enqueued
        // directly, and a unified enhancement.
        ItemManager.Instance.AddItem(Fragment, 30, showAnimation: true);
        BlessingManager.Instance.AddBlessingToPlayer(blessings[0], showAnimation: true);
        EventQueueManager.Instance.EnqueueEvent(curioLoss);
        BlessingManager.Instance.EnhanceBlessingsForPlayer(new List<BlessingSO> { blessings[0] }, BlessingEffectEvent.EffectMode.Unified);

        var shown = new List<(string title, string card)>();
        // The screen expected at each step, and the name of the card text to read on it.
        foreach (var (type, card) in new[] { (PrefabSceneType.ItemEffect, "Count"), (PrefabSceneType.BlsEffect, "Name"), (PrefabSceneType.CurioEffect, "Name"), (PrefabSceneType.BlsEffect, "Name") })
        {
            StepUntil(() => IsOpen(type));
            Engine.Step(30);
            var screen = Loaded(type);
            // Records the title and the first text in Cards with the given name, then clicks the
            // screen root to close it.
            shown.Add((screen.transform.Find("Title").GetComponent<TMP_Text>().text, screen.transform.Find("Cards").GetComponentsInChildren<TMP_Text>().First(t => t.name == card).text));
            Assert.False(curioLossClosed && type == PrefabSceneType.CurioEffect, "the loss event completes only when its card is clicked away");
            Click(screen);
            StepUntil(() => !IsOpen(type));
        }
        StepUntil(() => !EventQueueManager.Instance.IsProcessing());

        Assert.Equal(new[] { ("获得物品", "30"), ("获得祝福", "流星"), ("失去奇物", "破碎的镜子"), ("强化祝福", "流星") }, shown);
        Assert.True(curioLossClosed);
        Assert.True(blessings[0].IsEnhanced);
        // The 30 fragments are added once, even though their gain also showed a card.
        Assert.Equal(30, ItemManager.Instance.GetItemCount(Fragment));
        Assert.Empty(Errors);
    }

    // ---- the owned buffs ----

    /// <summary>One tab of the buffs screen: its toggle and its content panel.</summary>
    private static TabConfig Tab(GameObject screen, GenreBuffTabType type) => new TabConfig
    {
        tabType = type,
        toggle = Part<ImageToggle>(screen, type + "Tab"),
        contentPanel = Child(screen, type + "Panel"),
    };

    /// <summary>The list manager on a tab's panel, with the card template and the list content.</summary>
    private static T ListOn<T>(TabConfig tab, string cardField, Component cardPrefab) where T : Component
    {
        // The list manager sits on the tab's panel, and its card template and Content child are
        // set by reflection.
        var list = tab.contentPanel.AddComponent<T>();
        Engine.SetField(list, cardField, cardPrefab.gameObject);
        Engine.SetField(list, "contentContainer", Child(tab.contentPanel, "Content").GetComponent<RectTransform>());
        return list;
    }

    [Fact]
    public void TheBuffTabsListTheOwnedBlessingsAndCurios()
    {
        var screen = AddScreen<GenreBuffUIManager>(PrefabSceneType.GenreBuff, SceneLayer.Popup, pause: true);
        var tabs = new[] { GenreBuffTabType.Navigation, GenreBuffTabType.Blessing, GenreBuffTabType.Curio }.Select(t => Tab(screen.gameObject, t)).ToArray();
        Engine.SetField(screen, "tabConfigs", tabs);
        Engine.SetField(screen, "blessingUIManager", ListOn<GenreBuffBlessingUIManager>(tabs[1], "blessingCardPrefab", BlessingCardPrefab()));
        Engine.SetField(screen, "curioUIManager", ListOn<GenreBuffCurioUIManager>(tabs[2], "curioCardPrefab", CurioCardPrefab()));
        // 流星 and 新星 are owned and 流星 is enhanced, all with effect mode None.
        BlessingManager.Instance.AddBlessingsToPlayer(new List<BlessingSO> { blessings[0], blessings[2] }, BlessingEffectEvent.EffectMode.None);
        BlessingManager.Instance.EnhanceBlessingsForPlayer(new List<BlessingSO> { blessings[0] }, BlessingEffectEvent.EffectMode.None);
        // Curios are added negative first, yet the tab is expected to list 银河棒球棍 before 破碎的镜子.
        CurioManager.Instance.AddCuriosToPlayer(new List<CurioSO> { curios[2], curios[0] }, CurioEffectEvent.EffectMode.None);

        SceneLayerManager.Instance.OpenScene(PrefabSceneType.GenreBuff);
        StepUntil(() => IsOpen(PrefabSceneType.GenreBuff));
        Engine.Step(30);
        Click(Part(PrefabSceneType.GenreBuff, "BlessingTab"));
        Engine.Step(10);
        var blessingPanel = Part(PrefabSceneType.GenreBuff, "BlessingPanel");
        var listedBlessings = blessingPanel.GetComponentsInChildren<BlessingCard>().Select(c => (c.blsName.text, c.blsDescription.text)).ToList();

        Click(Part(PrefabSceneType.GenreBuff, "CurioTab"));
        Engine.Step(10);

        // 新星 is listed before 流星. The enhanced 流星 shows its 20% description, and each percentage
        // is wrapped in a color tag.
        Assert.Equal(new[] { ("新星", "新星：攻击力提高<color=#A87638>10%</color>"), ("流星", "流星：攻击力提高<color=#A87638>20%</color>") }, listedBlessings);
        Assert.Equal(GenreBuffTabType.Curio, Loaded(PrefabSceneType.GenreBuff).GetComponent<GenreBuffUIManager>().GetCurrentSelectedTab());
        // Switching to the curio tab hides the blessing panel.
        Assert.False(blessingPanel.activeSelf);
        Assert.Equal(new[] { "银河棒球棍", "破碎的镜子" }, Names(Part(PrefabSceneType.GenreBuff, "CurioPanel")));
        Assert.Empty(Errors);
    }
}
