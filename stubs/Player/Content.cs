// Stand-in for the editor-made scenes and prefabs: the plain scenes `_preload`, `lobby` and `game`,
// every prefab the scripts name, the tile assets and the levels, built in code. Art is blank.
using System;
using System.Collections.Generic;
using Cinemachine;
using UnityEngine;
using UnityEngine.InputSystem;

public static class Content
{
    const int Default = 0, IgnoreRaycast = 2, Water = 4, Terrain = 8, Enemies = 9;

    // Level text: '#' wall (Default box), 's' sand, 'x' stone, 'S' spawn, 'C' checkpoint, 'H' hidden
    // checkpoint, 'P' hopper spawner, 'T' tutorial hopper, '.' empty. The top line is the highest row.
    public static readonly string[][] Levels =
    {
        new[]
        {
            "################",
            "#xs............#",
            "#S..x........T.#",
            "#sssssssxssssss#",
            "#.ss....x......#",
            "#.....H.x.P....#",
            "#sssss.sxssssss#",
            "#.##############",
        },
        new[]
        {
            "##########",
            "#.....xxx#",
            "#S....xCx#",
            "#sssssxxx#",
            "#....P...#",
            "#ssssssss#",
            "##########",
        },
    };

    public static void Register()
    {
        var prefabs = Prefabs();
        Engine.AddScene("_preload", () => new[] { App(prefabs) });
        Engine.AddScene("lobby", () => new GameObject[0]);
        Engine.AddScene("game", Game);
    }

    static GameObject Obj(string name, GameObject parent = null, float x = 0, float y = 0, string tag = "Untagged", int layer = Default)
    {
        var g = new GameObject(name) { tag = tag, layer = layer };
        if (parent != null) g.transform.SetParent(parent.transform, false);
        g.transform.localPosition = new Vector3(x, y, 0);
        return g;
    }

    static T Add<T>(GameObject g, Action<T> set = null) where T : Component
    {
        var c = g.AddComponent<T>();
        set?.Invoke(c);
        return c;
    }

    static GameObject App(GdPrefabManager prefabs)
    {
        var app = Obj("_app");
        Add<App>(app);
        Add<GdNetwork>(app);
        Add<GdSfx>(app);
        Add<GdInput>(app, i =>
        {
            i.runAction = new InputAction("run"); i.lookAction = new InputAction("look"); i.jumpAction = new InputAction("jump");
            i.digAction = new InputAction("dig"); i.throwAction = new InputAction("throw"); i.doAction = new InputAction("do");
            i.menuAction = new InputAction("menu");
        });
        Add<GdGame>(app, g => g.levels = new List<GameObject> { Level(0), Level(1) });
        Add<GdPrefabManager>(app, p =>
        {
            foreach (var f in typeof(GdPrefabManager).GetFields()) f.SetValue(p, f.GetValue(prefabs));
        });
        foreach (var n in new[] { "Controls", "HourGlass", "one", "two" }) Obj(n, app);
        return app;
    }

    static IEnumerable<GameObject> Game()
    {
        var cam = Obj("Main Camera", tag: "MainCamera");
        cam.transform.position = new Vector3(4, 2, -10);
        Add<Camera>(cam);
        Add<CameraShaker>(Obj("Shaker", cam));
        var inventory = Obj("Inventory");
        Add<Inventory>(inventory);
        for (int i = 1; i <= 3; i++) Add<SpriteRenderer>(Obj("block" + i, inventory, i));
        var helper = Obj("GhostBlockHelper");
        Add<SpriteRenderer>(helper);
        return new[] { cam, inventory, helper };
    }

    static GameObject Effect(string name, float shake = 0)
    {
        var g = Obj(name);
        Add<AutoKill>(g, k => k.secondsBeforeDeath = 0.5f);
        if (shake > 0) Add<AutoShaker>(g, s => { s.shakeAmount = shake; s.max = 0.6f; });
        return g;
    }

