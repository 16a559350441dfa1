// The host's placeholder prefabs: blank stand-ins for the game's art (heroes, enemies, weapons,
// items, effects and rooms), each with the name the code compares, the components it gets and the
// children it looks up, and nothing more. Rooms are laid out as ../shared/rooms.md says.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

/// <summary>
/// Every builder here starts from Make and then adds to it with the helpers below: Path, Anim,
/// Trigger and Controller add children or components to an object already made. The builders that
/// set a layer call Layer last, so those children share their root's layer. The public builders
/// return arrays in a fixed order, with one object in each slot, even where a slot holds only a
/// bare object.
/// </summary>
static class Prefabs
{
    // Layers, as the project's settings name them (src/k/Layers.cs).
    const int Enemy = 8, PlayerLayer = 9, KillEnemy = 10, KillPlayer = 11, Pickups = 14;

    /// <summary>
    /// These are the suffixes that Anim puts a name in front of, sixteen in all, so a hero named
    /// alyssa gets alyssawalk, alyssashoot and so on through alyssadeath.
    /// </summary>
    static readonly string[] clips = { "walk", "shoot", "hurt", "fall", "magic", "attack", "intro", "idle", "jump", "run", "summon", "shoot2", "blast", "flame", "crates", "death" };

    public static GameObject Make(string name, GameObject parent = null, float x = 0, float y = 0, float z = 0)
    {
        GameObject g = new GameObject(name);
        // Passing false keeps the new object's identity local rotation and scale, so it takes on
        // its parent's frame instead of countering it. The position set next is local to the
        // parent, or the world position when there is no parent.
        if (parent != null) g.transform.SetParent(parent.transform, false);
        g.transform.localPosition = new Vector3(x, y, z);
        return g;
    }

    /// <summary>A child at a "a/b/c" path, made as needed.</summary>
    static GameObject Path(GameObject root, string path)
    {
        GameObject g = root;
        // Each part is looked up among g's direct children. A missing step is made one unit above
        // its parent, so a freshly made body/shoulderR/armR ends three units above root. A step
        // that already exists is reused, so several paths can share one body.
        foreach (string part in path.Split('/'))
        {
            Transform t = g.transform.Find(part);
            g = t != null ? t.gameObject : Make(part, g, 0, 1, 0);
        }
        return g;
    }

    static Animation Anim(GameObject g, string prefix, params string[] names)
    {
        // An Animation already on the object is reused, so repeated calls add clips to one
        // component. Each clip is empty and named prefix plus suffix: prefix enemybat1 and suffix
        // hurt give enemybat1hurt, while an empty prefix keeps the names as given.
        Animation a = g.GetComponent<Animation>() ?? g.AddComponent<Animation>();
        foreach (string n in names) a.AddClip(new AnimationClip(), prefix + n);
        return a;
    }

    static void Layer(GameObject g, int layer)
    {
        g.layer = layer;
        foreach (Transform t in g.transform) Layer(t.gameObject, layer);
    }

    static SphereCollider Trigger(GameObject g, float radius, float y)
    {
        // Each call adds another sphere rather than replacing one. The centre is raised by y in
        // local space, so radius 0.9 at y 1 spans heights 0.1 to 1.9.
        SphereCollider s = g.AddComponent<SphereCollider>();
        s.isTrigger = true;
        s.radius = radius;
        s.center = new Vector3(0, y, 0);
        return s;
    }

    static CharacterController Controller(GameObject g, float radius, float height)
    {
        CharacterController c = g.AddComponent<CharacterController>();
        c.radius = radius;
        c.height = height;
        // Half the height puts the capsule's base on the object's origin: height 2 gives centre 1
        // and a body from 0 to 2.
        c.center = new Vector3(0, height / 2, 0);
        return c;
    }

