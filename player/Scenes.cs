/*
 * Builds the three scenes in code when SceneManager loads them. Register maps each scene name to a
 * builder, and every builder starts with Begin, which resets the name and manager tables and makes
 * a fresh Canvas and World root. Named makes objects on demand, keyed by scope and by a field name
 * with GO/Go/Particle endings removed, and places each one under its scope, a panel, the world or
 * the canvas. Wire fills a script's empty public fields through Named, the manager table or blank
 * assets, so every script with a field of a given name gets the same object. In Game, the managers
 * are created first, then prefabs, world, levels and menus, and only then are the managers wired,
 * so they find the objects already made.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.U2D;
using UnityEngine.UI;

/// <summary>
/// The game's scenes built in code, in their plainest working form. There is one object for each
/// field name, shared by every script field of that name, as a scene has it; art is blank.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Layer index that Register names BallLayer and that the ball prefab is put on.
    /// </summary>
    public const int ballLayer = 8;
    /// <summary>
    /// Levels whose buttons are chest rewards; BuildMenus makes one chest object for each.
    /// </summary>
    public static readonly int[] chestLevels = { 7, 14, 21, 28, 35, 42, 49 };
    /// <summary>
    /// Timed on their buttons, and given layouts[9] in BuildWorld.
    /// </summary>
    public static readonly int[] timedLevels = { 10, 22, 36, 48 };
    /// <summary>
    /// Colour-changing on their buttons, and given layouts[8] in BuildWorld.
    /// </summary>
    public static readonly int[] colourLevels = { 9, 27, 41 };
    /// <summary>
    /// Flagged on the buttons only; their bricks follow the usual layout rule.
    /// </summary>
    public static readonly int[] bossLevels = { 11, 33, 52 };
    /// <summary>
    /// Big boss on their buttons, and given layouts[11] in BuildWorld.
    /// </summary>
    public static readonly int[] bigBossLevels = { 12, 40 };
    /// <summary>
    /// Shared by the collectible objects and the cubimal atlas sprites, so a sprite can be looked
    /// up by object name.
    /// </summary>
    public static readonly string[] collectibleNames = { "Cubimal1", "Cubimal2", "Cubimal3", "Cubimal4", "Cubimal5", "Cubimal6" };

    // One row a string, one brick a letter: b plain, u unbreakable, m multi-stage, o bomb,
    // l lightning, k key, L lock, M mother, 1/2/3/9 children of mother 1/2/3/99, h health,
    // f forced drop (multiball), t forced drop (time), i teleport in, O teleport out, p bumper, B big boss, C colour-changing.
    static readonly string[][] layouts =
    {
        new[] { "bbbbbbbb", "bbbbbbbb" },
        new[] { "uummmmuu", "bbbbbbbb" },
        new[] { "bbobblbb", "bbbbbbbb" },
        new[] { "LLLLLLLL", "bbbkbbbb" },
        new[] { "11111111", "bbbMbbbb" },
        new[] { "bbhbbfbb", "bbbbbbbb" },
        new[] { "i......O", "bbbbbbbb" },
        new[] { "...p....", "bbbbbbbb" },
        new[] { "CCCCCCCC" },
        new[] { "bbbtbbbb" },
        new[] { "bbbbbbbb", "bbbbbbbb" },
        new[] { "1.2..3.9", "...B...." },
    };

    /// <summary>
    /// Each panel with the name prefixes of the objects Named puts under it, and the first entry
    /// with a matching prefix wins: "life1" lands in lifeContainer, which is listed before
    /// gamePanel, while "lifeContainer" itself matches gamePanel's "life" prefix.
    /// </summary>
    static readonly (string panel, string prefixes)[] panels =
    {
        ("mainMenuPanel", "title playButton playSurvivalButton shopButton leaderboardButton upgradesButton collectiblesButton scoreText soundButton mainMenuShopButton surviveModeRankText classicModeRankText"),
        ("surviveModeNextMoveProgressContainer", "surviveModeNextMoveProgressBar"),
        ("lifeContainer", "life1 life2 life3"),
        ("gamePanel", "life surviveModeNextMove touchPanel giftCountText coinCountText missedBricks surviveModeSpeedText destroyedBricks levelTimeText timedLevelText infoPanel devMode hiddenOpenButton bonusOpenContainer inGameBonus watchAMovieButton ballAppear"),
        ("levelCompletedPanel", "levelCompleted doubleCoinsButton doubleBonusEarned"),
        ("surviveModeFinishPanel", "surviveModeCompleted surviveModeDoubleCoinsButton surviveModeDoubleBonusEarned"),
        ("levelFailedPanel", "watchAVideoButton"),
        ("levelFailedSurviveModePanel", "levelFailedSurviveModePanelContinuesText"),
        ("timedLevelPanel", "timedLevelMaxTimeText"),
        ("levelSelectPanel", "levelButtonsScrollView chestRewardsParentTransform"),
        ("shopPanel", "gold"),
        ("afterIapBuyPopup", "afterIapBuyPopupText"),
        ("popup", "levelText chest continueButton"),
        ("collectiblesPanel", "collectiblesParentTransform"),
        ("boxOpenPanel", "boxOpenCollectibleImage"),
        ("dailyRewardPopup", "dailyRewardText"),
        ("upgradesPopup", "upgrade"),
    };

    /// <summary>
    /// Each type gets one object in BuildGame before anything is wired, so any field of one of
    /// these types gets the shared instance.
    /// </summary>
    static readonly Type[] managerTypes =
    {
        typeof(GameManager), typeof(MenuManager), typeof(AudioManager), typeof(ParticleAnimationManager), typeof(GooglePlayManager),
        typeof(DailyRewardManager), typeof(BossManager), typeof(FallingElementsManager), typeof(CollectiblesManager), typeof(UpgradeManager),
        typeof(BonusManager), typeof(DragonManager), typeof(ButterflyManager), typeof(ChestRewardManager), typeof(PoolManager),
        typeof(IAPManager), typeof(FPSDisplay),
    };

    /// <summary>
    /// Objects by (scope, Key(name)), where a null scope means scene-wide; Begin resets it for each
    /// scene.
    /// </summary>
    static Dictionary<(GameObject, string), GameObject> named;
    /// <summary>
    /// Manager instances by exact type; it stays empty in Preloading and MainGame, so no manager
    /// fields resolve there.
    /// </summary>
    static Dictionary<Type, Component> managers;
    /// <summary>
    /// Roots made by Begin: UI objects go under canvas by default, and objects made by World go
    /// under world.
    /// </summary>
    static GameObject canvas, world;

    public static void Register()
    {
        // Host.Start calls this before loading the first scene.
        LayerMask.names[ballLayer] = "BallLayer";
        SceneManager.scenes["Preloading"] = BuildPreloading;
        SceneManager.scenes["Game"] = BuildGame;
        SceneManager.scenes["MainGame"] = BuildMainGame;
    }

    static void Begin()
    {
        named = new Dictionary<(GameObject, string), GameObject>();
        managers = new Dictionary<Type, Component>();
        canvas = new GameObject("Canvas", true);
        canvas.AddComponent<Canvas>();
        world = new GameObject("World");
        // The canvas itself answers to a mainCanvas field.
        named[(null, "mainCanvas")] = canvas;
    }

    static void BuildPreloading()
    {
        Begin();
        // Only the Preloading script is wired, and its fill is set to 0 so Host.Show reports it as
        // a fill.
        Wire(new GameObject("Preloading").AddComponent<Preloading>(), null, false).loadingBarFill.fillAmount = 0;
    }

    static void BuildGame()
    {
        Begin();
        foreach (Type t in managerTypes)
        {
            // Made before any Wire call, so a field of a manager type resolves to this instance
            // wherever it appears.
            managers[t] = new GameObject(t.Name).AddComponent(t);
        }
        var prefabs = new GameObject("Prefabs");
        // Prefabs stays inactive, so the objects built under it are not active in the hierarchy.
        prefabs.SetActive(false);
        var game = (GameManager)managers[typeof(GameManager)];

        // Body runs before Scripted, so the collider, body and sprite exist when Wire runs, and
        // component fields of those types take the object's own components.
        GameObject paddle = Body(Prefab(prefabs, "Paddle"), "Paddle", 1, 0.25f, false, false);
        paddle.GetComponent<BoxCollider2D>().autoTiling = true;
        // Local y of -4, matching paddleSpawnPositionGO.
        paddle.transform.localPosition = new Vector3(0, -4);
        game.paddlePrefabGO = Scripted<Paddle>(paddle);
        GameObject ball = Body(Prefab(prefabs, "Ball"), "Ball", 0.2f, 0.2f, false, true, true);
        // Index 8, the layer Register names BallLayer.
        ball.layer = ballLayer;
        game.ballPrefabGO = Scripted<Ball>(ball);
        game.fallingElementPrefab = Scripted<FallingElement>(Body(Prefab(prefabs, "FallingElement"), "FallingElement", 0.4f, 0.4f, true, false));
        game.rocketPrefabGO = Scripted<Rocket>(Body(Prefab(prefabs, "Rocket"), "Rocket", 0.1f, 0.3f, true, false));
        game.flyingLifePrefabGo = Prefab(prefabs, "FlyingLife");
        game.flyingLifePrefabGo.AddComponent<Image>();
        // Butterfly and Dragon are found by name below for their managers, so these prefab names
        // must stay as written.
        Scripted<Butterfly>(Body(Prefab(prefabs, "Butterfly"), "Butterfly", 0.3f, 0.3f, false, true, true));
        Scripted<Dragon>(Body(Prefab(prefabs, "Dragon"), "Dragon", 0.6f, 0.4f, false, false));
        GameObject boss = Scripted<BossElement>(Body(Prefab(prefabs, "BossElement"), "BossElement", 0.4f, 0.4f, false, false, true));
        // An array field, which Wire does not fill, so the sprites are set here.
        boss.GetComponent<BossElement>().sprites = new[] { new Sprite("boss0"), new Sprite("boss1"), new Sprite("boss2") };
        ((ButterflyManager)managers[typeof(ButterflyManager)]).butterflyPrefabGo = prefabs.transform.Find("Butterfly").gameObject;
        ((DragonManager)managers[typeof(DragonManager)]).dragonPrefabGo = prefabs.transform.Find("Dragon").gameObject;
        ((BossManager)managers[typeof(BossManager)]).bossElementPrefabGo = boss;

        // World and menus come before the managers are wired, so the managers' fields find these
        // named objects.
        BuildWorld();
        BuildMenus();
        // One sprite per FallingElementType name, named by AtlasName.
        game.fallingElementsAtlas = Atlas(typeof(FallingElement.FallingElementType).GetEnumNames().Select(AtlasName));
        game.cubimalAtlas = Atlas(collectibleNames);
        foreach (Component c in managers.Values)
        {
            // Null scope and not hidden: manager fields resolve scene-wide, under panels or the
            // canvas.
            Wire(c, null, false);
        }
        // Added after wiring, once the GameManager's levelCompletedCoinsText object exists.
        AnimateUiElement slide = game.levelCompletedCoinsText.gameObject.AddComponent<AnimateUiElement>();
        slide.animType = AnimateUiElement.AnimType.SWIPE_FROM_BOTTOM;
        slide.isFade = true;
    }

    /// <summary>
    /// Capitalises each underscore-separated word and joins them, so MULTIBALL gives "Multiball"
    /// and TIME gives "Time".
    /// </summary>
    static string AtlasName(string _type)
    {
        //the sprite names that FallingElement.Init asks the atlas for
        string name = string.Concat(_type.Split('_').Select(w => w[0] + w.Substring(1).ToLower()));
        string[] lowerCase = { "Bigger", "Smaller", "Life", "Fireball", "Rocket", "Faster", "Slower", "Reverse" };
        // Names in lowerCase get a lowercase "falling" prefix and Explosive is a special case, so
        // TIME ends as "FallingTime".
        return name == "Explosive" ? "fallingExplosiveBall" : (lowerCase.Contains(name) ? "falling" : "Falling") + name;
    }

    static SpriteAtlas Atlas(IEnumerable<string> _names)
    {
        // One blank sprite per name, found by that name.
        var atlas = new SpriteAtlas();
        atlas.sprites.AddRange(_names.Select(n => new Sprite(n)));
        return atlas;
    }

    static void BuildWorld()
    {
        // Walls at x -3.46 and 3.5 and a top at y 5.4 bound the play area; the Bottom trigger at y
        // -5.6 lies below the paddle at -4.
        Solid("BorderLeft", "Border", -3.46f, 0, 1, 12);
        Solid("BorderRight", "Border", 3.5f, 0, 1, 12);
        Solid("BorderTop", "Border", 0, 5.4f, 8, 1);
        Solid("Bottom", "Bottom", 0, -5.6f, 8, 1).GetComponent<BoxCollider2D>().isTrigger = true;
        // Shields start inactive at y -7; Key drops the GO ending, so a field named bottomShieldGO
        // or bottomShieldGo gets this object.
        Solid("bottomShieldGO", "BorderShield", 0, -7, 6, 0.2f).SetActive(false);
        Solid("bottomShieldHalfLeftGO", "BorderShieldLeft", -1.62f, -7, 3, 0.2f).SetActive(false);
        Solid("bottomShieldHalfRightGO", "BorderShieldRight", 1.68f, -7, 3, 0.2f).SetActive(false);
        // Spawn point at the paddle prefab's y of -4.
        World("paddleSpawnPositionGO").transform.position = new Vector3(0, -4);
        World("activeElementsContainer");
        World("butterflyContainerTransform");
        GameObject backgrounds = World("gameBackgroundsContainerGo");
        for (int i = 1; i <= 5; i++)
        {
            // Names gameBackground1Go to gameBackground5Go; Key drops the Go even with a digit
            // before it, so the key is "gameBackground1" and so on.
            World("gameBackground" + i + "Go").transform.SetParent(backgrounds.transform);
        }
        var bossManager = (BossManager)managers[typeof(BossManager)];
        // Four corners of a rectangle from (-2, 3) to (2, 0.5), named Waypoint0 to Waypoint3, as
        // the boss manager's path.
        bossManager.waypoints = new[] { new Vector3(-2, 3), new Vector3(2, 3), new Vector3(2, 0.5f), new Vector3(-2, 0.5f) }
            .Select((p, i) => { GameObject w = World("Waypoint" + i); w.transform.position = p; return w.transform; }).ToArray();
        foreach (string pool in new[] { "breakParticlePoolParentGO", "butterflyDeathParticlePoolParentGO", "butterflyHitParticlePoolParentGO", "brickHitParticlePoolGO" })
        {
            GameObject parent = World(pool);
            // Eight inactive particle objects per pool, each set to disable itself when stopped.
            for (int i = 0; i < 8; i++)
            {
                var particle = new GameObject("Particle" + i);
                particle.transform.SetParent(parent.transform);
                particle.AddComponent<ParticleSystem>().disableWhenStopped = true;
                particle.SetActive(false);
            }
        }
        World("RotatingEffect").AddComponent<ObvaRo.ParticleFX03.Rotating>().rotationSpeed = new Vector3(0, 0, 90);
        GameObject bricks = World("brickContainer");
        // Colour, timed and big boss levels take layouts 8, 9 and 11; other levels up to 12 take
        // layouts[level - 1], and later ones cycle through the first eight, so level 13 takes (13
        // - 1) % 8 = 4, the mother layout.
        for (int level = 1; level <= 54; level++)
        {
            string[] layout = colourLevels.Contains(level) ? layouts[8] : timedLevels.Contains(level) ? layouts[9] : bigBossLevels.Contains(level) ? layouts[11] : layouts[level <= 12 ? level - 1 : (level - 1) % 8];
            Level(bricks, "Level" + level, layout, 3.6f);
        }
        // Thirty plain rows with the top row at 3.6 + 0.35 × 29 = 13.75, so the last row lands at
        // 3.6 like the first row of every other level.
        Level(bricks, "Level5000", Enumerable.Repeat("bbbbbbbb", 30).ToArray(), 3.6f + 0.35f * 29);
    }

    static void Level(GameObject _container, string _name, string[] _rows, float _topY)
    {
        var level = new GameObject(_name);
        level.transform.SetParent(_container.transform);
        // Levels start inactive.
        level.SetActive(false);
        for (int row = 0; row < _rows.Length; row++)
        {
            for (int column = 0; column < _rows[row].Length; column++)
            {
                if (_rows[row][column] != '.')
                {
                    // Columns 0 to 7 give x from -2.45 to 2.45 in steps of 0.7; each row is 0.35
                    // lower.
                    Brick(level, _rows[row][column], -2.45f + 0.7f * column, _topY - 0.35f * row);
                }
            }
        }
    }

    static void Brick(GameObject _level, char _kind, float _x, float _y)
    {
        bool isBoss = _kind == 'B';
        var go = new GameObject("Brick" + _kind) { tag = "Brick" };
        go.transform.SetParent(_level.transform);
        go.transform.localPosition = new Vector3(_x, _y);
        // Big boss brick 1.8 by 0.6, others 0.6 by 0.25; the collider copies the sprite size.
        go.AddComponent<SpriteRenderer>().size = new Vector2(isBoss ? 1.8f : 0.6f, isBoss ? 0.6f : 0.25f);
        BoxCollider2D box = go.AddComponent<BoxCollider2D>();
        box.size = go.GetComponent<SpriteRenderer>().size;
        // Teleport in, teleport out and bumper bricks get trigger colliders.
        box.isTrigger = "ipO".Contains(_kind);
        Brick b = go.AddComponent<Brick>();
        // Unbreakable, lock, teleport, bumper and colour-changing bricks are not breakable, so
        // Host.Show leaves them out of bricks left.
        b.isBreakable = !"uLipOC".Contains(_kind);
        b.isBomb = _kind == 'o';
        b.isLightningBonus = _kind == 'l';
        b.isKey = _kind == 'k';
        b.isLock = _kind == 'L';
        // One id for keys and locks, one for mothers and one for teleports, set on every brick.
        b.keyId = 1;
        b.isMother = _kind == 'M';
        b.motherId = 1;
        b.isChildren = "1239".Contains(_kind);
        // '9' maps to 99 and '1' to '3' map to 1 to 3; any other letter gives its code minus '0',
        // with isChildren false.
        b.childrenId = _kind == '9' ? 99 : _kind - '0';
        b.isHealth = _kind == 'h';
        b.isForceDropFallingElement = _kind == 'f' || _kind == 't';
        // TIME for 't' and MULTIBALL for every other letter, 'f' included.
        b.forceDropFallingElementType = _kind == 't' ? FallingElement.FallingElementType.TIME : FallingElement.FallingElementType.MULTIBALL;
        b.isTeleportIn = b.isTeleportOnlyEntrance = _kind == 'i';
        b.isTeleportOut = b.isTeleportOutForceDownDirection = _kind == 'O';
        b.teleportId = 1;
        b.isBumper = _kind == 'p';
        b.isBigBoss = isBoss;
        b.isMultiStage = _kind == 'm';
        b.currentStage = 'a';
        b.isColorChanging = _kind == 'C';
        // Wired in the brick's own scope and not hidden, so its sprite fields get blank sprites
        // named after the fields.
        Wire(b, go, false);
        if (b.isColorChanging)
        {
            // Uses the sprite that Wire just put in colorChangingBad1.
            go.GetComponent<SpriteRenderer>().sprite = b.colorChangingBad1;
        }
    }

    static void BuildMenus()
    {
        // levelButtonsContainer2 nests in levelButtonsContainer, which nests in
        // levelButtonsScrollView, which its prefix places under levelSelectPanel.
        Transform buttons = Named("levelButtonsContainer2", null).transform;
        Named("levelButtonsContainer", null).transform.SetParent(Named("levelButtonsScrollView", null).transform);
        Named("levelButtonsScrollView", null).AddComponent<ScrollRect>();
        buttons.SetParent(Named("levelButtonsContainer", null).transform);
        // Buttons 1 to 60, flagged from the same level lists BuildWorld uses.
        for (int level = 1; level <= 60; level++)
        {
            var go = new GameObject("LevelButton" + level, true);
            go.transform.SetParent(buttons);
            LevelButton b = go.AddComponent<LevelButton>();
            b.level = level;
            b.isChestReward = chestLevels.Contains(level);
            b.isTimedLevel = timedLevels.Contains(level);
            b.timedLevelTime = 60;
            b.isColorChangingLevel = colourLevels.Contains(level);
            b.isBossLevel = bossLevels.Contains(level);
            b.isBossElementBreakable = true;
            b.hitNeededForKill = 2;
            b.bossElementCount = 4;
            b.isBigBossLevel = bigBossLevels.Contains(level);
            // Background 2 on every fourth level and 1 otherwise.
            b.background = level % 4 == 0 ? 2 : 1;
            // Hidden, so objects the button's fields create under it start inactive.
            Wire(b, go, true);
        }
        foreach (int level in chestLevels)
        {
            GameObject chest = Child(Named("chestRewardsParentTransform", null), "Chest" + level);
            // Each chest is wired in its own scope, then given its level.
            Wire(chest.AddComponent<ChestRewardUi>(), chest, false).level = level;
        }
        foreach (string name in collectibleNames)
        {
            GameObject collectible = Child(Named("collectiblesParentTransform", null), name);
            // Named after each collectible, so the object name matches its atlas sprite.
            Wire(collectible.AddComponent<Collectible>(), collectible, true);
        }
        var upgrades = (UpgradeManager)managers[typeof(UpgradeManager)];
        // One level Text and one price Text per UpgradeType name, added in enum order; the
        // "upgrade" prefix puts them under upgradesPopup.
        foreach (string type in Enum.GetNames(typeof(UpgradeManager.UpgradeType)))
        {
            upgrades.levelTexts.Add(Named("upgrade" + type + "Level", null).AddComponent<Text>());
            upgrades.priceTexts.Add(Named("upgrade" + type + "Price", null).AddComponent<Text>());
        }
        Transform coinPool = Named("coinCatchPoolTransform", null).transform;
        for (int i = 0; i < 5; i++)
        {
            // Five coin catch objects under coinCatchPoolTransform, each wired in its own scope.
            GameObject coin = Child(coinPool.gameObject, "CoinCatch" + i);
            Wire(coin.AddComponent<CoinCatch>(), coin, false);
        }
    }

    static GameObject Child(GameObject _parent, string _name)
    {
        var go = new GameObject(_name, true);
        go.transform.SetParent(_parent.transform);
        return go;
    }

    /// <summary>
    /// The simpler scene: a wired GameManager_script, a paddle clamped to x ±2.4, three rows of
    /// eight bricks worth 10 each, a moving ball, three walls and a game-over detector at the
    /// bottom.
    /// </summary>
    static void BuildMainGame()
    {
        Begin();
        var manager = new GameObject("GameManager").AddComponent<GameManager_script>();
        Wire(manager, null, false);
        // Named hides objects whose names end in Panel, so the main menu is switched back on here.
        manager.mainMenuPanel.SetActive(true);
        GameObject paddle = Body(new GameObject("Paddle"), "Paddle", 1.2f, 0.25f, false, false);
        paddle.transform.position = new Vector3(0, -4);
        Paddle_script paddleScript = paddle.AddComponent<Paddle_script>();
        paddleScript.boundary = new Boundary { xMin = -2.4f, xMax = 2.4f };
        paddleScript.paddleSpeed = 6;
        for (int row = 0; row < 3; row++)
        {
            for (int column = 0; column < 8; column++)
            {
                GameObject brick = Solid("Brick", "Brick", -2.45f + 0.7f * column, 3.6f - 0.35f * row, 0.6f, 0.25f);
                brick.AddComponent<Brick_script>().score = 10;
            }
        }
        GameObject ball = Body(new GameObject("Ball"), "Ball", 0.2f, 0.2f, false, true, true);
        ball.transform.position = new Vector3(0, -1);
        // Dynamic ball starting at (0, -1) and heading down and to the right.
        ball.GetComponent<Rigidbody2D>().velocity = new Vector2(1.5f, -4);
        Solid("BorderLeft", "Border", -3.46f, 0, 1, 12);
        Solid("BorderRight", "Border", 3.5f, 0, 1, 12);
        Solid("BorderTop", "Border", 0, 5.4f, 8, 1);
        // Gets the same gameOverPanel object the manager's field got, since Wire already made it.
        Solid("GameOverDetector", "Untagged", 0, -5.6f, 8, 1).AddComponent<GameOverDetector_script>().gameOverPanel = manager.gameOverPanel;
    }

    static GameObject World(string _name)
    {
        var go = new GameObject(_name);
        go.transform.SetParent(world.transform);
        // Registered scene-wide under Key(name), so a later field of that name finds this object
        // instead of making one on the canvas.
        named[(null, Key(_name))] = go;
        return go;
    }

    static GameObject Solid(string _name, string _tag, float _x, float _y, float _width, float _height)
    {
        GameObject go = World(_name);
        go.tag = _tag;
        go.transform.position = new Vector3(_x, _y);
        go.AddComponent<BoxCollider2D>().size = new Vector2(_width, _height);
        return go;
    }

    static GameObject Prefab(GameObject _prefabs, string _name)
    {
        var go = new GameObject(_name);
        go.transform.SetParent(_prefabs.transform);
        return go;
    }

    // A sprite with a box (or circle) collider and a body: dynamic bodies bounce, kinematic ones are moved by the scripts.
    static GameObject Body(GameObject _go, string _tag, float _width, float _height, bool _isTrigger, bool _isDynamic, bool _isCircle = false)
    {
        _go.tag = _tag;
        _go.AddComponent<SpriteRenderer>().size = new Vector2(_width, _height);
        _go.AddComponent<Rigidbody2D>().isKinematic = !_isDynamic;
        // Dynamic bodies are not kinematic; a circle gets half the width as radius, so the
        // 0.2-wide ball has radius 0.1.
        Collider2D collider = _isCircle ? _go.AddComponent<CircleCollider2D>() : (Collider2D)_go.AddComponent<BoxCollider2D>();
        collider.isTrigger = _isTrigger;
        if (_isCircle)
        {
            ((CircleCollider2D)collider).radius = _width / 2;
        }
        else
        {
            ((BoxCollider2D)collider).size = new Vector2(_width, _height);
        }
        return _go;
    }

    static GameObject Scripted<T>(GameObject _go) where T : MonoBehaviour, new()
    {
        // Hidden, so objects its fields create are inactive children of the prefab object.
        Wire(_go.AddComponent<T>(), _go, true);
        return _go;
    }

    // Two field names stand for one object when they differ only by a GO/Go or Particle(System) ending.
    static string Key(string _name)
    {
        string key;
        // Strips one ending per pass while the name changes, so "hitParticleSystemGO" becomes
        // "hitParticleSystem" and then "hit"; a strip that would leave nothing is not taken, so
        // "Go" stays "Go".
        while ((key = Regex.Replace(_name, "(ParticleSystem|Particle|GO|Go)(?=\\d*$)", "")) != _name && key.Length > 0)
        {
            _name = key;
        }
        return _name;
    }

    static GameObject Named(string _name, GameObject _scope, bool _hidden = false, bool _inWorld = false)
    {
        string key = Key(_name);
        // Found: every field with this key in this scope shares the object.
        if (named.TryGetValue((_scope, key), out GameObject go))
        {
            go.name = go.name == key ? _name : go.name; //a panel made for its children takes its field's name
            return go;
        }
        go = new GameObject(_name, true);
        named[(_scope, key)] = go;
        // Only scene-wide UI objects look for a panel; p.panel != key keeps a panel from being its
        // own parent, and with no matching prefix the default tuple gives null.
        string panel = _scope == null && !_inWorld ? panels.FirstOrDefault(p => p.panel != key && p.prefixes.Split(' ').Any(key.StartsWith)).panel : null;
        // Parent order: the scope, then the panel, made on demand, then world, then canvas.
        go.transform.SetParent(_scope != null ? _scope.transform : panel != null ? Named(panel, null).transform : _inWorld ? world.transform : canvas.transform);
        if (key.Contains("Overlay"))
        {
            go.AddComponent<CanvasGroup>();
        }
        // Every name ending in Button gets a Button, which Host.Show lists.
        if (key.EndsWith("Button"))
        {
            go.AddComponent<Button>();
        }
        // Starts inactive when asked to, or when scene-wide and the name ends in Panel, Popup,
        // popup or Overlay with an optional digit and optional GO/Go and has no Text, contains
        // KillAll, or starts with infoPanel; so levelCompletedPanel starts hidden but
        // levelFailedSurviveModePanelContinuesText does not.
        if (_hidden || (_scope == null && Regex.IsMatch(_name, "^(?!.*Text).*(Panel|Popup|popup|Overlay\\d?)(GO|Go)?$|KillAll|^infoPanel")))
        {
            go.SetActive(false);
        }
        return go;
    }

    // Fills each empty public field of _c as a scene would: objects by field name (within _scope
    // for a prefab or a button), managers by type, blank clips and sprites.
    static T Wire<T>(T _c, GameObject _scope, bool _hidden) where T : Component
    {
        foreach (FieldInfo f in _c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            // Skips NonSerialized fields, currentLevelBrickContainer, fields declared by engine
            // types, and Unity objects that are already set.
            if (f.IsDefined(typeof(NonSerializedAttribute)) || f.Name == "currentLevelBrickContainer" || f.DeclaringType.Assembly == typeof(Component).Assembly || (f.GetValue(_c) is UnityEngine.Object o && o))
            {
                continue;
            }
            Type t = f.FieldType;
            object value = null;
            // Audio and particle managers, and any field whose name contains Particle, put new
            // objects in the world rather than on the canvas.
            bool inWorld = _c is AudioManager || _c is ParticleAnimationManager || f.Name.Contains("Particle");
            // Manager types are checked first, so a field typed as a manager always gets the
            // shared instance.
            if (managers.ContainsKey(t))
            {
                value = managers[t];
            }
            else if (t == typeof(GameObject))
            {
                value = Named(f.Name, _scope, _hidden, inWorld);
            }
            else if (t == typeof(Transform))
            {
                // Transforms never take the world placement, even for inWorld fields.
                value = Named(f.Name, _scope, _hidden).transform;
            }
            else if (t == typeof(Sprite) || t == typeof(AudioClip))
            {
                // Blank assets named after the field.
                value = t == typeof(Sprite) ? new Sprite(f.Name) : new AudioClip { name = f.Name };
            }
            else if (typeof(Component).IsAssignableFrom(t))
            {
                // Uses a component the script's own object already has; otherwise uses the named
                // object's, adding one if absent, so a Text field makes a named object holding a
                // Text.
                GameObject owner = _c.gameObject.GetComponent(t) ? _c.gameObject : Named(f.Name, _scope, _hidden, inWorld);
                value = owner.GetComponent(t) ?? owner.AddComponent(t);
            }
            // Fields of other types, such as numbers and lists, are left as they are.
            if (value != null)
            {
                f.SetValue(_c, value);
            }
        }
        return _c;
    }
}