    static GameObject Hopper(string name, bool tutorial, Vector3 checkpoint = default)
    {
        var g = Obj(name, tag: "Enemy", layer: Enemies);
        Add<BoltEntity>(g);
        HopperBehaviour h = tutorial ? Add<TutorialHopperBehaviour>(g, t => t.checkpointPosition = checkpoint) : Add<HopperBehaviour>(g);
        h.walkForce = 10; h.jumpForce = 8; h.maxSpeed = 2;
        Add<Rigidbody2D>(g);
        Add<BoxCollider2D>(g, b => b.size = new Vector2(0.8f, 0.8f));
        var sprite = Obj("HopperSprite", g);
        Add<SpriteRenderer>(sprite);
        Add<Animator>(sprite);
        Add<SpriteRenderer>(Obj("helmet", sprite));
        return g;
    }

    static DiggerForegroundTile Tile(string name, bool diggable)
    {
        var block = Obj(name + "Block", tag: "Block", layer: Terrain);
        Add<TileBehaviour>(block);
        Add<BoxCollider2D>(block);
        var tile = ScriptableObject.CreateInstance<DiggerForegroundTile>();
        tile.name = name;
        tile.m_Prefab = block;
        tile.isDiggable = diggable;
        return tile;
    }

    static DiggerForegroundTile sand, stone;