    /// <summary>Which layers never touch, as the project's collision matrix would say.</summary>
    public static void CollisionMatrix()
    {
        // Each row is a pair of layers that should not collide. A row naming one layer twice, such
        // as Enemy with Enemy, keeps members of that layer from hitting each other.
        int[,] ignore = { { PlayerLayer, KillEnemy }, { Enemy, KillPlayer }, { KillEnemy, KillEnemy }, { KillPlayer, KillPlayer }, { KillEnemy, KillPlayer },
            { Enemy, Enemy }, { Pickups, Enemy }, { Pickups, KillEnemy }, { Pickups, KillPlayer }, { Pickups, Pickups } };
        for (int i = 0; i < ignore.GetLength(0); i++) Physics.IgnoreLayerCollision(ignore[i, 0], ignore[i, 1]);
    }

    // ---- heroes ----

    public static GameObject[] Heroes()
    {
        // The list holds four heroes, then the same four as skins, so indices i and i + 4 share a
        // base name.
        string[] names = { "duberry", "edric", "bishop", "alyssa", "duberry_skin", "edric_skin", "bishop_skin", "alyssa_skin" };
        GameObject[] list = new GameObject[names.Length];
        for (int i = 0; i < names.Length; i++)
        {
            GameObject g = Make(names[i]);
            g.AddComponent<MeshRenderer>();
            Controller(g, 0.5f, 2f);
            // Splitting at the underscore drops _skin, so a skin takes its base hero's clip names:
            // bishop_skin gets bishopwalk.
            Anim(g, names[i].Split('_')[0], clips);
            Player p = g.AddComponent<Player>();
            Make("shootpos", g, 0, 1, 0.6f);
            // i % 4 == 1 holds only at 1 and 5, which are edric and edric_skin. Only these two get
            // a gunflash, linked through objLink.
            if (i % 4 == 1)
            {
                GameObject flash = Make("gunflash", g, 0, 1, 0.8f);
                flash.AddComponent<SpriteRenderer>();
                p.objLink = flash;
            }
            Layer(g, PlayerLayer);
            list[i] = g;
        }
        return list;
    }

    // ---- enemies ----

    static readonly string[] enemyNames = {
        "enemyzombie", "enemygoblinarcher", "spawner1", "enemybat1", "enemyshieldguard", "enemyknight", "enemywatcher", "enemybrock",
        "enemyshmeenus", "enemygiantrat", "enemyvampirebat", "", "enemyskavenger", "enemywallace", "turret1", "enemyspectre",
        "enemyumberto", "enemyspectre2", "enemyanuburak", "", "spawner1", "enemyzambarbone", "enemyslime", "enemygnome",
        "enemygrunter", "enemywizard", "enemyserpent", "enemybarker", "enemydeath", "enemycrab", "enemygogamel", "enemyabor",
        "enemymagnemmarghost", "bombbarrel1", "breakablecrate1", "breakablecrate2", "enemysquid" };

    /// <summary>
    /// Every name gets the same base: a renderer, a controller, a trigger sphere, clips, an Enemy
    /// component, and the arm and gun paths. Each name check below adds children only for its own
    /// enemy, and a name that matches none keeps only the base. Bosses that Room places are built
    /// here too, which is why names missing from enemyNames, such as enemywormulon, are checked.
    /// </summary>
    public static GameObject Enemy_(string name)
    {
        GameObject g = Make(name);
        g.AddComponent<MeshRenderer>();
        // The wormulon's routine keeps it a unit down (y -1), so its body stands a unit higher.
        float lift = name == "enemywormulon" ? 1 : 0;
        Controller(g, 0.6f, 2f).center += Vector3.up * lift;
        Trigger(g, 0.9f, 1f + lift);
        Anim(g, name, clips);
        Enemy e = g.AddComponent<Enemy>();
        // These are made for every enemy, so body/shoulderR/armR and gun exist whichever name is
        // built. Later paths reuse this body.
        Path(g, "body/shoulderR/armR");
        Path(g, "gun");
        if (name == "enemyshieldguard") Path(g, "body/shoulderL/armL/shieldholder/shield");
        if (name == "enemytreant") e.objLink = Make("treantroots", g);
        if (name == "enemywormulon")
        {
            // Two lasers of three parts each, from wormulonlaser1/wormulonlaser_0 through
            // wormulonlaser2/wormulonlaser_2, give six renderers in all under body/head.
            for (int l = 1; l <= 2; l++)
                for (int k = 0; k < 3; k++)
                    Path(g, "body/head/wormulonlaser" + l + "/wormulonlaser_" + k).AddComponent<MeshRenderer>();
            Trigger(Path(g, "body/leftshoulder"), 0.5f, 0);
            Trigger(Path(g, "body/rightshoulder"), 0.5f, 0);
        }
        if (name == "enemyknight")
        {
            // The knight's flail: an attachment that leaves its owner and follows it.
            GameObject flail = Make("flail", g, 1, 1, 0);
            Trigger(flail, 0.5f, 0);
            flail.AddComponent<Attachment>();
            Path(g, "knightbody/knightleftshoulder/knightleftarm/sword");
        }
        if (name == "enemybrock")
        {
            // The rock on a chain that its routine swings; the rock hits what it meets.
            Path(g, "body/shoulderL/armL/fistL");
            Make("chain", g);
            Trigger(Make("rock", g, 0, 1, 8), 0.5f, 0);
        }
        if (name == "enemyshmeenus") Path(g, "body/leftshoulder/leftarm");
        if (name == "enemywizard") Path(g, "Cube_002/rightshoulder_001/weapon");
        if (name == "enemyratking")
        {
            Path(g, "body/rightshoulder/rightarm");
            Path(g, "body/leftshoulder/leftarm/weapon");
        }
        // Layer runs last so that branch children, such as the knight's flail and the brock's
        // rock, are on the Enemy layer too.
        Layer(g, Enemy);
        return g;
    }

