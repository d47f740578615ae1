/*
 * Builds the Castle level in code and drives it frame by frame. Start clears the engine, seeds
 * Random, names the layers and installs Build as the level builder before asking the engine to
 * load, so the engine calls Build now and again at any later scene load. Build creates each
 * top-level object through Make, which leaves it inactive and records it in roots, then sets the
 * scripts' fields and events, and only at its end activates those roots. Templates hang under a
 * separate inactive Prefabs object that is never put in roots. Run then advances a whole number of
 * frames.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

/// <summary>
/// The start's level: builds it as the scene file would hold it, with every field the scripts
/// leave to the inspector set and every event bound, then wakes it. Every scene load builds it
/// again.
/// </summary>
public static class Level
{
    public const string Name = "Castle";
    /// <summary>
    /// Layer numbers double as bit positions in the masks built below: 1 &lt;&lt; EnemyLayer is
    /// 256, 1 &lt;&lt; SoldierLayer 512, 1 &lt;&lt; PerimeterLayer 1024 and 1 &lt;&lt;
    /// ObstacleLayer 2048.
    /// </summary>
    public const int EnemyLayer = 8;
    public const int SoldierLayer = 9;
    public const int PerimeterLayer = 10;
    public const int ObstacleLayer = 11;

    /// <summary>
    /// Pixels per world unit: the camera sits at the origin, and screen pixel (960, 540) is world
    /// point (0, 0).
    /// </summary>
    public const float PixelsPerUnit = 100f;

    /// <summary>
    /// Top-level objects of the level being built, held inactive until Build ends; cleared at the
    /// start of each Build so the final loop only activates this build's objects.
    /// </summary>
    private static readonly List<GameObject> roots = new List<GameObject>();

    /// <summary>
    /// Resets the engine and loads the level.
    /// </summary>
    public static void Start(int seed)
    {
        // Reset comes first: it destroys every object and zeroes time and input, so the seed and
        // the build below start from the same state on each call.
        Engine.Reset();
        // Seeding after the reset gives the same Random sequence for the same seed.
        Random.InitState(seed);
        // Indexed by layer number, so these names line up with the constants used for layers and
        // masks below.
        LayerMask.layerNames[0] = "Default";
        LayerMask.layerNames[EnemyLayer] = "Enemy";
        LayerMask.layerNames[SoldierLayer] = "Soldier";
        LayerMask.layerNames[PerimeterLayer] = "HradPerimetr";
        LayerMask.layerNames[ObstacleLayer] = "Obstacle";
        // Set before LoadLevel, which calls LevelBuilder with the level name; a later scene load
        // reaches Build through the same field.
        Engine.LevelBuilder = Build;
        Engine.LoadLevel(Name);
    }

    public static void Run(float seconds)
    {
        // Whole frames of FrameTime: one second gives 1 / (1/60) = 60, less 0.001 is 59.999, and
        // the ceiling is 60, so float error just above 60 cannot add a 61st frame. Zero or
        // negative seconds give ceil(-0.001) = 0 frames.
        for (int i = 0; i < Mathf.CeilToInt(seconds / Engine.FrameTime - 0.001f); i++)
        {
            Engine.Frame();
        }
    }

    /// <summary>
    /// Inverse of the camera's mapping while the camera sits at x = y = 0: world (1, -2) gives
    /// screen (960 + 100, 540 - 200, 0) = (1060, 340, 0), a value Input.SetMouse can take.
    /// </summary>
    public static Vector3 ToScreen(float x, float y)
    {
        return new Vector3(Camera.ScreenWidth / 2f + x * PixelsPerUnit, Camera.ScreenHeight / 2f + y * PixelsPerUnit, 0f);
    }

    private static void Build(string name)
    {
        roots.Clear();
        // Not made through Make, so it never enters roots and the final loop never activates it;
        // the templates built under it stay inactive and serve only as sources for Instantiate.
        GameObject prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);

        GameObject cameraObject = Make("Main Camera", null, 0f, 0f, -10f);
        cameraObject.tag = "MainCamera";
        // Half the screen height in world units: 1080 / 100 / 2 = 5.4, so ScreenToWorldPoint maps
        // one pixel to 2 * 5.4 / 1080 = 0.01 units, matching PixelsPerUnit and ToScreen.
        cameraObject.AddComponent<Camera>().orthographicSize = Camera.ScreenHeight / PixelsPerUnit / 2f;

        SimpleSoundManager sound = Make("SoundManager", null, 0f, 0f).AddComponent<SimpleSoundManager>();
        sound.initialPoolSize = 2;
        sound.soundClips = new List<SoundClip>();
        // One silent half-second clip per SoundEvent value (22050 samples at 44100 Hz), so each
        // event has a clip; only UnitMove and Sacraficing loop.
        foreach (SoundEvent soundEvent in Enum.GetValues(typeof(SoundEvent)))
        {
            bool loops = soundEvent == SoundEvent.UnitMove || soundEvent == SoundEvent.Sacraficing;
            AudioClip clip = AudioClip.Create(soundEvent.ToString(), 22050, 1, 44100, false);
            sound.soundClips.Add(new SoundClip { soundEvent = soundEvent, clips = new List<AudioClip> { clip }, loop = loops });
        }

        // Prefabs
        GameObject tile2 = Tile(prefabs.transform, "HealthTile2", 2, new Color(0.9f, 0.2f, 0.2f, 1f));
        GameObject tile4 = Tile(prefabs.transform, "HealthTile4", 4, new Color(0.6f, 0.1f, 0.1f, 1f));
        // The button the tile manager receives as specialObject; it is itself a health
        // RewardObject.
        GameObject healthButton = Make("HealthButton", prefabs.transform, 0f, 0f);
        Box(healthButton, 0.4f, 0.4f);
        RewardObject healthReward = healthButton.AddComponent<RewardObject>();
        healthReward.rewardCategory = RewardCategory.Health;
        healthReward.isHealthButton = true;
        healthReward.hoverAnimationType = RewardObject.HoverAnimationType.Type1;

        // Arguments are speed, health, damage to the castle and sacrifice value: the fast enemy
        // moves at 1.5 with 10 health, the slow one at 0.6 with 25 health and does twice the
        // damage.
        GameObject fastEnemy = Enemy(prefabs.transform, "FastEnemy", 1.5f, 10f, 1, 1);
        GameObject slowEnemy = Enemy(prefabs.transform, "SlowEnemy", 0.6f, 25f, 2, 2);
        // The two soldier prefabs differ only in sacrifice value and health: 2 and 30 for Soldier,
        // 3 and 45 for Knight.
        GameObject soldier = Soldier(prefabs.transform, "Soldier", 2, 30f);
        GameObject knight = Soldier(prefabs.transform, "Knight", 3, 45f);
        List<GameObject> cardPrefabs = new List<GameObject>();
        // Reward cards Card1 to Card3, all Move, with sacrifice values 1 to 3; they stay under
        // Prefabs and go to the sacrifice manager as templates.
        for (int value = 1; value <= 3; value++)
        {
            cardPrefabs.Add(Card(prefabs.transform, "Card" + value, CardActionType.Move, value));
        }

        // The castle on its path
        GameObject path = Make("Path", null, 0f, 0f);
        // The castle starts at (-8, 1), left of the first waypoint at (-4, 1).
        GameObject hrad = Make("Hrad", null, -8f, 1f);
        hrad.tag = "Hrad";
        Box(hrad, 1.2f, 1.2f).isTrigger = true;
        hrad.AddComponent<Rigidbody2D>().gravityScale = 0f;
        hrad.AddComponent<Animator>();
        // Child of the castle, so the health tiles placed in it move with the castle; its local z
        // of -0.5 puts them nearer the camera than the castle's own box, and the engine gives
        // mouse messages to the collider with the lowest z.
        GameObject tileContainer = Make("Tiles", hrad.transform, -1.5f, 1f, -0.5f);
        GameObject perimeter = Make("Perimeter", hrad.transform, 0f, 0f);
        perimeter.layer = PerimeterLayer;
        // An uneven four-sided outline round the castle on the perimeter layer; the avoider's mask
        // 1 << 10 = 1024 selects just that layer.
        perimeter.AddComponent<PolygonCollider2D>().points = new[]
        {
            new Vector2(-1.5f, -1.1f), new Vector2(1.3f, -1.3f), new Vector2(1.6f, 1.2f), new Vector2(-1.2f, 1.4f)
        };
        PerimeterAvoider avoider = perimeter.AddComponent<PerimeterAvoider>();
        avoider.layerMask = 1 << PerimeterLayer;

        HradBehaviors castle = hrad.AddComponent<HradBehaviors>();
        HealthTileManager tiles = hrad.AddComponent<HealthTileManager>();
        // Both links are set before the roots are activated, so they are in place when the two
        // components wake.
        castle.tileManager = tiles;
        tiles.hrad = castle;
        tiles.healthTilePrefabs = new List<GameObject> { tile2, tile4 };
        tiles.tileContainer = tileContainer.transform;
        tiles.specialObject = healthButton;
        PathFollower follower = hrad.AddComponent<PathFollower>();
        follower.pathParent = path.transform;
        // speed is a non-public field of PathFollower, so it is written through SetSerialized.
        SetSerialized(follower, "speed", 1f);
        // A second RewardObject, this one on the moving castle, buys soldiers.
        RewardObject soldierReward = hrad.AddComponent<RewardObject>();
        soldierReward.rewardCategory = RewardCategory.Soldier;
        soldierReward.isMovingObject = true;

        MainEnemySpawner enemySpawner = Make("EnemySpawner", null, 0f, 0f).AddComponent<MainEnemySpawner>();
        enemySpawner.castle = follower;
        enemySpawner.fastEnemyPrefabs = new List<GameObject> { fastEnemy };
        enemySpawner.slowEnemyPrefabs = new List<GameObject> { slowEnemy };
        // Waypoints are children of Path in the order made; the last two numbers are the fast and
        // slow enemies each one asks the spawner for, e.g. WayPoint2 at (0, -1) asks for one slow
        // enemy.
        WayPoint(path.transform, "WayPoint1", -4f, 1f, 1, 0, enemySpawner);
        WayPoint(path.transform, "WayPoint2", 0f, -1f, 0, 1, enemySpawner);
        WayPoint(path.transform, "WayPoint3", 4f, 1f, 1, 0, enemySpawner);
        WayPoint(path.transform, "WayPoint4", 8f, 0f, 0, 0, enemySpawner);

        // Soldiers and their spawner
        GameObject units = Make("Units", null, 0f, 0f);
        // Placed soldiers are copies of the prefab, made while Units is still an inactive root, so
        // they wake with the rest of the level.
        PlaceSoldier(soldier, units.transform, "Soldier1", -5f, -2.5f, avoider);
        PlaceSoldier(soldier, units.transform, "Soldier2", 1f, 2.5f, avoider);
        // The rock's box sits on the obstacle layer, the layer that each soldier's obstacleLayer
        // mask selects.
        GameObject rock = Make("Rock", null, -2f, -2.5f);
        rock.layer = ObstacleLayer;
        Box(rock, 0.8f, 0.8f);
        GameObject spawnerObject = Make("SoldierSpawner", null, 0f, 0f);
        SoldierSpawner soldierSpawner = spawnerObject.AddComponent<SoldierSpawner>();
        soldierSpawner.soldierPrefabs = new List<GameObject> { soldier, knight };
        soldierSpawner.spawnPoint = Make("SpawnPoint", spawnerObject.transform, -6f, -1f).transform;
        soldierSpawner.perimeterAvoider = avoider;

        // The deck
        GameObject deckObject = Make("Deck", null, 0f, 0f, -1f);
        DeckbuilderSystem deck = deckObject.AddComponent<DeckbuilderSystem>();
        deckObject.AddComponent<CardAnimationManager>();
        deck.drawPile = Make("DrawPile", deckObject.transform, -8f, -4.2f).transform;
        deck.handSlots = Make("HandSlots", deckObject.transform, 0f, -4.2f).transform;
        deck.discardPile = Make("DiscardPile", deckObject.transform, 8f, -4.2f).transform;
        deck.handSlotGap = 1.6f;
        deck.drawPileCountText = Text(deckObject.transform, "DrawCount", -8f, -3.2f);
        deck.discardPileCountText = Text(deckObject.transform, "DiscardCount", 8f, -3.2f);
        // The starting draw pile: eight cards named from their place and action, such as
        // Card4None. The value i % 3 + 1 cycles 1, 2, 3, so the eighth card (i = 7) is worth 2.
        CardActionType[] order =
        {
            CardActionType.Move, CardActionType.Attack, CardActionType.HradAttack, CardActionType.None,
            CardActionType.Move, CardActionType.Attack, CardActionType.Move, CardActionType.HradAttack
        };
        for (int i = 0; i < order.Length; i++)
        {
            Card(deck.drawPile, "Card" + (i + 1) + order[i], order[i], i % 3 + 1);
        }

        // Sacrifices and rewards
        SacrificeManager sacrifices = Make("SacrificeManager", null, 0f, 0f).AddComponent<SacrificeManager>();
        sacrifices.deckbuilderSystem = deck;
        sacrifices.sacrificeValueText = Text(sacrifices.transform, "Points", 0f, 4.8f);
        // The sacrifice manager gets the same soldier and tile prefabs used elsewhere, plus the
        // three reward cards.
        sacrifices.soldierPrefabs = new List<GameObject> { soldier, knight };
        sacrifices.cardPrefabs = cardPrefabs;
        sacrifices.healthPrefabs = new List<GameObject> { tile2, tile4 };
        GameObject altar = Make("Altar", null, 7f, -2.2f);
        // The altar is only tagged and given a box; no script is added to it.
        altar.tag = "SacrificeTarget";
        Box(altar, 1.2f, 1.2f);
        GameObject cardRewardObject = Make("CardReward", null, 8.5f, 3.5f);
        Box(cardRewardObject, 1f, 1f);
        RewardObject cardReward = cardRewardObject.AddComponent<RewardObject>();
        cardReward.rewardCategory = RewardCategory.Card;
        cardReward.minimumCost = 1;
        cardReward.hoverAnimationType = RewardObject.HoverAnimationType.Type2;

        GameObject buttonObject = Make("DrawButton", null, -8f, -2.8f);
        Box(buttonObject, 1f, 0.6f);
        Button button = buttonObject.AddComponent<Button>();
        // A fresh event is assigned before the listener is added, so DrawCard is its only
        // listener.
        button.onClick = new UnityEvent();
        button.onClick.AddListener(deck.DrawCard);

        HealthBarUI healthBar = Make("HealthBar", null, -8f, 4.8f).AddComponent<HealthBarUI>();
        healthBar.Width = 2f;
        healthBar.Height = 0.2f;
        // Made with a RectTransform and attached without keeping its world position; its transform
        // goes into HealthBarUI's non-public healthBar field.
        GameObject bar = new GameObject("Bar", typeof(RectTransform));
        bar.transform.SetParent(healthBar.transform, false);
        SetSerialized(healthBar, "healthBar", bar.transform);

        // Activating the roots last wakes the level only after every field and listener above is
        // set.
        foreach (GameObject root in roots)
        {
            root.SetActive(true);
        }
    }

    // Made inactive at the root, so that nothing wakes before the whole level is set.
    private static GameObject Make(string name, Transform parent, float x, float y, float z = 0f)
    {
        GameObject obj = new GameObject(name);
        // A parentless object is held inactive and recorded for the final loop in Build; a child
        // is left in its default state and so follows its root's activity.
        if (parent == null)
        {
            obj.SetActive(false);
            roots.Add(obj);
        }
        else
        {
            // false keeps the local values, so the position set below is relative to the parent.
            obj.transform.SetParent(parent, false);
        }
        obj.transform.localPosition = new Vector3(x, y, z);
        return obj;
    }

    private static PolygonCollider2D Box(GameObject obj, float width, float height)
    {
        // Adds a sprite renderer and a rectangle collider centred on the object: width 1 and
        // height 0.6 give corners (±0.5, ±0.3). The collider is returned so callers can make it a
        // trigger.
        obj.AddComponent<SpriteRenderer>();
        PolygonCollider2D box = obj.AddComponent<PolygonCollider2D>();
        float w = width / 2f;
        float h = height / 2f;
        box.points = new[] { new Vector2(-w, -h), new Vector2(w, -h), new Vector2(w, h), new Vector2(-w, h) };
        return box;
    }

    private static GameObject Highlight(GameObject owner, string name)
    {
        // An inactive child with its own sprite renderer, returned so the caller can hand it to a
        // script field.
        GameObject highlight = Make(name, owner.transform, 0f, 0f);
        highlight.AddComponent<SpriteRenderer>();
        highlight.SetActive(false);
        return highlight;
    }

    private static TextMeshPro Text(Transform parent, string name, float x, float y)
    {
        return Make(name, parent, x, y).AddComponent<TextMeshPro>();
    }

    private static void SetSerialized(object target, string field, object value)
    {
        // The field must be a non-public instance field found on the target's runtime type;
        // otherwise GetField returns null and the call throws NullReferenceException.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }

    private static GameObject Tile(Transform prefabs, string name, int health, Color color)
    {
        GameObject tile = Make(name, prefabs, 0f, 0f);
        // The colour goes on the renderer that Box has just added.
        Box(tile, 0.4f, 0.4f).GetComponent<SpriteRenderer>().color = color;
        TileHealth tileHealth = tile.AddComponent<TileHealth>();
        // Health, maximum health and sacrifice value are the same number, 2 or 4.
        tileHealth.maxHealthPerTile = health;
        tileHealth.currentHealth = health;
        SacrificeTarget target = tile.AddComponent<SacrificeTarget>();
        target.sacrificeValue = health;
        target.objectToActivateOnMouseOver = Highlight(tile, "Highlight");
        return tile;
    }

    private static GameObject Enemy(Transform prefabs, string name, float speed, float health, int damageToCastle, int value)
    {
        GameObject enemy = Make(name, prefabs, 0f, 0f);
        enemy.layer = EnemyLayer;
        Box(enemy, 0.5f, 0.5f);
        enemy.AddComponent<Rigidbody2D>().gravityScale = 0f;
        enemy.AddComponent<Animator>();
        enemy.AddComponent<HealthSystem>().maxHealth = health;
        EnemyBehavior behavior = enemy.AddComponent<EnemyBehavior>();
        behavior.speed = speed;
        behavior.minimumDistance = 0.6f;
        behavior.attackRange = 1.2f;
        behavior.damageToSoldier = 5f;
        behavior.damageToCastle = damageToCastle;
        behavior.attackCooldown = 3f;
        behavior.sacrificeValue = value;
        // Mask 1 << 9 = 512 selects only the soldier layer.
        behavior.soldierLayer = 1 << SoldierLayer;
        enemy.AddComponent<DestroyOnHradDeath>();
        return enemy;
    }

    private static GameObject Soldier(Transform prefabs, string name, int value, float health)
    {
        GameObject soldier = Make(name, prefabs, 0f, 0f);
        // Tagged Selectable and put on the soldier layer that the enemies' soldierLayer mask
        // selects.
        soldier.tag = "Selectable";
        soldier.layer = SoldierLayer;
        Box(soldier, 0.6f, 0.6f);
        Rigidbody2D body = soldier.AddComponent<Rigidbody2D>();
        body.linearDamping = 10f;
        soldier.AddComponent<Animator>();
        UnitController unit = soldier.AddComponent<UnitController>();
        unit.moveSpeed = 3f;
        unit.attackRange = 1.5f;
        unit.enemyLayer = 1 << EnemyLayer;
        unit.obstacleLayer = 1 << ObstacleLayer;
        unit.selectionIndicator = Highlight(soldier, "Selection");
        soldier.AddComponent<HealthSystem>().maxHealth = health;
        SacrificeTarget target = soldier.AddComponent<SacrificeTarget>();
        target.sacrificeValue = value;
        target.objectToActivateOnMouseOver = Highlight(soldier, "Highlight");
        return soldier;
    }

    private static void PlaceSoldier(GameObject prefab, Transform parent, string name, float x, float y, PerimeterAvoider avoider)
    {
        // The copy is renamed because the engine names a copy after its original with (Clone)
        // appended.
        GameObject soldier = Object.Instantiate(prefab, parent);
        soldier.name = name;
        soldier.transform.localPosition = new Vector3(x, y, 0f);
        // Set on the placed copy, since the soldier prefab was made before the perimeter and its
        // avoider existed.
        soldier.GetComponent<UnitController>().specialObstacleToAvoid = avoider;
    }

    private static GameObject Card(Transform parent, string name, CardActionType action, int value)
    {
        GameObject card = Make(name, parent, 0f, 0f);
        Box(card, 1f, 1.4f);
        card.AddComponent<CardDragAndDrop>().cardActionType = action;
        CardHoverEffect hover = card.AddComponent<CardHoverEffect>();
        hover.outlineObject = Highlight(card, "Outline").transform;
        SacrificeTarget target = card.AddComponent<SacrificeTarget>();
        target.sacrificeValue = value;
        target.objectToActivateOnMouseOver = Highlight(card, "Highlight");
        return card;
    }

    private static void WayPoint(Transform path, string name, float x, float y, int fast, int slow, MainEnemySpawner spawner)
    {
        GameObject point = Make(name, path, x, y);
        Box(point, 0.6f, 0.6f).isTrigger = true;
        WayPoint wayPoint = point.AddComponent<WayPoint>();
        wayPoint.numFastEnemies = fast;
        wayPoint.numSlowEnemies = slow;
        CastleTrigger trigger = point.AddComponent<CastleTrigger>();
        // A new event with two listeners, run in the order added: first the spawner gets this
        // waypoint, then a log line. The lambdas capture wayPoint, name and the two counts.
        trigger.onCastleTrigger = new UnityEvent();
        trigger.onCastleTrigger.AddListener(() => spawner.Spawn(wayPoint));
        trigger.onCastleTrigger.AddListener(() => Debug.Log($"[Level] Castle entered {name}: {fast} fast and {slow} slow enemies"));
    }
}