    static GdPrefabManager Prefabs()
    {
        var p = new GameObject("prefabs").AddComponent<GdPrefabManager>();
        sand = Tile("sand", true);
        stone = Tile("stone", false);
        p.GhostBlock = Tile("GhostBlock", true);
        p.LevelCheckpoint = Tile("LevelCheckpoint", false);

        p.digEffect = Effect("DigEffect", 0.2f);
        p.diggerDrownEffect = Effect("DiggerDrownEffect", 0.5f);
        p.enemyDeathEffect = Effect("EnemyDeathEffect", 0.4f);
        p.collectEffect = Effect("CollectEffect");
        p.hopperPop = Effect("HopperPop", 0.3f);
        p.slashEffect = Effect("SlashEffect");
        p.tiltEffect = Effect("TiltEffect", 0.3f);

        p.hopper = Hopper("Hopper", false);

        var selector = p.characterSelector = Obj("CharacterSelector");
        Add<BoltEntity>(selector);
        Add<CharacterSelectionScreen>(selector);
        Obj("OwnArrow", selector, 0, 0.5f);
        Obj("OtherArrow", selector, 0, -0.5f);

        var digger = p.diggerCharacter = Obj("Digger");
        Add<BoltEntity>(digger);
        Add<DiggerBehaviour>(digger);
        Add<DiggerBody>(digger, b => { b.maxSpeed = 4; b.minSpeed = 0.5f; b.jumpForce = 12; b.walkForce = 1; b.xDrag = 20; });
        var diggerSprite = Obj("DiggerSprite", digger);
        Add<SpriteRenderer>(diggerSprite);
        Add<Animator>(diggerSprite);
        Obj("Shield", digger).SetActive(false);
        Obj("light", digger);
        Add<ParticleSystem>(Obj("dust", digger, 0, -0.5f));
        var thrower = Obj("Shovel", digger, 0.3f);
        Add<SpriteRenderer>(thrower);
        Add<ShovelThrower>(thrower, t => t.shootForce = 6);

        var ghost = p.ghostCharacter = Obj("Ghost");
        Add<BoltEntity>(ghost);
        Add<GhostBehaviour>(ghost);
        Add<GhostBody>(ghost, b => { b.maxSpeed = 5; b.moveForce = 3; b.gravityScale = 1; b.dragMax = 20; b.dashCooldown = 1; b.dashSpeed = 12; });
        var ghostSprite = Obj("GhostSprite", ghost);
        Add<SpriteRenderer>(ghostSprite);
        Add<Animator>(ghostSprite);
        Add<ParticleSystem>(Obj("dashEffect", ghost));
        Add<ParticleSystem>(Obj("sweat", ghost));
        Obj("Direction Light", ghost);
        Obj("Body Light", ghost);

        var ball = p.ball = Obj("Ball");
        Add<BallBody>(ball, b => { b.chainLength = 2; b.gravityScale = 1; b.maxVelocity = 10; b.bouncyness = 0.5f; });
        for (int i = 0; i < 3; i++) Add<SpriteRenderer>(Obj("link" + i, ball));

        var shovel = p.shovelProjectile = Obj("ShovelProjectile");
        Add<BoltEntity>(shovel);
        Add<ShovelProjectile>(shovel, s => { s.straightSprite = new Sprite(); s.diagonalSprite = new Sprite(); });
        Add<Rigidbody2D>(shovel);
        Add<SpriteRenderer>(Obj("sprite", shovel));
        Add<BoxCollider2D>(Obj("collider", shovel, layer: IgnoreRaycast), b => b.size = new Vector2(0.5f, 0.5f));

        var lava = p.lavaPlane = Obj("LavaPlane", layer: Water);
        Add<BoltEntity>(lava);
        Add<LavaPlane>(lava, l =>
        {
            l.shakeCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1), new Keyframe(1, 0));
            l.shakeFactor = 1;
            l.riseCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1.5f));
            l.riseInterval = 2;
            l.startHeightOffset = -3;
            l.maxActivity = 20;
            l.minActivity = 2;
        });
        Add<BoxCollider2D>(lava, b => { b.isTrigger = true; b.size = new Vector2(12, 20); b.offset = new Vector2(0, -10); });
        var lavaChild = Obj("Lava", lava);
        foreach (var n in new[] { "Bubbles", "EmbersBack", "EmbersFront" }) Add<ParticleSystem>(Obj(n, lavaChild));

        var bat = Obj("BatEnemy");
        Add<BoltEntity>(bat);
        Add<BatBehaviour>(bat);
        Add<SpriteRenderer>(Obj("sprite", bat));
        BoltNetwork.RegisterPrefab(BoltPrefabs.BatEnemy, bat);
        return p;
    }

    static GameObject Level(int index)
    {
        var rows = Levels[index];
        var level = Obj("Level" + index);
        Add<Grid>(level);
        Add<GridController>(level);
        var foreground = Add<UnityEngine.Tilemaps.Tilemap>(Obj("foreground", level));
        Add<UnityEngine.Tilemaps.Tilemap>(Obj("overlays", level));
        var walls = Obj("Walls", level);
        var checkpoint = Vector3.zero;
        for (int r = 0; r < rows.Length; r++)
            for (int x = 0; x < rows[r].Length; x++)
                if ("CH".IndexOf(rows[r][x]) >= 0) checkpoint = new Vector3(x + 0.5f, rows.Length - 1 - r + 0.5f, 0);
        for (int r = 0; r < rows.Length; r++)
            for (int x = 0; x < rows[r].Length; x++)
            {
                int y = rows.Length - 1 - r;
                float cx = x + 0.5f, cy = y + 0.5f;
                switch (rows[r][x])
                {
                    case '#': Add<BoxCollider2D>(Obj("wall", walls, cx, cy)); break;
                    case 's': foreground.SetTile(new Vector3Int(x, y, 0), sand); break;
                    case 'x': foreground.SetTile(new Vector3Int(x, y, 0), stone); break;
                    case 'S': Obj("SpawnPosition", level, cx, cy, "SpawnPosition"); break;
                    case 'C': Obj("Checkpoint", level, cx, cy, "Checkpoint"); break;
                    case 'H': Obj("HiddenCheckpoint", level, cx, cy, "Checkpoint"); break;
                    case 'T':
                        var tutorial = Hopper("TutorialHopper", true, checkpoint).transform;
                        tutorial.SetParent(level.transform, false);
                        tutorial.localPosition = new Vector3(cx, cy, 0);
                        break;
                    case 'P':
                        var spawner = Obj("HopperSpawner", level, cx, cy);
                        Add<BoltEntity>(spawner);
                        Add<HopperSpawner>(spawner, s => { s.spawnInterval = 6; s.maxHoppers = 2; });
                        Add<Animator>(Obj("sprite", spawner), a => a.entryState = "HopperSpawnerIdle");
                        break;
                }
            }
        var vcam = Obj("CM vcam", level, rows[0].Length / 2f, rows.Length / 2f);
        Add<CinemachineVirtualCamera>(vcam, v => v.Priority = 10);
        return level;
    }
}