    public static GameObject[] Enemies()
    {
        GameObject[] list = new GameObject[enemyNames.Length];
        for (int i = 0; i < enemyNames.Length; i++)
        {
            string n = enemyNames[i];
            // An empty name still fills its slot, with a bare object named unused plus the index;
            // here that gives unused11 and unused19.
            if (n == "") { list[i] = Make("unused" + i); continue; }
            // spawner1 is listed at 2 and at 20. It is built here rather than through Enemy_, and
            // each listing makes its own object.
            if (n == "spawner1")
            {
                GameObject s = Make("spawner1");
                s.AddComponent<MeshRenderer>();
                s.AddComponent<BoxCollider>().size = new Vector3(2, 3, 2);
                Trigger(s, 1.2f, 1f);
                Anim(s, "", "spawner1hurt", "spawner1die");
                Make("Lightning Spark", s).AddComponent<ParticleSystem>();
                s.AddComponent<Spawner1>().maxHP = 20;
                Layer(s, Enemy);
                list[i] = s;
                continue;
            }
            list[i] = Enemy_(n);
        }
        return list;
    }

    // ---- weapons and effects ----

    static GameObject Fx(string name, int layer)
    {
        // Weapons and EffectList both use this. Each call makes a new object with a trigger sphere
        // of radius 1.5 centred at its origin.
        GameObject g = Make(name);
        Trigger(g, 1.5f, 0);
        g.AddComponent<Rigidbody>().isKinematic = true;
        // A blast deals damage and never dies of the hits it takes.
        g.AddComponent<FX>().dieState = 0;
        Layer(g, layer);
        return g;
    }

