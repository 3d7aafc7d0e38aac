/*
 * Builds a small battle world and drives it frame by frame through Engine to check the island
 * battle and what perks change in it. The constructor fills the lawn grid, the plant, zombie and
 * pea assets, and prefabs for the plant, zombie, pea, roamer and seed card. It then registers
 * those prefabs as pools in the persistent managers, adds the battle and fail screens, and
 * registers the cell and lawn scenes. xUnit creates a fresh instance for each test, so a test may
 * change an asset such as pea or zombie without affecting the others. Most tests follow one path:
 * StartIslandBattle, then DealSeedCard, ClickCard and ClickCell to plant, then assertions, ending
 * with an empty Errors list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Spine.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The battle island, the fight on the lawn, moving planted plants, and what
/// blessings, curios and paths change in battle.
/// </summary>
public class BattleTests : GameTest
{
    /// <summary>
    /// Registered in the constructor so that each build of a scene with this name runs BuildLawn.
    /// </summary>
    private const string LawnScene = "Scene_BG";
    /// <summary>
    /// These four names are the keys of the pool map built in the constructor and are also stored
    /// as pool names in the assets. Spawns from those assets therefore come from these pools, and
    /// the spawned objects are found later by their "(Clone)" names.
    /// </summary>
    private const string PeaPool = "Pool_Peashooter";
    private const string ZombiePool = "Pool_Zombie";
    private const string BulletPool = "Pool_Pea";
    private const string RoamerPool = "Pool_Roamer";

    /// <summary>
    /// Filled in BuildAssets as a 3-row by 5-column grid. Both ClickCell and the position
    /// assertions read cell positions from it.
    /// </summary>
    private readonly PVZSceneConfig lawn = ScriptableObject.CreateInstance<PVZSceneConfig>();
    private readonly PlantSO peashooter = ScriptableObject.CreateInstance<PlantSO>();
    private readonly ZombieSO zombie = ScriptableObject.CreateInstance<ZombieSO>();
    /// <summary>
    /// One Foe battle with one fixed-position entity and a single wave of one zombie with no
    /// completion delay. It is the only battle config in the spawn setup, so each island battle
    /// here has exactly one zombie unless a difficulty adds more.
    /// </summary>
    private readonly NaviTypeBattleConfig foeBattle = new NaviTypeBattleConfig
    {
        naviType = SceneNaviType.Foe,
        worldEntityCount = 1,
        randomPosition = false,
        battleType = BattleType.Normal,
        waveConfigs = new List<BattleWaveConfig> { new BattleWaveConfig { waveIndex = 0, zombieCount = 1, waveCompleteDelay = 0f } },
    };
    /// <summary>
    /// The cell that EnterBattleArea enters. It only gets its Foe navi data in
    /// BuildPersistentObjects, so the constructor must run that before any test uses it.
    /// </summary>
    private readonly SceneNaviGridCell foeCell = new SceneNaviGridCell(1, 0);
    private readonly BulletSO pea = ScriptableObject.CreateInstance<BulletSO>();
    /// <summary>
    /// Kept as fields because DealSeedCard instantiates a card per call and one test edits the
    /// roamer prefab before spawners copy it.
    /// </summary>
    private readonly GameObject seedCardPrefab;
    private readonly GameObject roamerPrefab;
    /// <summary>
    /// Set in BuildPersistentObjects; the tests compare the roamer's x to this player's position.
    /// </summary>
    private PlayerMovement player;

    /// <summary>
    /// The order matters. Boot comes first, the assets are filled before the prefabs and managers
    /// that reference them, and the scenes are registered last.
    /// </summary>
    public BattleTests()
    {
        Boot();
        // The plant and zombie prefabs hold references to peashooter and zombie, and the plant
        // database adds peashooter, so these assets are filled here first.
        BuildAssets();
        GameObject plantPrefab = PlantPrefab();
        GameObject zombiePrefab = ZombiePrefab();
        GameObject bulletPrefab = BulletPrefab();
        roamerPrefab = RoamerPrefab();
        seedCardPrefab = SeedCardPrefab();
        // BuildPersistentObjects also reads the roamer prefab back out of this map to take its
        // entity config for the spawn setup.
        BuildPersistentObjects(new Dictionary<string, GameObject>
        {
            [PeaPool] = plantPrefab,
            [ZombiePool] = zombiePrefab,
            [BulletPool] = bulletPrefab,
            [RoamerPool] = roamerPrefab,
        });
        // The battle screen is found later as "BattleSceneScreen(Clone)", and its absence after a
        // battle shows it was closed. BattleFail is a popup with no transition, and the defeat
        // test waits for it.
        AddScreen(PrefabSceneType.BattleScene, SceneLayer.Battle, overlay: false);
        AddScreen(PrefabSceneType.BattleFail, SceneLayer.Popup, overlay: false, transition: false);
        // The cell scene gets an empty builder: the roamer that appears there comes from the spawn
        // setup, not the scene.
        Engine.RegisterScene(CellScene, scene => { });
        Engine.RegisterScene(LawnScene, scene => BuildLawn());
    }

    // ---- what the assets hold ----

    private void BuildAssets()
    {
        // Rows sit at y = -2, 0 and 2, and zombies enter each row at x = 8.
        for (int row = 0; row < 3; row++)
        {
            lawn.rows.Add(new PVZSceneConfig.RowInfo { name = "Row" + row, y = -2f + row * 2f, zombieSpawnX = 8f });
        }
        // Columns sit at x = -6, -4, -2, 0 and 2. The cell size below matches this 2-unit spacing.
        for (int col = 0; col < 5; col++)
        {
            lawn.columns.Add(new PVZSceneConfig.ColumnInfo { name = "Col" + col, x = -6f + col * 2f });
        }
        lawn.cellSize = new Vector2(2f, 2f);
        // Placed far off the grid, so no click made by ClickCell can land in this rect.
        lawn.cancelRect = new Rect(-100f, -100f, 1f, 1f);

        peashooter.ID = 1;
        peashooter.Name = "Peashooter";
        peashooter.ChineseName = "豌豆射手";
        peashooter.PoolName = PeaPool;
        // A 1-second attack interval with attack 20 takes the 100-health zombie to 80 with the
        // first pea and kills it with the fifth. The plant's own health is 300.
        peashooter.PlantAttributes = new PlantAttributes
        {
            isAttack = true,
            attackMode = AttackMode.Interval,
            baseAttackDuration = 1f,
            cooldownTime = 0f,
            entityAttributes = new EntityAttributes { baseHealth = 300, baseAttack = 20, baseSpeed = 1f },
        };

        zombie.ID = 1;
        zombie.Name = "Zombie";
        zombie.ChineseName = "普通僵尸";
        zombie.PoolName = ZombiePool;
        // 100 health puts the skin switch at 50, so the third pea, which brings it to 40, is the
        // first hit that shows the one-armed skin.
        zombie.ZombieAttributes = new ZombieAttributes
        {
            isBitingZombie = true,
            entityAttributes = new EntityAttributes { baseHealth = 100, baseAttack = 10, baseSpeed = 1f },
        };
    }

    private GameObject PlantPrefab()
    {
        // Speed 10 with a 5-second lifetime lets a pea cover 50 units, far more than the 14 units
        // from column 0 at x = -6 to the spawn line at x = 8. The sound list is given as an empty
        // list rather than left unset.
        pea.attributes = new BulletAttributes { bulletName = "Pea", speed = 10f, poolName = BulletPool, lifetime = 5f, explosionSoundNames = new List<string>() };

        GameObject go = Template("Peashooter", "Plant");
        go.AddComponent<BoxCollider2D>().isTrigger = true;
        var animator = go.AddComponent<Animator>();
        // The attack clip fires the pea from the first launch point.
        Engine.AddAnimationEvent(animator, "Attack", "LaunchFromPoint", 0);
        go.AddComponent<SkeletonMecanim>();
        var launcher = go.AddComponent<SpineProjectileLauncher>();
        launcher.launchPoints.Add(new LaunchPoint { name = "Mouth", bulletData = pea });
        var plant = go.AddComponent<Plant>();
        // The plant's data and faction are private, so SetField writes them directly.
        Engine.SetField(plant, "plantData", peashooter);
        Engine.SetField(plant, "currentFaction", Faction.Plant);
        plant.spriteRendererGroup = go.GetComponent<SpriteRendererGroup>();
        // The launcher and the plant refer to each other: the plant is set on the launcher after
        // both components exist.
        launcher.plant = plant;
        launcher.currentFaction = Faction.Plant;
        return go;
    }

    private GameObject ZombiePrefab()
    {
        GameObject go = Template("Zombie", "Zombie");
        // The tag is set again on the object itself, besides the value given to Template.
        go.tag = "Zombie";
        go.AddComponent<BoxCollider2D>().isTrigger = true;
        var animator = go.AddComponent<Animator>();
        // The animator declares only the Walk and Attack bool parameters.
        Engine.SetAnimatorParameters(animator,
            new AnimatorControllerParameter { name = "Walk", type = AnimatorControllerParameterType.Bool },
            new AnimatorControllerParameter { name = "Attack", type = AnimatorControllerParameterType.Bool });
        // The exported skeleton has an intact and a one-armed skin; below half health it loses the arm.
        var skeleton = ScriptableObject.CreateInstance<SkeletonDataAsset>();
        // The skeleton carries both skin names, so the health skin configs below can switch to
        // either one.
        Engine.SetSkins(skeleton, "完好", "断臂");
        Engine.SetField(go.AddComponent<SkeletonMecanim>(), "skeletonDataAsset", skeleton);
        var skins = ScriptableObject.CreateInstance<HealthSkinConfigSO>();
        // The two ranges meet at 0.5. At 80 of 100 health (0.8) the intact skin stays; at 40 (0.4)
        // the second entry applies.
        skins.configs.Add(new HealthSkinConfig { minHealthPercent = 0.5f, maxHealthPercent = 1f, skinNames = new List<string> { "完好" } });
        skins.configs.Add(new HealthSkinConfig { minHealthPercent = 0f, maxHealthPercent = 0.5f, skinNames = new List<string> { "断臂" } });
        Engine.SetField(go.AddComponent<HealthSkinController>(), "configSO", skins);
        var body = go.AddComponent<Zombie>();
        Engine.SetField(body, "zombieData", zombie);
        Engine.SetField(body, "currentFaction", Faction.Zombie);
        // The zombie's animator list is a private field and gets the single animator added above.
        Engine.SetField(body, "_animators", new[] { animator });
        body.spriteRendererGroup = go.GetComponent<SpriteRendererGroup>();
        return go;
    }

    private GameObject BulletPrefab()
    {
        GameObject go = Template("Pea");
        // The pea uses a circle collider of radius 0.3 to detect hits.
        go.AddComponent<CircleCollider2D>().radius = 0.3f;
        go.AddComponent<Bullet>();
        return go;
    }

    private GameObject RoamerPrefab()
    {
        // Each call creates a new config. Spawners and the spawn setup read it back through
        // GetConfig on the prefab's WorldEntity_G.
        var config = ScriptableObject.CreateInstance<WorldEntitySO>();
        config.poolName = RoamerPool;
        config.entityType = WorldEntityType_G.Hostile;

        GameObject go = Template("Roamer", "Enemy");
        go.AddComponent<BoxCollider2D>();
        var roamer = go.AddComponent<WorldEntity_G>();
        Engine.SetField(roamer, "entityConfig", config);
        return go;
    }

    private GameObject SeedCardPrefab()
    {
        // Each card image and the uses text come from named children that Part and Text add to the
        // card object.
        GameObject go = Template("SeedCard");
        var card = go.AddComponent<SeedCard>();
        card.cardBGImage = Part<Image>(go, "BG");
        card.cooldownFillImage = Part<Image>(go, "CooldownFill");
        card.isSelectedImage = Part<Image>(go, "Selected");
        card.hoverHighlightImage = Part<Image>(go, "Hover");
        card.coolingOverlayImage = Part<Image>(go, "CoolingOverlay");
        card.cantUseImage = Part<Image>(go, "CantUse");
        card.remainingUsageTimesText = Text(go, "Uses");
        return go;
    }

    // ---- what the scenes hold ----

    private void BuildPersistentObjects(Dictionary<string, GameObject> pools)
    {
        // One pool configuration asset holds one entry per pair in the map. The PoolInitializer
        // below is given that asset.
        var poolConfig = ScriptableObject.CreateInstance<PoolConfigurationAsset>();
        foreach (var pair in pools)
        {
            poolConfig.poolConfigs.Add(new PoolConfigurationAsset.PoolConfigData { poolName = pair.Key, prefab = pair.Value });
        }
        // Each Persistent call adds a named object with the given component. Its optional lambda
        // receives that component and sets its fields, some of them private through SetField.
        Persistent<PoolManager>("PoolManager");
        Persistent<PoolInitializer>("PoolInitializer", p => Engine.SetField(p, "configAssets", new List<PoolConfigurationAsset> { poolConfig }));
        Persistent<TimerManager>("TimerManager");
        Persistent<EntityManager>("EntityManager");
        Persistent<BulletManager>("BulletManager");
        Persistent<AudioManager>("AudioManager");
        Persistent<AttributeManager>("AttributeManager");
        AddItemManager();
        Persistent<GlobalPlantDataManager>("GlobalPlantDataManager");
        // The database holds only the peashooter, the one plant that cards and planting use here.
        var database = ScriptableObject.CreateInstance<PlantDatabase>();
        database.plants.Add(peashooter);
        Persistent<PlantManager>("PlantManager", m => m.plantDatabase = database);
        Persistent<GameProgressManager>("GameProgressManager");
        Persistent<BattleManager>("BattleManager");
        Persistent<BattleModifierSystem>("BattleModifierSystem");

        // Roamers spawn only in Foe cells, each roamer's battle draws from a single zombie with
        // weight 1, and foeBattle is the only battle config.
        var spawns = ScriptableObject.CreateInstance<WorldZombieSpawnConfig>();
        spawns.spawnConfigs.Add(new GridTypeZombieSpawnInfo
        {
            worldEntityConfig = pools[RoamerPool].GetComponent<WorldEntity_G>().GetConfig(),
            spawnInNaviTypes = new List<SceneNaviType> { SceneNaviType.Foe },
            zombieSpawns = new List<ZombieSpawnWeight> { new ZombieSpawnWeight { zombieSO = zombie, weight = 1f } },
            naviTypeBattleConfigs = new List<NaviTypeBattleConfig> { foeBattle },
        });
        // The spawn setup reaches SceneNaviManager only through this world config.
        var world = ScriptableObject.CreateInstance<SceneNaviWorldConfig>();
        world.zombieSpawnConfig = spawns;
        Persistent<SceneNaviManager>("SceneNaviManager", m => m.worldConfig = world);
        // The battle takes its name from this data: the start test expects the BattleConfig's
        // battleName to equal naviName.
        var naviData = ScriptableObject.CreateInstance<SceneNaviData>();
        naviData.naviName = "荒野";
        naviData.sceneType = SceneNaviType.Foe;
        foeCell.sceneNaviData = naviData;

        // The player is put on the "Player" layer and given a trigger collider, so walking into
        // the roamer can be detected.
        player = Persistent<PlayerMovement>("Player", p =>
        {
            p.gameObject.layer = LayerMask.NameToLayer("Player");
            p.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
        });
        // The camera follows the player. ClickCell relies on Camera.main when it converts lawn
        // positions to screen pixels.
        CameraFollowPlayer.Instance.target = player.transform;
        // Added after the player and the navi manager, which it works with when entering a cell.
        Persistent<WorldBattleController>("WorldBattleController");
    }

    /// <summary>
    /// Runs on each lawn build. It adds a planting manager on the lawn grid with two child sprite
    /// renderers for the held plant and its preview, and a battle zone detector.
    /// </summary>
    private void BuildLawn()
    {
        var planting = new GameObject("PlantingManager").AddComponent<PlantingManager>();
        planting.sceneConfig = lawn;
        planting.plantOnMouseDisplay = new GameObject("PlantOnMouse").AddComponent<SpriteRenderer>();
        planting.plantPreviewRenderer = new GameObject("PlantPreview").AddComponent<SpriteRenderer>();
        planting.plantOnMouseDisplay.transform.SetParent(planting.transform, false);
        planting.plantPreviewRenderer.transform.SetParent(planting.transform, false);
        new GameObject("BattleZoneDetector").AddComponent<BattleZoneDetector>();
    }

    // ---- the battle ----

    private GameObject EnterIslandAndMeetRoamer()
    {
        // Starts entering foeCell as a coroutine, then steps for up to 1200 frames until the cell
        // scene is active and a roamer has spawned.
        WorldBattleController.Instance.StartCoroutine(WorldBattleController.Instance.EnterBattleArea(foeCell));
        StepUntil(() => SceneManager.GetActiveScene().name == CellScene && GameObject.Find("Roamer(Clone)") != null, 1200);
        return GameObject.Find("Roamer(Clone)");
    }

    /// <summary>Enters the island, walks into the roaming zombie and waits for the first wave on the lawn.</summary>
    private Zombie StartIslandBattle()
    {
        EnterIslandAndMeetRoamer();
        // Holding D walks the player right into the roamer. The key is released once the battle is
        // active, or after 600 frames, and the wave then has up to 1200 frames to spawn its
        // zombie.
        Engine.SetKey(KeyCode.D, true);
        StepUntil(() => BattleManager.Instance.IsBattleActive(), 600);
        Engine.SetKey(KeyCode.D, false);
        StepUntil(() => GameObject.Find("Zombie(Clone)") != null, 1200);
        return GameObject.Find("Zombie(Clone)").GetComponent<Zombie>();
    }

    /// <summary>Builds a seed card in the battle screen as SeedBankUI does (it builds cards only during a run).</summary>
    private SeedCard DealSeedCard()
    {
        // The card is parented under the battle screen, so it must be dealt after
        // StartIslandBattle. It waits until Init's cooldown has ended so the card can be selected.
        GameObject screen = GameObject.Find("BattleSceneScreen(Clone)");
        var card = UnityEngine.Object.Instantiate(seedCardPrefab, screen.transform).GetComponent<SeedCard>();
        card.Init(peashooter);
        StepUntil(() => !card.IsCoolingDown);
        return card;
    }

    /// <summary>
    /// Converts a lawn cell to a screen pixel for an orthographic camera and clicks there. Pixels
    /// per unit are pixelHeight / (2 × orthographicSize); for example, a height of 600 and a size
    /// of 5 give 60. A cell 6 units left of the camera on an 800-pixel-wide screen then lands at
    /// 400 - 360 = 40.
    /// </summary>
    private void ClickCell(int row, int column)
    {
        Vector2 world = lawn.GetCellPosition(row, column);
        Camera camera = Camera.main;
        float unit = camera.pixelHeight / (2f * camera.orthographicSize);
        Vector3 eye = camera.transform.position;
        Engine.SetMousePosition(new Vector3((world.x - eye.x) * unit + camera.pixelWidth / 2f, (world.y - eye.y) * unit + camera.pixelHeight / 2f, 0f));
        // Move, press and release each get their own frame, so the press and release happen on
        // separate frames.
        Engine.Step();
        Engine.SetMouseButton(0, true);
        Engine.Step();
        Engine.SetMouseButton(0, false);
        Engine.Step();
    }

    /// <summary>
    /// Selects a card by calling its pointer-up handler directly with the current event system
    /// instead of clicking its screen position.
    /// </summary>
    private static void ClickCard(SeedCard card) => card.OnPointerUp(new PointerEventData(EventSystem.current));

    [Fact]
    public void WalkingIntoARoamingZombieStartsTheBattle()
    {
        var started = new List<BattleConfig>();
        Action<BattleConfig> onStart = started.Add;
        // The start event is static, so the handler is removed once the battle has started, so it
        // does not keep adding to this test's list later.
        BattleEventHandler.OnBattleStart += onStart;
        GameObject roamer = EnterIslandAndMeetRoamer();
        // After 120 frames of standing still, no battle has started and the roamer is still more
        // than 4 units to the player's right, so contact is what starts the battle.
        Engine.Step(120);
        Assert.False(BattleManager.Instance.IsBattleActive());
        Assert.True(roamer.transform.position.x > player.transform.position.x + 4f);

        Engine.SetKey(KeyCode.D, true);
        StepUntil(() => BattleManager.Instance.IsBattleActive(), 600);
        Engine.SetKey(KeyCode.D, false);
        StepUntil(() => started.Count > 0, 1200);
        BattleEventHandler.OnBattleStart -= onStart;

        // The roamer is deactivated once its battle has begun.
        Assert.False(roamer.activeSelf);
        Assert.Equal("荒野", started[0].battleName);
        Assert.Equal(BattleType.Normal, started[0].battleType);
        Assert.Empty(Errors);
    }

    [Fact]
    public void SpawnedRoamersFaceTheWayTheirSpawnersGive()
    {
        // The roamer's art faces right at rest; on its own it starts out facing left.
        Engine.SetField(roamerPrefab.GetComponent<WorldEntity_G>(), "initialDirection", EntityDirection_G.Left);
        // A right-facing spawner is placed at x = -3 and a left-facing one at x = 3, so each
        // spawned roamer can be told apart by the sign of its x position.
        foreach (var (direction, x) in new[] { (EntityDirection_G.Right, -3f), (EntityDirection_G.Left, 3f) })
        {
            var spawner = new GameObject("Spawner").AddComponent<WorldEntitySpawner_G>();
            spawner.transform.position = new Vector3(x, 10f, 0f);
            Engine.SetField(spawner, "entityConfig", roamerPrefab.GetComponent<WorldEntity_G>().GetConfig());
            Engine.SetField(spawner, "initialDirection", direction);
        }
        // Five frames are enough for both spawners to create their roamers.
        Engine.Step(5);

        WorldEntity_G[] roamers = UnityEngine.Object.FindObjectsOfType<WorldEntity_G>();
        // The right-facing roamer keeps a y rotation of 0 and the left-facing one is turned 180,
        // compared to 3 decimal places.
        Assert.Equal(0f, roamers.Single(r => r.transform.position.x < 0f).transform.localEulerAngles.y, 3);
        Assert.Equal(180f, roamers.Single(r => r.transform.position.x > 0f).transform.localEulerAngles.y, 3);
        Assert.Empty(Errors);
    }

    [Fact]
    public void APlantedPeashooterShootsTheWaveDownAndVictoryQueuesTheReward()
    {
        // Added before the battle so the victory reward can open blessing choosing.
        Persistent<ChooseBlsManager>("ChooseBlsManager");
        var logged = new List<string>();
        // Every log message is collected so the test can check that no missing-skin message was
        // logged while skins switched.
        Action<string, LogType> onLog = (message, type) => logged.Add(message);
        Engine.LogReceived += onLog;
        Zombie walker = StartIslandBattle();
        SeedCard card = DealSeedCard();

        ClickCard(card);
        Assert.True(card.IsCardSelected);
        // Planting in column 0 of the walker's row puts the peashooter in the zombie's lane.
        ClickCell(walker.GridRow, 0);

        GameObject planted = PlantingManager.Instance.GetPlantAtCell(walker.GridRow, 0);
        Assert.Equal(peashooter, planted.GetComponent<Plant>().PlantData);
        Assert.Equal(lawn.GetCellPosition(walker.GridRow, 0), (Vector2)planted.transform.position);
        // One planting uses up one of the card's two uses. Placing the plant also clears the
        // card's selection.
        Assert.Equal("剩余 1/2", card.remainingUsageTimesText.text);
        Assert.False(card.IsCardSelected);

        Spine.Skeleton skeleton = walker.GetComponent<SkeletonMecanim>().Skeleton;
        // The first hit takes 100 to 80 (0.8 of full health), still in the intact skin's range.
        StepUntil(() => walker.CurrentHealth < 100, 300);
        Assert.Equal(80, walker.CurrentHealth);
        Assert.Equal("完好", skeleton.Skin.Name);
        // The next state below 50 is 40 after the third pea, and the one-armed skin applies.
        StepUntil(() => walker.CurrentHealth < 50, 300);
        Assert.Equal("断臂", skeleton.Skin.Name);
        StepUntil(() => walker.IsDead, 900);
        // Victory ends the battle and returns to the cell scene. The extra 30 frames let the
        // reward be queued before it is checked.
        StepUntil(() => !BattleManager.Instance.IsBattleActive() && SceneManager.GetActiveScene().name == CellScene, 900);
        Engine.Step(30);
        Engine.LogReceived -= onLog;

        Assert.Null(GameObject.Find("BattleSceneScreen(Clone)"));
        // Victory grants 100 cosmic fragments and queues a blessing choice of the
        // rarity-distribution type over 2 rounds, which is already active.
        Assert.Equal(100, ItemManager.Instance.GetItemCount(Settings.ItemName.cosmicFragmentName));
        var reward = Assert.IsType<ChooseBlessingEvent>(EventQueueManager.Instance.CurrentEvent);
        Assert.Equal("RarityDistribution", reward.GetProperty<string>("Type"));
        Assert.Equal(2, reward.GetProperty<int>("Rounds"));
        Assert.True(ChooseBlsManager.Instance.IsChoosingActive());
        Assert.DoesNotContain(logged, m => m.Contains("未找到Skin"));

        // An event's battle straight after takes the pooled zombie again; its old death fade must not send it back.
        var battle = ScriptableObject.CreateInstance<StartCustomBattleEffect>();
        // A fully custom battle of one zombie with no wave delay, drawn only from the same zombie
        // asset.
        battle.startMode = BattleStartMode.FullyCustom;
        battle.zombieCount = 1;
        battle.waveCompleteDelay = 0f;
        battle.zombiePool.Add(new ZombieSpawnWeight { zombieSO = zombie, weight = 1f });
        battle.ApplyEffect();
        StepUntil(() => GameObject.Find("Zombie(Clone)") != null, 1200);
        // Three seconds give any leftover death fade time to run. The same object being found
        // again shows the pool handed out the dead walker, and it must still be in play.
        Engine.RunSeconds(3f);
        Assert.Same(walker.gameObject, GameObject.Find("Zombie(Clone)"));
        Assert.True(BattleManager.Instance.IsBattleActive());
        Assert.Empty(Errors);
    }

    [Fact]
    public void AZombieReachingTheHouseFailsTheBattle()
    {
        int defeats = 0;
        Action onDefeat = () => defeats++;
        BattleEventHandler.OnBattleDefeat += onDefeat;
        Zombie walker = StartIslandBattle();

        // Its walk carries it past the last column into the fail zone.
        walker.OffsetSystem().Position = new Vector3(-12f, walker.transform.position.y, 0f);
        // x = -12 is 6 units left of column 0 at x = -6. The test waits for the fail popup.
        StepUntil(() => SceneLayerManager.Instance.IsSceneActive("BattleFail"), 600);
        BattleEventHandler.OnBattleDefeat -= onDefeat;

        // Defeat is raised once, the battle is no longer active, and the battle screen is gone.
        Assert.Equal(1, defeats);
        Assert.False(BattleManager.Instance.IsBattleActive());
        Assert.Null(GameObject.Find("BattleSceneScreen(Clone)"));
        Assert.Empty(Errors);
    }

    [Fact]
    public void ClickingTwoPlantsSwapsThemAndClickingAnEmptyCellMovesOne()
    {
        Zombie walker = StartIslandBattle();
        // Uses the row after the walker's, wrapping with modulo 3, so row 2 gives row 0. This
        // keeps the two plants out of the zombie's lane.
        int row = (walker.GridRow + 1) % lawn.rows.Count;
        SeedCard card = DealSeedCard();
        ClickCard(card);
        ClickCell(row, 0);
        // The second planting needs the card's cooldown to end again. It uses the card's second
        // use.
        StepUntil(() => !card.IsCoolingDown);
        ClickCard(card);
        ClickCell(row, 1);
        var first = PlantingManager.Instance.GetPlantAtCell(row, 0).GetComponent<Plant>();
        var second = PlantingManager.Instance.GetPlantAtCell(row, 1).GetComponent<Plant>();

        // Clicking two occupied cells in turn swaps their plants. The 30 frames let both plants
        // settle in their new cells.
        ClickCell(row, 0);
        ClickCell(row, 1);
        Engine.Step(30);

        Assert.Same(second.gameObject, PlantingManager.Instance.GetPlantAtCell(row, 0));
        Assert.Same(first.gameObject, PlantingManager.Instance.GetPlantAtCell(row, 1));
        // The grid record, GridCol, and the world position must both follow the move.
        Assert.Equal(1, first.GridCol);
        Assert.Equal(lawn.GetCellPosition(row, 1), (Vector2)first.transform.position);
        Assert.Equal(lawn.GetCellPosition(row, 0), (Vector2)second.transform.position);

        // Clicking a plant and then an empty cell moves it and leaves its old cell empty.
        ClickCell(row, 1);
        ClickCell(row, 3);
        Engine.Step(30);

        Assert.Null(PlantingManager.Instance.GetPlantAtCell(row, 1));
        Assert.Same(first.gameObject, PlantingManager.Instance.GetPlantAtCell(row, 3));
        Assert.Equal(3, first.GridCol);
        Assert.Equal(lawn.GetCellPosition(row, 3), (Vector2)first.transform.position);
        Assert.Empty(Errors);
    }

    /// <summary>Plants a peashooter in the walker's row and waits for the first pea to land.</summary>
    private void ShootOnce(Zombie walker)
    {
        SeedCard card = DealSeedCard();
        ClickCard(card);
        ClickCell(walker.GridRow, 0);
        // Waits until the first pea has landed, judged by health dropping below the zombie's total
        // health.
        StepUntil(() => walker.CurrentHealth < walker.attributes.totalHealth, 300);
    }

    [Fact]
    public void APiercingPeaHitsTheZombieItPassesThroughOnce()
    {
        // The pea can pierce up to 3 targets. The extra 20 frames after the first hit leave health
        // at 80, so the pea hit this zombie only once.
        pea.attributes.isPiercing = true;
        pea.attributes.maxPierceCount = 3;
        Zombie walker = StartIslandBattle();

        ShootOnce(walker);
        Engine.Step(20);

        Assert.Equal(80, walker.CurrentHealth);
        Assert.Empty(Errors);
    }

    [Fact]
    public void ALaplacePrismCurioRaisesTheCritOfPlantsPlantedInBattle()
    {
        // A curio with a single enhancement template, given to the player before the battle
        // starts.
        var prism = ScriptableObject.CreateInstance<LaplacePrismEnhancementSO>();
        prism.enhancementName = "拉普拉克棱镜";
        var curio = ScriptableObject.CreateInstance<CurioSO>();
        curio.CurioName = "拉普拉克棱镜";
        curio.enhancementTemplates.Add(prism);
        Persistent<EnhancementManager>("EnhancementManager");
        Persistent<CurioManager>("CurioManager");
        CurioManager.Instance.AddCurioToPlayer(curio);
        Zombie walker = StartIslandBattle();

        SeedCard card = DealSeedCard();
        ClickCard(card);
        ClickCell(walker.GridRow, 0);
        var plant = PlantingManager.Instance.GetPlantAtCell(walker.GridRow, 0).GetComponent<Plant>();

        // The curio is active and its single enhancement gives the planted plant a crit rate of 30
        // and a crit damage of 40, while the zombie's crit rate stays at 0.
        Assert.True(curio.IsActive);
        Assert.Equal(1, EnhancementManager.Instance.GetActiveEnhancementCount());
        Assert.Equal(30f, plant.attributes.totalCritRate);
        Assert.Equal(40f, plant.attributes.totalCritDamage);
        Assert.Equal(0f, walker.attributes.totalCritRate);
        Assert.Empty(Errors);
    }

    /// <summary>A blessing of the path as its assets hold it, with the blessing managers, given to the player.</summary>
    private static void GiveBlessing(Paths pathEnum, string name, Action<BlessingSO> fields = null)
    {
        // The path asset takes the enum's name. The optional callback changes the blessing before
        // it joins the path's list and BlessingManager's path list, and the blessing is then given
        // to the player.
        var pathSO = ScriptableObject.CreateInstance<PathSO>();
        pathSO.PathName = pathEnum.ToString();
        pathSO.PathEnum = pathEnum;
        var blessing = ScriptableObject.CreateInstance<BlessingSO>();
        blessing.BlessingName = name;
        blessing.PathSO = pathSO;
        fields?.Invoke(blessing);
        var path = ScriptableObject.CreateInstance<PathBlessingsSO>();
        path.PathSO = pathSO;
        path.Blessings.Add(blessing);
        // EnhancementManager is created before BlessingManager, which is then given the path's
        // blessing list.
        Persistent<EnhancementManager>("EnhancementManager");
        Persistent<BlessingManager>("BlessingManager", m => m.AllPathBlessings.Add(path));
        BlessingManager.Instance.AddBlessingToPlayer(blessing);
    }

    [Fact]
    public void ADestructionBlessingMakesEachPeaHitExplode()
    {
        // A small bomb with a collision radius of 1 from the "Pool_Bomb" pool. Its database list
        // is private, so SetField fills it.
        var bomb = ScriptableObject.CreateInstance<ExplosionEffectSO>();
        bomb.effectType = EffectType.Bomb_Small;
        bomb.poolName = "Pool_Bomb";
        bomb.collisionRadius = 1f;
        var explosions = ScriptableObject.CreateInstance<ExplosionEffectSODatabase>();
        Engine.SetField(explosions, "explosionEffects", new List<ExplosionEffectSO> { bomb });
        GameObject bombPrefab = Template("Bomb");
        bombPrefab.AddComponent<CircleCollider2D>().isTrigger = true;
        bombPrefab.AddComponent<ParticleCallback>();
        bombPrefab.AddComponent<ExplosionEffect>();
        // The bomb pool is created directly on PoolManager because it is not part of the
        // constructor's pool map.
        PoolManager.Instance.CreateGameObjectPool(bomb.poolName, bombPrefab);
        // Adds the path entry menu screen as a popup with no transition.
        AddScreen(PrefabSceneType.PathEntryMenu, SceneLayer.Popup, overlay: false, transition: false);
        Persistent<CameraShakeManager>("CameraShakeManager");
        Persistent<ExplosionEffectManager>("ExplosionEffectManager", m => Engine.SetField(m, "explosionDatabase", explosions));
        Persistent<DestructionPathManager>("DestructionPathManager");
        GiveBlessing(Paths.毁灭, "毁灭之始");
        var blasts = new List<ExplosionEventData>();
        Action<ExplosionEventData> onBlast = blasts.Add;
        // Every explosion event is recorded until the first pea has landed.
        EventHandler.OnExplosionEvent += onBlast;
        Zombie walker = StartIslandBattle();

        ShootOnce(walker);
        EventHandler.OnExplosionEvent -= onBlast;

        // The pea deals its 20, and the blast half the plant's attack as true damage.
        Assert.Single(blasts);
        // With attack 20, the pea and its blast take 100 to 100 - 20 - 10 = 70.
        Assert.Equal(70, walker.CurrentHealth);
        Assert.Empty(Errors);
    }

    [Fact]
    public void TheDifficultyAddsZombiesToTheWaveAndDoublesTheirHealth()
    {
        // Difficulty 2 doubles enemy health and adds one zombie. The one-zombie wave becomes 2,
        // and health goes from 100 to 200.
        var option = new DifficultyOption { difficultyNumber = 2, modifiers = new DifficultyModifiers() };
        option.modifiers.enemyHpMultiplier = 2f;
        option.modifiers.zombieCountAddition = 1;
        Persistent<DifficultyManager>("DifficultyManager");
        DifficultyManager.Instance.InitializeDifficulty(option);
        Zombie walker = StartIslandBattle();
        // One more frame before the remaining count and the health are read.
        Engine.Step();

        Assert.Equal(2, BattleManager.Instance.GetRemainingZombieCount());
        Assert.Equal(200, walker.attributes.totalHealth);
        Assert.Equal(200, walker.CurrentHealth);
        Assert.Empty(Errors);
    }

    [Fact]
    public void AnElationBlessingSummonsAhaMasksUntilAnAhaMomentBegins()
    {
        // The mask pool is named "AhaMask", the same name PoolHelper counts active masks by.
        GameObject maskPrefab = Template("AhaMask");
        maskPrefab.AddComponent<AhaMask>();
        PoolManager.Instance.CreateGameObjectPool("AhaMask", maskPrefab);
        Persistent<ElationPathManager>("ElationPathManager");
        GiveBlessing(Paths.欢愉, "阿哈时刻", b => b.SpecialEffectType = BlessingEffectType.阿哈时刻);
        // A tough zombie keeps the battle going while the masks gather.
        zombie.ZombieAttributes.entityAttributes.baseHealth = 100000;
        // The moment-begin event is counted, with a limit of 60 × 40 frames for the moment to
        // start.
        int moments = 0;
        Action onMoment = () => moments++;
        ElationEventHandler.OnAhaMomentBegin += onMoment;
        StartIslandBattle();

        StepUntil(() => ElationPathManager.Instance.IsInMoment, 60 * 40);
        ElationEventHandler.OnAhaMomentBegin -= onMoment;

        // One mask every interval; the one after the required count opens the moment and flies in it.
        Assert.Equal(1, moments);
        // The total spawned is the required count plus one, and only that last mask is still
        // active.
        Assert.Equal(GameAttributes.ElationMomentRequiredMasks + 1, ElationPathManager.Instance.TotalMasksSpawned);
        Assert.Equal(1, ElationPathManager.Instance.ActiveMaskCount);
        Assert.Equal(1, PoolHelper.GetActiveCount("AhaMask"));
        Assert.Empty(Errors);
    }

    [Fact]
    public void EachAhaMarkMakesTheZombieMoreVulnerable()
    {
        Persistent<ElationPathManager>("ElationPathManager");
        Zombie walker = StartIslandBattle();

        // Two stacks are applied. After one frame, vulnerability is twice the per-stack value.
        int marks = ElationPathManager.Instance.ApplyAhaMark(walker, 2);
        Engine.Step();

        Assert.Equal(2, marks);
        Assert.Equal(2 * GameAttributes.ElationMarkVulnerabilityPerStack, walker.attributes.totalVulnerability);
        Assert.Empty(Errors);
    }

    [Fact]
    public void APreservationBlessingShieldsThePlantThatKillsAZombie()
    {
        // The compensation enhancement is set to 20 percent of max HP. The test expects a 20-HP
        // shield.
        var compensation = ScriptableObject.CreateInstance<PreservationCompensationEnhancementSO>();
        compensation.enhancementName = "构筑•补偿";
        compensation.shieldPercentOfMaxHP = 20f;
        var shieldSO = ScriptableObject.CreateInstance<ShieldSO>();
        shieldSO.shieldType = ShieldType.PreservationShield;
        shieldSO.poolName = "Pool_Shield";
        // The shield database list is private, so SetField fills it.
        var shields = ScriptableObject.CreateInstance<ShieldSODatabase>();
        Engine.SetField(shields, "shieldSOs", new List<ShieldSO> { shieldSO });
        // Loaded as an asset is, with its list in place before OnEnable indexes it.
        shields = UnityEngine.Object.Instantiate(shields);
        GameObject shieldPrefab = Template("Shield");
        shieldPrefab.AddComponent<Shield>();
        // The shield pool name matches the one in the shield asset.
        PoolManager.Instance.CreateGameObjectPool(shieldSO.poolName, shieldPrefab);
        Persistent<ShieldManager>("ShieldManager", m => Engine.SetField(m, "database", shields));
        // The compensation enhancement is added to the blessing's templates before the blessing is
        // registered and given.
        GiveBlessing(Paths.存护, "构筑•补偿", b => b.enhancementTemplates.Add(compensation));
        Zombie walker = StartIslandBattle();

        ShootOnce(walker);
        var plant = PlantingManager.Instance.GetPlantAtCell(walker.GridRow, 0).GetComponent<Plant>();
        // The first pea hit gives no shield: the shield comes only with the kill.
        Assert.Empty(plant.GetAttachedShields());
        StepUntil(() => walker.IsDead, 900);

        // Exactly one shield with 20 HP is attached, and the blessing's single enhancement is
        // active.
        Shield shield = Assert.Single(plant.GetAttachedShields());
        Assert.Equal(20, shield.CurrentHP);
        Assert.Equal(1, EnhancementManager.Instance.GetActiveEnhancementCount());
        Assert.Empty(Errors);
    }
}