    public static GameObject[] Weapons()
    {
        // These are two shared blasts: every weapon's objDie refers to one of these two objects,
        // not to a copy of its own.
        GameObject playerFx = Fx("fxblast", KillEnemy), enemyFx = Fx("fxenemyblast", KillPlayer);
        // Types in enemyTypes go on KillPlayer and take the enemy blast. Every other type goes on
        // KillEnemy with the player blast.
        HashSet<int> enemyTypes = new HashSet<int> { 1, 2, 3, 4, 5, 6, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 40, 41, 42, 52, 53 };
        HashSet<int> controlled = new HashSet<int> { 1, 2, 8, 10, 11, 12, 13, 14, 15, 19, 32, 37, 43, 48, 52, 53 };
        GameObject[] list = new GameObject[54];
        for (int t = 0; t < list.Length; t++)
        {
            GameObject g = Make("weapon" + t);
            // Triggers sit just above the weapon's origin, so a weapon laid on the floor does not
            // touch it.
            float radius = t == 34 || t == 45 || t == 38 || t == 49 ? 2f : 0.3f;
            // Centring at radius + 0.05 puts the sphere's bottom 0.05 above the origin: radius 0.3
            // gives centre 0.35, and radius 2 gives centre 2.05.
            Trigger(g, radius, radius + 0.05f);
            g.AddComponent<Rigidbody>().isKinematic = true;
            if (controlled.Contains(t)) Controller(g, 0.2f, 0.4f).center = Vector3.zero;
            if (t >= 20 && t <= 31) Make("sprite", g).AddComponent<SpriteRenderer>();
            if (t == 33 || t == 44) Make("gun", g, 0, 1, 0);
            // The baker's crate has a box collider, which it turns off once it lands.
            if (t == 11) { BoxCollider b = g.AddComponent<BoxCollider>(); b.isTrigger = true; b.size = Vector3.one * 0.6f; b.center = new Vector3(0, 0.35f, 0); }
            // Types 35 and 46 get a wide 4 x 2 x 1 trigger box. Centre 1.05 with height 2 puts its
            // bottom at 0.05, like the spheres.
            if (t == 35 || t == 46) { BoxCollider b = g.AddComponent<BoxCollider>(); b.isTrigger = true; b.size = new Vector3(4, 2, 1); b.center = new Vector3(0, 1.05f, 0); }
            Weapon w = g.AddComponent<Weapon>();
            if (t == 2 || t == 41) w.walkSpeed = 0.13f;
            w.objDie = enemyTypes.Contains(t) ? enemyFx : playerFx;
            Layer(g, enemyTypes.Contains(t) ? KillPlayer : KillEnemy);
            list[t] = g;
        }
        return list;
    }

    public static GameObject[] EffectList()
    {
        GameObject[] list = new GameObject[8];
        for (int i = 0; i < list.Length; i++) list[i] = Make("fx" + i);
        list[0] = Fx("fxenemyburst", KillPlayer);
        return list;
    }

    public static GameObject[] SpawnList()
    {
        GameObject[] list = new GameObject[15];
        // Fifteen bare spawn objects are made first. The lines below replace some of them by
        // index, leaving slots 1, 3, 10 and 13 bare.
        for (int i = 0; i < list.Length; i++) list[i] = Make("spawn" + i);
        foreach (int i in new[] { 0, 8, 12 })
        {
            list[i] = Make("wallsolid" + i);
            BoxCollider b = list[i].AddComponent<BoxCollider>();
            // The box is 20 wide, 10 high and 1 deep, centred 5 up so it stands on its origin;
            // Wall copies these sizes.
            b.size = new Vector3(20, 10, 1);
            b.center = new Vector3(0, 5, 0);
        }
        foreach (int i in new[] { 5, 9, 11 }) list[i] = Make("door" + i);
        list[2] = Make("hitfx");
        list[6] = Make("deathfx");
        list[4] = Make("shield");
        list[4].AddComponent<BoxCollider>().size = new Vector3(1.5f, 2, 0.3f);
        list[4].GetComponent<BoxCollider>().isTrigger = true;
        list[4].AddComponent<Rigidbody>().isKinematic = true;
        list[4].AddComponent<SolidShield>().maxHP = 9999;
        Layer(list[4], Enemy);
        list[7] = Make("target1");
        Anim(list[7], "", "target1idle");
        list[14] = Make("arrowgreen");
        list[14].AddComponent<ArrowGreen>();
        return list;
    }

    // ---- items ----

    static GameObject Item(string name, float radius)
    {
        GameObject g = Make(name);
        Trigger(g, radius, 0.5f);
        Make("mesh", g).AddComponent<MeshRenderer>();
        Pickup p = g.AddComponent<Pickup>();
        p.teamID = -1;
        Layer(g, Pickups);
        return g;
    }

    public static GameObject[] Items()
    {
        // Twelve items in a fixed order. Names repeat (pickupweapon at 3, 4 and 8, pickuphoming at
        // 1 and 6, pickuppet at 5 and 7), but each slot is its own object. The flag has the
        // largest trigger, radius 1.5, and the coins the smallest, 0.8.
        return new[] { Item("flag", 1.5f), Item("pickuphoming", 1f), Item("pickupkey", 1f), Item("pickupweapon", 1f), Item("pickupweapon", 1f),
            Item("pickuppet", 1f), Item("pickuphoming", 1f), Item("pickuppet", 1f), Item("pickupweapon", 1f), Item("pickupcoin1", 0.8f),
            Item("pickupcoin", 0.8f), Item("pickupshield", 1f) };
    }

    // ---- rooms ----

    static Dictionary<string, string> exits;

    static string Exits(string key)
    {
        // The file in the program's base directory is read once, on first use, and the rooms
        // object's values are cached by name. Later calls only look up the cache.
        if (exits == null)
        {
            string file = System.IO.Path.Combine(AppContext.BaseDirectory, "rooms-exits.json");
            using (JsonDocument d = JsonDocument.Parse(File.ReadAllText(file)))
            {
                exits = new Dictionary<string, string>();
                foreach (JsonProperty p in d.RootElement.GetProperty("rooms").EnumerateObject()) exits[p.Name] = p.Value.GetString();
            }
        }
        string e;
        // A key with no entry gets F, the far edge only, so Room walls off the left and right
        // sides.
        return exits.TryGetValue(key, out e) ? e : "F";
    }

    /// <summary>A wall collider like wallsolid's, centred at (x, z) in the room's frame; a turned one runs along z.</summary>
    static void Wall(GameObject room, float x, float z, bool turned, float width = 20)
    {
        GameObject wall = Make("wall", room, x, 0, z);
        // A 90-degree turn about y makes the width run along z. For example, Wall(room, -10, 10,
        // true) closes the left edge, spanning z 0 to 20 at x -10.
        if (turned) wall.transform.localEulerAngles = new Vector3(0, 90, 0);
        BoxCollider b = wall.AddComponent<BoxCollider>();
        b.size = new Vector3(width, 10, 1);
        b.center = new Vector3(0, 5, 0);
    }

    /// <summary>A plain 6 x 6 area centred at (x, z) in the room's frame.</summary>
    static GameObject Area(GameObject room, float x, float z)
    {
        GameObject area = Make("area", room, x, 0, z);
        area.transform.localScale = new Vector3(6, 1, 6);
        return area;
    }

    /// <summary>A room: its bound (also the floor), its walls, then its exits; a boss room holds its boss instead.</summary>
    public static GameObject Room(string name, string exitKey, string boss = null)
    {
        GameObject room = Make(name);
        // Centre z 10 and scale 20 make the bound span x -10 to 10 and z 0 to 20, the frame that
        // the walls and arrows below use. y -0.5 with height 1 puts its top at 0.
        GameObject bound = Make("roomBound", room, 0, -0.5f, 10);
        bound.tag = "roomBound";
        bound.transform.localScale = new Vector3(20, 1, 20);
        bound.AddComponent<MeshRenderer>();
        bound.AddComponent<BoxCollider>();
        // Boss rooms skip the exits file and get no codes, so their left, right and far edges are
        // walled. bossroom7 is the exception and gets its own walls instead.
        string exitCodes = boss != null ? "" : Exits(exitKey);
        if (name == "bossroom7")
        {
            // Map 11's only room, root at (0, 0, -10): it takes in the hero's start at the origin
            // and setLandingPos's box (x -6..6, z 36..44), x -20..20 and z -10..50 in the world.
            bound.transform.localPosition = new Vector3(0, -0.5f, 30);
            bound.transform.localScale = new Vector3(40, 1, 60);
            Wall(room, -20, 30, true, 60);
            Wall(room, 20, 30, true, 60);
            Wall(room, 0, 0, false, 40);
            Wall(room, 0, 60, false, 40);
        }
        else
        {
            // Every edge that no exit leads through is closed; the entrance only in a starting room.
            if (!exitCodes.Contains('L')) Wall(room, -10, 10, true);
            if (!exitCodes.Contains('R')) Wall(room, 10, 10, true);
            if (!exitCodes.Contains('F') && !exitCodes.Contains('D')) Wall(room, 0, 20, false);
            if (name.StartsWith("startingroom")) Wall(room, 0, 0, false);
        }
        if (boss != null)
        {
            // Enemy_ builds the boss on its own, with all of Enemy_'s children. It is then moved
            // under the room at (0, 0, 4) locally.
            Enemy e = Enemy_(boss).GetComponent<Enemy>();
            e.transform.SetParent(room.transform, false);
            e.transform.localPosition = new Vector3(0, 0, 4);
            // The areas in its room that the boss picks random spots in.
            if (boss == "enemybaker") e.objLink = Area(room, 0, 10);
            if (boss == "enemywormulon") { e.objLink = Area(room, -6, 10); e.objLink2 = Area(room, 6, 10); }
            return room;
        }
        if (name == "startingroom0")
        {
            // A turning wall, and a turning platform that carries the hero standing on it.
            GameObject wall = Make("movingwall", room, -6, 0, 12);
            BoxCollider w = wall.AddComponent<BoxCollider>();
            w.size = new Vector3(6, 3, 1);
            w.center = new Vector3(0, 1.5f, 0);
            wall.AddComponent<MovingWall>().dieState = 0;
            GameObject platform = Make("platform", room, 6, 0, 12);
            BoxCollider pad = platform.AddComponent<BoxCollider>();
            pad.isTrigger = true;
            pad.size = new Vector3(3, 2, 3);
            pad.center = new Vector3(0, 1, 0);
            platform.AddComponent<MovingWall>().dieState = 0;
            platform.AddComponent<AttachPlatform>();
        }
        if (name == "room1_2")
        {
            GameObject area = Make("keyArea", room, 0, 0, 14);
            area.transform.localScale = new Vector3(6, 1, 6);
            area.AddComponent<MeshRenderer>();
            area.AddComponent<keyArea>();
        }
        // One arrow is made per code letter, in order. F and D both sit at the far edge (0, 0,
        // 20), with D turned 180 degrees. L and R sit on the side edges, turned -90 and 90. Any
        // other letter leaves an arrow at the room's origin.
        foreach (char c in exitCodes)
        {
            GameObject arrow = Make("doorArrow", room);
            arrow.tag = "doorArrow";
            if (c == 'F') { arrow.transform.localPosition = new Vector3(0, 0, 20); }
            if (c == 'D') { arrow.transform.localPosition = new Vector3(0, 0, 20); arrow.transform.localEulerAngles = new Vector3(0, 180, 0); }
            if (c == 'L') { arrow.transform.localPosition = new Vector3(-10, 0, 10); arrow.transform.localEulerAngles = new Vector3(0, -90, 0); }
            if (c == 'R') { arrow.transform.localPosition = new Vector3(10, 0, 10); arrow.transform.localEulerAngles = new Vector3(0, 90, 0); }
        }
        return room;
    }

    /// <summary>The rooms that Resources.Load finds by name.</summary>
    public static void RegisterRooms()
    {
        List<string> names = new List<string>();
        // This lists room1_0 to room1_12 without room1_11, room2_0 to room2_16, room3_0 to
        // room3_14, then six named room3 rooms: 12 + 17 + 15 + 6 = 50 rooms, each using its own
        // name as its exits key.
        for (int i = 0; i <= 12; i++) if (i != 11) names.Add("room1_" + i);
        for (int i = 0; i <= 16; i++) names.Add("room2_" + i);
        for (int i = 0; i <= 14; i++) names.Add("room3_" + i);
        foreach (string s in new[] { "lake", "waterfall", "bridge", "ruins", "camp", "graveyard" }) names.Add("room3_" + s);
        foreach (string n in names) Resources.Register(n, Room(n, n));
    }

    public static GameObject[] RoomList(string kind, int count, Func<int, string> boss)
    {
        GameObject[] list = new GameObject[count];
        // Rooms are named kind + room + i, such as bossroom3, and read their exits under kind +
        // Rooms[i], such as startingRooms[0]. Where boss(i) is null, the room is an ordinary one.
        for (int i = 0; i < count; i++) list[i] = Room(kind + "room" + i, kind + "Rooms[" + i + "]", boss(i));
        return list;
    }
}
