// The game's prefab assets and data files, as the engine's project would hold them: made once per
// process (Unity's prefabs outlive scene reloads, and Pooling keys its pools by prefab), then
// wired into the scene's components. Art is blank placeholders named after what holds them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// All state lives in static fields. EnsureCreated fills them at most once per process. Wire calls
/// it first and then copies those same instances onto whatever scene components it finds, so every
/// scene load shares one set of prefabs and assets.
/// </summary>
public static class Prefabs
{
    /// <summary>Cars the challenge list unlocks (Scene's challenge list).</summary>
    public static readonly string[] ChallengeCarCodes = { "C02", "C03" };

    // Track geometry (units; the base speed is 55 units/s, so a piece takes about 3 s).
    public const float TurnArcRadius = 40f;
    /// <summary>
    /// A quarter of the circle's circumference: with the 40-unit radius, 40 × π / 2 ≈ 62.8 units.
    /// TurnPoints computes its arc end the same way from whatever radius it is given.
    /// </summary>
    public static float TurnArcLength => TurnArcRadius * Mathf.PI / 2f;

    /// <summary>
    /// Set before any asset is built, so a call that throws part-way still counts as done and later
    /// calls return without building again.
    /// </summary>
    static bool created;

    /// <summary>
    /// The two CSV texts read in EnsureCreated. Rows parses the same text again to build the assets
    /// below, and Wire hands both texts to the inventory.
    /// </summary>
    static TextAsset carList, itemList;
    /// <summary>
    /// One prefab per car row with a non-empty asset name, in the order of the car rows.
    /// </summary>
    static GameObject[] cars;
    /// <summary>
    /// One more than the highest atlas index found in the rim asset names, and never fewer than
    /// one.
    /// </summary>
    static Material[] rimAtlasses;
    static HtrInventory.ItemAssetBucket[] itemBuckets;
    static HtrInventory.SpriteAssetBucket[] spriteBuckets;
    /// <summary>
    /// One chip sprite per name of HtrInventory.Rarity, in declaration order.
    /// </summary>
    static Sprite[] rarityChips;
    /// <summary>
    /// Given to the garage only when its own disabled-panel material is missing.
    /// </summary>
    static Material disabledPanel;

    /// <summary>
    /// Built in CreateTracks. The lead-up and end pieces are prefab roots carrying a BezierSpline
    /// and an HtrTrack; the finish line is only a renderer.
    /// </summary>
    static GameObject leadUp, endTrack, finishLine;
    static GameObject[] nufTracks;
    /// <summary>
    /// Three difficulty tiers, indexed by HtrLevel's pool progressions set in Wire. shortPool holds
    /// only straights and has empty turn arrays.
    /// </summary>
    static HtrLevel.TrackPool[] pools;
    static HtrLevel.TrackPool shortPool;
    static HtrProp[] spreadProps, followProps;

    /// <summary>
    /// Effect prefabs from CreateEffects and the garage tile from CreateGarageButton, handed to
    /// HtrGame, UI_Garage and Pooling in Wire.
    /// </summary>
    static GameObject skybox, driftLine, followEffects, explosion, deathLine, jumpLanding, garageButton;
    static GameObject[] driftEndBursts, tapBursts;
    /// <summary>
    /// One scheme per paint row, for HtrTrailer.
    /// </summary>
    static ColorSchemeCollection colorSchemes;

    /// <summary>
    /// Data files are looked up in a Data folder under the program's base directory, not under the
    /// working directory.
    /// </summary>
    static string DataPath(string file) => Path.Combine(AppContext.BaseDirectory, "Data", file);

    /// <summary>Creates every prefab and data asset, once per process.</summary>
    public static void EnsureCreated()
    {
        if (created)
            return;
        created = true;

        // Both texts must be loaded before CreateInventoryAssets, which parses them. The track,
        // effect and garage builders read none of the inventory fields, so their order among
        // themselves does not matter.
        carList = new TextAsset(File.ReadAllText(DataPath("cars.csv"))) { name = "cars" };
        itemList = new TextAsset(File.ReadAllText(DataPath("items.csv"))) { name = "items" };
        CreateInventoryAssets();
        CreateTracks();
        CreateEffects();
        garageButton = CreateGarageButton();
    }

    // ---------------------------------------------------------------- inventory

    static List<string[]> Rows(TextAsset list)
    {
        // Same format HtrInventory reads: a header row, then comma-separated rows.
        return list.text.Trim().Split('\n').Skip(1).Select(l => l.Trim().Split(',')).ToList();
    }

    /// <summary>
    /// Maps the first character of an item row's slot column to its bucket name. A slot letter
    /// missing from this table makes the dictionary indexer in CreateInventoryAssets throw.
    /// </summary>
    static readonly Dictionary<char, string> slotNames = new Dictionary<char, string>
    {
        { 'P', "Paint" }, { 'R', "Rims" }, { 'D', "Decal" }, { 'T', "Trail" }, { 'F', "Front" }, { 'M', "Middle" }, { 'B', "Back" },
    };

    /// <summary>
    /// Paint tints keyed by the item's name column; any paint name not listed here falls back to
    /// white.
    /// </summary>
    static readonly Dictionary<string, Color> paintColours = new Dictionary<string, Color>
    {
        { "Crimson", new Color(0.8f, 0.1f, 0.1f) }, { "Ocean", new Color(0.1f, 0.3f, 0.8f) }, { "Lime", new Color(0.5f, 0.9f, 0.1f) },
        { "Sunset", new Color(1f, 0.5f, 0.1f) }, { "Midnight", new Color(0.1f, 0.1f, 0.3f) }, { "Chrome", new Color(0.8f, 0.8f, 0.85f) },
        { "Gold", new Color(1f, 0.8f, 0.2f) },
    };

    /// <summary>
    /// Walks the item rows three times: first to count body kits per car, then to build item assets
    /// and icons, then to make colour schemes. Between the first two passes it builds the cars.
    /// Everything ends up in the static fields read by Wire.
    /// </summary>
    static void CreateInventoryAssets()
    {
        var carRows = Rows(carList);
        var itemRows = Rows(itemList);

        // Body kits per car and slot, from the kit rows' "car-index" asset column.
        var kitCounts = new Dictionary<string, int>();
        // Only the kit slots F, M and B are counted. Their asset name has the form car-index, so
        // the count per car and slot is the highest index seen plus one.
        foreach (var row in itemRows)
        {
            char slot = row[(int)HtrInventory.ItemField.Slot][0];
            if (slot == 'F' || slot == 'M' || slot == 'B')
            {
                var kit = row[(int)HtrInventory.ItemField.AssetName].Split('-');
                string key = kit[0] + slot;
                // Each row keeps the larger of the stored count and its own index plus one, so row
                // order does not matter. Example: rows C01-0 and C01-2 in slot F both use key C01F
                // and leave it at 3. int.Parse throws on a kit name whose second part is not a
                // number.
                kitCounts[key] = Math.Max(kitCounts.TryGetValue(key, out int n) ? n : 0, int.Parse(kit[1]) + 1);
            }
        }

        var carPrefabs = new List<GameObject>();
        var badges = new List<Sprite>();
        foreach (var row in carRows)
        {
            string asset = row[(int)HtrInventory.CarField.AssetName];
            // Car rows with no asset name get neither a prefab nor a badge, so the car and badge
            // lists stay the same length and in the same order.
            if (asset == string.Empty)
                continue;
            string code = row[(int)HtrInventory.CarField.Code];
            // A car with no kit rows for a slot still gets one kit, so each body-kit array on
            // HtrPlayer has at least one element.
            int Kits(char slot) => kitCounts.TryGetValue(code + slot, out int n) ? n : 1;
            carPrefabs.Add(CreateCar(asset, Kits('F'), Kits('M'), Kits('B')));
            badges.Add(NewSprite("CarBadge_" + row[(int)HtrInventory.CarField.Name]));
        }
        cars = carPrefabs.ToArray();

        // Item assets by slot (paints and decals are materials, trails are prefabs; rims use the
        // atlases and kits live on the cars), icons by slot, badges by car name.
        var assets = new Dictionary<string, List<UnityEngine.Object>>();
        var sprites = new Dictionary<string, List<Sprite>>();
        // Starts at one so that at least one rim atlas is made even with no rim rows.
        int atlasCount = 1;
        foreach (var row in itemRows)
        {
            string slot = slotNames[row[(int)HtrInventory.ItemField.Slot][0]];
            string asset = row[(int)HtrInventory.ItemField.AssetName];
            // Every slot seen gets an asset list and a sprite list, even if nothing is ever added
            // to them.
            if (!assets.ContainsKey(slot))
                assets[slot] = new List<UnityEngine.Object>();
            if (!sprites.ContainsKey(slot))
                sprites[slot] = new List<Sprite>();

            UnityEngine.Object made = null;
            switch (slot)
            {
                case "Paint":
                    var paint = NewMaterial(asset);
                    // The paint's tint comes from its name column, and every paint gets its own 4
                    // × 4 gradient texture named after the asset.
                    paint.SetColor("_Tint", paintColours.TryGetValue(row[(int)HtrInventory.ItemField.Name], out var c) ? c : Color.white);
                    paint.SetTexture("_Gradient", new Texture2D(4, 4) { name = "Gradient_" + asset });
                    made = paint;
                    break;
                case "Decal":
                    var decal = NewMaterial(asset);
                    // A decal whose asset name contains None keeps its material but gets no
                    // diffuse texture.
                    if (!asset.Contains("None"))
                        decal.SetTexture("_Diffuse", new Texture2D(4, 4) { name = asset });
                    made = decal;
                    break;
                case "Trail":
                    made = CreateTrail(asset);
                    break;
                case "Rims":
                    // Rim asset names start with an atlas index before a dash. A rim named 2-5
                    // raises the count to 3, so atlases 0, 1 and 2 exist.
                    atlasCount = Math.Max(atlasCount, int.Parse(asset.Split('-')[0]) + 1);
                    break;
            }
            // Unity's implicit bool check skips slots that made nothing, such as rims and kits.
            // The name check keeps one asset per name when several rows share it, so the first
            // row's object is the one kept.
            if (made && !assets[slot].Any(a => a.name == asset))
                assets[slot].Add(made);

            // Both icon columns feed the same per-slot sprite list, deduplicated by trimmed name;
            // blank cells add nothing.
            foreach (var field in new[] { HtrInventory.ItemField.Icon, HtrInventory.ItemField.ColorIcon })
            {
                string icon = row[(int)field].Trim();
                if (icon != string.Empty && !sprites[slot].Any(s => s.name == icon))
                    sprites[slot].Add(NewSprite(icon));
            }
        }
        // Badges form their own sprite bucket, in the same order as the car prefabs built above.
        sprites["Badges"] = badges;

        rimAtlasses = new Material[atlasCount];
        for (int i = 0; i < atlasCount; i++)
        {
            rimAtlasses[i] = NewMaterial("RimAtlas_" + i);
            rimAtlasses[i].SetTexture("_Diffuse", new Texture2D(4, 4) { name = "RimAtlas_" + i });
        }
        // Slots whose asset list stayed empty are left out of the item buckets. Every slot, Badges
        // included, still appears among the sprite buckets.
        itemBuckets = assets.Where(a => a.Value.Count > 0).Select(a => new HtrInventory.ItemAssetBucket { type = a.Key, assets = a.Value.ToArray() }).ToArray();
        spriteBuckets = sprites.Select(s => new HtrInventory.SpriteAssetBucket { type = s.Key, assets = s.Value.ToArray() }).ToArray();

        rarityChips = Enum.GetNames(typeof(HtrInventory.Rarity)).Select(r => NewSprite("RarityChip_" + r)).ToArray();
        // Named like a paint so HtrPlayer's "Carpaint_" swap can put the paint back afterwards.
        disabledPanel = NewMaterial("Carpaint_DisabledPanel");

        // One colour scheme per paint, for the trailer's car randomiser.
        var schemeHolder = EngineHost.CreatePrefab("ColorSchemes");
        // The collection sits on its own prefab root from EngineHost.CreatePrefab, like the other
        // assets, and is handed to HtrTrailer in Wire.
        colorSchemes = schemeHolder.AddComponent<ColorSchemeCollection>();
        // Only paint rows are used, in file order, and the paint code is column 0 of the row.
        // Tints cycle through 0 to 8, matching the nine or more tints Wire ensures on the
        // inventory. The fourth paint (i = 3) gets rim tint 3 and decal tint 12 % 9 = 3; the sixth
        // (i = 5) gets 5 and 20 % 9 = 2.
        colorSchemes.schemes = itemRows.Where(r => r[(int)HtrInventory.ItemField.Slot][0] == 'P')
            .Select((r, i) => new ColorSchemeCollection.ColorScheme { paintCode = r[0], rimTint = i % 9, decalTint = (i * 4) % 9 }).ToList();
    }

    /// <summary>A car with what HtrPlayer drives: drift, tilt and art pivots, wheels, body kits
    /// with "Carpaint_" body renderers, decal, trail holder, lights, speed lines, collider and a
    /// kinematic Rigidbody.</summary>
    static GameObject CreateCar(string name, int frontKits, int midKits, int backKits)
    {
        // The root holds the collider, the Rigidbody and HtrPlayer. The art is nested four levels
        // down as LaneOffset, Drift, Tilt, Art, so a transform set on an outer pivot carries
        // everything inside it.
        var car = EngineHost.CreatePrefab(name);
        var collider = car.AddComponent<BoxCollider>();
        collider.center = new Vector3(0f, 0.6f, 0f);
        // A box 1.8 wide, 1.2 high and 4 long, centred 0.6 up so that its bottom sits at the car's
        // origin.
        collider.size = new Vector3(1.8f, 1.2f, 4f);
        var body = car.AddComponent<Rigidbody>();
        // Kinematic and without gravity, so physics never moves the car and its position comes
        // only from code.
        body.isKinematic = true;
        body.useGravity = false;

        var lane = Child(car, "LaneOffset");
        var drift = Child(lane, "Drift");
        var tilt = Child(drift, "Tilt");
        var art = Child(tilt, "Art");
        var animator = art.AddComponent<Animator>();
        var paint = NewMaterial("Carpaint_Base");
        var trim = NewMaterial("Trim");

        // Builds one holder per slot with count kit children. All kits share the one paint and
        // trim materials, in that order, and only kit 0 starts active.
        GameObject[] Kits(string slot, int count, out MeshRenderer[] renderers)
        {
            var holder = Child(art, "Kits_" + slot);
            var kits = new GameObject[count];
            renderers = new MeshRenderer[count];
            for (int i = 0; i < count; i++)
            {
                kits[i] = Child(holder, slot + "_" + i);
                renderers[i] = Renderer<MeshRenderer>(kits[i], paint, trim);
                kits[i].SetActive(i == 0);
            }
            return kits;
        }
        var frontKitObjects = Kits("Front", frontKits, out var frontRenderers);
        var midKitObjects = Kits("Middle", midKits, out var midRenderers);
        var backKitObjects = Kits("Back", backKits, out var backRenderers);

        var wheels = Child(art, "Wheels");
        var tyre = NewMaterial("Tyre");
        var wheelTransforms = new List<Transform>();
        foreach (var w in new[] { "Wheel_Front_L", "Wheel_Front_R", "Wheel_Rear_L", "Wheel_Rear_R" })
        {
            // Wheels sit at x ±0.8 and z ±1.3, 0.35 up, which matches the wheelRadius given to
            // HtrPlayer below.
            var wheel = Child(wheels, w, new Vector3(w.EndsWith("L") ? -0.8f : 0.8f, 0.35f, w.Contains("Front") ? 1.3f : -1.3f));
            Renderer<MeshRenderer>(wheel, tyre);
            wheelTransforms.Add(wheel.transform);
        }
        var decal = Renderer<MeshRenderer>(Child(art, "Decal"), NewMaterial("Decal"));

        var lights = new Dictionary<string, List<GameObject>>();
        // Each kind gets a left and a right object, each with a TrailRenderer and its own material
        // named after the kind. The lists reach HtrPlayer's matching fields in L, R order.
        foreach (var kind in new[] { "ExhaustTrail", "HeadLight", "TailLight" })
        {
            lights[kind] = new List<GameObject>();
            foreach (var side in new[] { "L", "R" })
            {
                var light = Child(art, kind + "_" + side);
                Renderer<TrailRenderer>(light, NewMaterial(kind));
                lights[kind].Add(light);
            }
        }
        var exhaustPfx = Child(art, "ExhaustPfx", new Vector3(0f, 0.3f, -2.1f));
        exhaustPfx.AddComponent<ParticleSystem>();

        // Shadow, trail holder, drift-line locator, side trails and speed lines hang off the root
        // rather than the Art pivot, so the drift and tilt transforms do not carry them.
        var shadow = Child(car, "Shadow");
        Renderer<MeshRenderer>(shadow, NewMaterial("Shadow"));
        var trailHolder = Child(car, "TrailHolder", new Vector3(0f, 0.3f, -2f));
        var driftLineLocator = Child(car, "DriftLineLocator");
        var sideTrails = new[] { Child(car, "SideTrail_L", new Vector3(-0.9f, 0f, -1.3f)).transform, Child(car, "SideTrail_R", new Vector3(0.9f, 0f, -1.3f)).transform };
        var speedLines = Child(car, "SpeedLines", new Vector3(0f, 1f, 2f));
        var speedQuad = Child(speedLines, "SpeedLines_Quad");
        Renderer<MeshRenderer>(speedQuad, NewMaterial("SpeedLines"));
        var scrolling = speedQuad.AddComponent<ScrollingUVs>();

        // HtrPlayer is added only after the whole hierarchy exists. Some fields are assigned
        // directly and the rest by name through Set.
        var player = car.AddComponent<HtrPlayer>();
        player.driftTransform = drift.transform;
        player.tiltTransform = tilt.transform;
        player.laneOffsetTransform = lane.transform;
        player.artParentObject = art;
        player.animator = animator;
        player.exhaustTrails = lights["ExhaustTrail"];
        player.headLightTrails = lights["HeadLight"];
        player.tailLightTrails = lights["TailLight"];
        player.trailTransform = trailHolder.transform;
        Set(player, "driftLineLocator", driftLineLocator.transform);
        Set(player, "exhaustPfx", exhaustPfx);
        Set(player, "sideTrailHolders", sideTrails);
        Set(player, "speedLinesScrollingUvs", new[] { scrolling });
        Set(player, "wheelTransforms", wheelTransforms.ToArray());
        Set(player, "decalRenderer", decal);
        Set(player, "frontBodyRenderers", frontRenderers);
        Set(player, "midBodyRenderers", midRenderers);
        Set(player, "backBodyRenderers", backRenderers);
        Set(player, "frontBodyKits", frontKitObjects);
        Set(player, "midBodyKits", midKitObjects);
        Set(player, "backBodyKits", backKitObjects);
        Set(player, "shadowTransform", shadow.transform);
        // Plain numbers are boxed into Set. wheelRadius 0.35 equals the wheels' height above the
        // origin.
        Set(player, "explosionOffsetY", 0.5f);
        Set(player, "wheelRadius", 0.35f);
        return car;
    }

    static GameObject CreateTrail(string name)
    {
        var trail = EngineHost.CreatePrefab(name);
        Renderer<TrailRenderer>(trail, NewMaterial(name));
        trail.AddComponent<ParticleSystem>();
        return trail;
    }

    // ---------------------------------------------------------------- track

    /// <summary>Cubic Bezier points (3n+1) of a straight along +Z.</summary>
    static List<Vector3> Straight(Vector3 from, Vector3 dir, float length)
    {
        // Returns only the three points after from, at a third, two thirds and the full length, so
        // straights chained from a previous end keep the list at 3n+1 points. Example: from 0
        // forward with length 150 gives z = 50, 100, 150. Evenly spaced points on a line make the
        // measured segment length equal the given length.
        return new List<Vector3> { from + dir * (length / 3f), from + dir * (length * 2f / 3f), from + dir * length };
    }

    /// <summary>A lead-in straight, a quarter turn right (+X) or left (-X) and an exit straight.</summary>
    static List<Vector3> TurnPoints(float leadIn, float radius, float exit, bool right, out float arcStart, out float arcEnd)
    {
        // The sign of X for the turn: +1 turns right, -1 turns left.
        float side = right ? 1f : -1f;
        // 0.5523 is the usual cubic Bezier handle factor for a quarter circle, so the arc from s
        // to e stays close to a circle of the given radius.
        const float k = 0.5523f;
        var pts = new List<Vector3> { Vector3.zero };
        pts.AddRange(Straight(Vector3.zero, Vector3.forward, leadIn));
        // The arc starts at the end of the lead-in and ends one radius further ahead and one
        // radius to the side. Example: leadIn 50, radius 40, right gives s = (0, 0, 50) and e =
        // (40, 0, 90).
        var s = new Vector3(0f, 0f, leadIn);
        var e = new Vector3(side * radius, 0f, leadIn + radius);
        // The first handle continues along +Z from s and the second comes back along X from e, so
        // the curve leaves heading forward and arrives heading sideways.
        pts.Add(s + Vector3.forward * (k * radius));
        pts.Add(e - new Vector3(side * k * radius, 0f, 0f));
        pts.Add(e);
        // The result has 10 points: the start, three for the lead-in, three for the arc and three
        // for the exit.
        pts.AddRange(Straight(e, new Vector3(side, 0f, 0f), exit));
        arcStart = leadIn;
        // These distances use the ideal quarter-circle length, not the measured Bezier length.
        // Example: leadIn 50, radius 40 puts arcEnd at 50 + 62.8 ≈ 112.8.
        arcEnd = leadIn + radius * Mathf.PI / 2f;
        return pts;
    }

    /// <summary>Point and direction at a distance along the given cubic Bezier points.</summary>
    static void Along(List<Vector3> pts, float distance, out Vector3 position, out Quaternion rotation)
    {
        // Steps through four-point segments that share their end points, subtracting each
        // segment's measured length until the distance falls inside one. The last segment takes
        // whatever remains, with t clamped, so a distance past the end lands on the final point
        // and a negative one lands on the first point.
        for (int i = 0; i + 3 < pts.Count; i += 3)
        {
            float length = SegmentLength(pts, i);
            // i + 6 >= Count holds only for the last full segment.
            if (distance <= length || i + 6 >= pts.Count)
            {
                // t is a fraction of the measured length, not of the Bezier parameter. The two
                // agree only where the curve moves at an even rate, as on the evenly spaced
                // straights.
                float t = Mathf.Clamp01(distance / length);
                position = Bezier.GetPoint(pts[i], pts[i + 1], pts[i + 2], pts[i + 3], t);
                // The rotation faces along the curve's tangent, with world up.
                rotation = Quaternion.LookRotation(Bezier.GetFirstDerivative(pts[i], pts[i + 1], pts[i + 2], pts[i + 3], t));
                return;
            }
            distance -= length;
        }
        // Reached only when the list has fewer than four points.
        position = pts[pts.Count - 1];
        rotation = Quaternion.identity;
    }

    static float SegmentLength(List<Vector3> pts, int i)
    {
        float length = 0f;
        var last = pts[i];
        // Sums 32 chords, which can never be longer than the true curve. On the straights built
        // here the chords are exact.
        for (int s = 1; s <= 32; s++)
        {
            var p = Bezier.GetPoint(pts[i], pts[i + 1], pts[i + 2], pts[i + 3], s / 32f);
            length += (p - last).magnitude;
            last = p;
        }
        return length;
    }

    /// <summary>
    /// Total measured length of all segments. Props, triggers and jumps all use this same measure,
    /// so their distances agree with Along.
    /// </summary>
    static float Length(List<Vector3> pts)
    {
        float length = 0f;
        for (int i = 0; i + 3 < pts.Count; i += 3)
            length += SegmentLength(pts, i);
        return length;
    }

    /// <summary>A track piece: spline, road, turn renderers, prop locators; triggers are added by the callers.</summary>
    static HtrTrack CreateTrack(string name, List<Vector3> pts)
    {
        // Each piece is a prefab root. The spline points go in first, then HtrTrack is added with
        // empty lists that AddTurn, AddTaps and AddBoost append to.
        var go = EngineHost.CreatePrefab(name);
        var spline = go.AddComponent<BezierSpline>();
        SetSplinePoints(spline, pts.ToArray());
        var track = go.AddComponent<HtrTrack>();
        track.turns = new List<HtrTrack.Turn>();
        track.tapSections = new List<HtrTrack.TapSection>();
        track.boostTriggers = new List<BoostTrigger>();

        var road = Child(go, "Road");
        Renderer<MeshRenderer>(road, NewMaterial("Road"));
        // The road and props carry an EnvironmentColorElement with a colour type, which is how
        // they take environment tints.
        road.AddComponent<EnvironmentColorElement>().colorType = ColorTypes.Track;
        track.normalTurns = Renderer<MeshRenderer>(Child(go, "NormalTurns"), NewMaterial("Turns"));
        track.bonusTurns = Renderer<MeshRenderer>(Child(go, "BonusTurns"), NewMaterial("BonusTurns"));

        // Prop locators beside the road: a spread on both sides and a following line on the right.
        float length = Length(pts);
        var spread = Child(go, "PropsSpread");
        var follow = Child(go, "PropsFollowing");
        var spreadList = new List<Transform>();
        var followList = new List<Transform>();
        // Six spread locators at the middles of six equal stretches, alternating 14 units left and
        // right. On a 150-unit straight they sit at 12.5, 37.5 and so on up to 137.5, with the
        // even ones on the left.
        for (int i = 0; i < 6; i++)
        {
            Along(pts, length * (i + 0.5f) / 6f, out var p, out var r);
            // r turns the sideways offset into the road's frame, so on a turn the locators stay
            // beside the road.
            spreadList.Add(Child(spread, "Spread_" + i, p + r * new Vector3(i % 2 == 0 ? -14f : 14f, 0f, 0f)).transform);
        }
        // Four following locators at the middles of four equal stretches, all 10 units to the
        // right.
        for (int i = 0; i < 4; i++)
        {
            Along(pts, length * (i + 0.5f) / 4f, out var p, out var r);
            followList.Add(Child(follow, "Follow_" + i, p + r * new Vector3(10f, 0f, 0f)).transform);
        }
        track.propTransformsSpread = spreadList.ToArray();
        track.propTransformsFollowing = followList.ToArray();
        return track;
    }

    static T Trigger<T>(HtrTrack track, string name, List<Vector3> pts, float distance, Vector3 size) where T : Component
    {
        // The trigger is a child placed and turned to match the road at that distance, so its box
        // lies in the road's frame.
        Along(pts, distance, out var p, out var r);
        var go = Child(track.gameObject, name, p);
        go.transform.localRotation = r;
        var box = go.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = size;
        // Returns the added component of the requested type for the caller to configure.
        return go.AddComponent<T>();
    }

    static void AddTurn(HtrTrack track, List<Vector3> pts, float arcStart, float arcEnd, bool right)
    {
        // Turns are numbered by their index on this track, taken before the add, so each name is
        // unique.
        int n = track.turns.Count;
        // HtrTrack.SetDifficulty scales turn triggers to (7.5, 7.5, speed x 5), so these boxes end
        // up 15 units wide and deep: about a quarter second at the base speed.
        var start = Trigger<TurnTriggerStart>(track, "TurnStart_" + n, pts, arcStart, new Vector3(2f, 2f, 3f));
        start.rightTurn = right;
        var end = Trigger<TurnTriggerEnd>(track, "TurnEnd_" + n, pts, arcEnd, new Vector3(2f, 2f, 3f));
        track.turns.Add(new HtrTrack.Turn(start, end));
    }

    static void AddTaps(HtrTrack track, List<Vector3> pts, float from, int count, float spacing, bool boost)
    {
        // One section per call. Each tap box is 12 × 12 × 10 and is named by section and position.
        var section = new HtrTrack.TapSection { triggers = new List<TapTrigger>() };
        for (int i = 0; i < count; i++)
        {
            var tap = Trigger<TapTrigger>(track, "Tap_" + track.tapSections.Count + "_" + i, pts, from + i * spacing, new Vector3(12f, 12f, 10f));
            // Only the last tap of the section is marked last, and it triggers a boost only when
            // boost is set.
            SetTapTrigger(tap, i == count - 1, boost && i == count - 1);
            section.triggers.Add(tap);
        }
        track.tapSections.Add(section);
    }

    static void AddBoost(HtrTrack track, List<Vector3> pts, float from, float to)
    {
        // A boost is a start trigger and an end trigger, added to the track's list in that order.
        var start = Trigger<BoostTrigger>(track, "BoostStart", pts, from, new Vector3(12f, 12f, 10f));
        var end = Trigger<BoostTrigger>(track, "BoostEnd", pts, to, new Vector3(12f, 12f, 10f));
        SetBoostTrigger(start, true);
        SetBoostTrigger(end, false);
        track.boostTriggers.Add(start);
        track.boostTriggers.Add(end);
    }

    static GameObject StraightTrack(string name, float length)
    {
        // A plain straight: four points making one segment.
        var pts = new List<Vector3> { Vector3.zero };
        pts.AddRange(Straight(Vector3.zero, Vector3.forward, length));
        return CreateTrack(name, pts).gameObject;
    }

    /// <summary>Exit taps are followed by a jump, after an exit straight of the given length.</summary>
    static GameObject TurnTrack(string name, float leadIn, float radius, float exit, bool right, int exitTaps = 0)
    {
        // A jump is appended only when there are exit taps. The take-off distance is measured
        // before CreateTrack copies the points.
        var pts = TurnPoints(leadIn, radius, exit, right, out float a, out float b);
        float takeOff = exitTaps > 0 ? AddJumpPoints(pts, new Vector3(right ? 1f : -1f, 0f, 0f)) : 0f;
        var track = CreateTrack(name, pts);
        AddTurn(track, pts, a, b, right);
        if (exitTaps > 0)
        {
            // Exit taps start 25 past the arc end and are 20 apart. For the tap turns (leadIn 40,
            // radius 30, exit 75), arcEnd ≈ 40 + 47.1 = 87.1. The taps fall at ≈ 112.1, 132.1 and
            // 152.1, and the exit straight ends about 10 later at ≈ 162.1, where the ramp begins.
            AddTaps(track, pts, b + 25f, exitTaps, 20f, false);
            SetJump(track, takeOff);
        }
        return track.gameObject;
    }

    /// <summary>A straight with taps 30 units apart from 40 on, then a jump.</summary>
    static GameObject TapTrack(string name, int taps, bool boost)
    {
        var pts = new List<Vector3> { Vector3.zero };
        // Leaves room for the taps plus 15 units before the ramp. Three taps make a 115-unit
        // straight with taps at 40, 70 and 100; four taps make 145.
        pts.AddRange(Straight(Vector3.zero, Vector3.forward, 40f + (taps - 1) * 30f + 15f));
        // The jump points must be in the list before CreateTrack copies them into the spline.
        float takeOff = AddJumpPoints(pts, Vector3.forward);
        var track = CreateTrack(name, pts);
        AddTaps(track, pts, 40f, taps, 30f, boost);
        SetJump(track, takeOff);
        return track.gameObject;
    }

    /// <summary>
    /// Appends a jump along dir: a ramp 5 units high over 25, a drop back to the ground and a
    /// landing straight. Returns the distance of the ramp's top, where the car takes off.
    /// </summary>
    static float AddJumpPoints(List<Vector3> pts, Vector3 dir)
    {
        // The ramp rises 5 over 25 units of run, so its length is √(25² + 5²) ≈ 25.5. The drop
        // comes down over 5 units of run, and the landing straight runs 60 along dir.
        var from = pts[pts.Count - 1];
        var top = from + dir * 25f + Vector3.up * 5f;
        var ground = top + dir * 5f - Vector3.up * 5f;
        pts.AddRange(Straight(from, (top - from).normalized, (top - from).magnitude));
        // Measured right after the ramp is added, so it is the distance along the whole piece to
        // the ramp's top. For the 3-tap straight that is ≈ 115 + 25.5 = 140.5.
        float takeOff = Length(pts);
        pts.AddRange(Straight(top, (ground - top).normalized, (ground - top).magnitude));
        pts.AddRange(Straight(ground, dir, 60f));
        return takeOff;
    }

    /// <summary>The take-off stretch: the last 5 units of the ramp.</summary>
    static void SetJump(HtrTrack track, float takeOff)
    {
        // Replaces the spline's jumps with a single jump covering the last 5 units up to the
        // take-off point.
        Set(track.GetComponent<BezierSpline>(), "jumps", new[] { new BezierSpline.Jump { start = takeOff - 5f, end = takeOff } });
    }

    static GameObject BoostTrack(string name, float length)
    {
        var pts = new List<Vector3> { Vector3.zero };
        pts.AddRange(Straight(Vector3.zero, Vector3.forward, length));
        var track = CreateTrack(name, pts);
        // The boost runs from 40 units in to 40 before the end: on the 180-unit piece, from 40 to
        // 140.
        AddBoost(track, pts, 40f, length - 40f);
        return track.gameObject;
    }

    static void CreateTracks()
    {
        // The lead-up covers the countdown and the camera intro at the fastest car's full speed
        // (about 86 units/s for 5 s), so the car starts on it; end pieces are long and there are
        // several, so the finish line always lands on the laid road.
        leadUp = StraightTrack("Track_LeadUp", 450f);
        // The lead-up's 450 units cover the 86 × 5 = 430 of the countdown with 20 to spare.
        endTrack = StraightTrack("Track_End", 400f);
        // A separate set handed to HtrLevel's nufTracks: a right turn, a left turn with a shorter
        // lead-in, and a 3-tap straight ending in a jump.
        nufTracks = new[]
        {
            TurnTrack("Track_Nuf_TurnRight", 80f, TurnArcRadius, 60f, true),
            TurnTrack("Track_Nuf_TurnLeft", 60f, TurnArcRadius, 60f, false),
            TapTrack("Track_Nuf_Taps", 3, false),
        };

        // Each piece below is built once and placed in several pools, so the pools share the same
        // prefab instances.
        var straight = StraightTrack("Track_Straight", 150f);
        var taps = TapTrack("Track_Straight_Taps", 3, false);
        var boostTaps = TapTrack("Track_Straight_TapsBoost", 4, true);
        var boost = BoostTrack("Track_Straight_Boost", 180f);
        var wideLeft = TurnTrack("Track_Turn_Wide_L", 50f, TurnArcRadius, 50f, false);
        var wideRight = TurnTrack("Track_Turn_Wide_R", 50f, TurnArcRadius, 50f, true);
        var tightLeft = TurnTrack("Track_Turn_Tight_L", 40f, 30f, 40f, false);
        var tightRight = TurnTrack("Track_Turn_Tight_R", 40f, 30f, 40f, true);
        var tapLeft = TurnTrack("Track_Turn_Taps_L", 40f, 30f, 75f, false, 3);
        var tapRight = TurnTrack("Track_Turn_Taps_R", 40f, 30f, 75f, true, 3);

        // Three tiers from easy to hard. Tier 0 holds only the plain straight and wide turns; tier
        // 1 adds the tap straight and tight turns; tier 2 swaps the plain pieces for taps, boosts,
        // tight turns and tap turns. Wire's progressions index this array, so valid indices are 0
        // to 2.
        pools = new[]
        {
            Pool(new[] { straight }, new[] { wideLeft }, new[] { wideRight }),
            Pool(new[] { straight, taps }, new[] { wideLeft, tightLeft }, new[] { wideRight, tightRight }),
            Pool(new[] { taps, boostTaps, boost }, new[] { tightLeft, tapLeft }, new[] { tightRight, tapRight }),
        };
        // Short straights of 40 and 20 units with empty turn arrays, given to HtrLevel.shortPool.
        shortPool = Pool(new[] { StraightTrack("Track_Short_40", 40f), StraightTrack("Track_Short_20", 20f) }, new GameObject[0], new GameObject[0]);

        finishLine = EngineHost.CreatePrefab("FinishLine");
        Renderer<MeshRenderer>(finishLine, NewMaterial("FinishLine"));

        // Each prop is a prefab root with its renderer, a prop colour element, HtrProp and an
        // EventRelay whose target is the prop itself. overhead is set only for the arch.
        HtrProp Prop(string name, bool overhead)
        {
            var go = EngineHost.CreatePrefab(name);
            Renderer<MeshRenderer>(go, NewMaterial(name)).gameObject.AddComponent<EnvironmentColorElement>().colorType = ColorTypes.Prop;
            var prop = go.AddComponent<HtrProp>();
            go.AddComponent<EventRelay>().target = go;
            prop.overhead = overhead;
            return prop;
        }
        spreadProps = new[] { Prop("Prop_Tree", false), Prop("Prop_Rock", false), Prop("Prop_Arch", true) };
        followProps = new[] { Prop("Prop_Post", false), Prop("Prop_Light", false) };
    }

    static HtrLevel.TrackPool Pool(GameObject[] straight, GameObject[] left, GameObject[] right)
    {
        return new HtrLevel.TrackPool { straight = straight, leftTurning = left, rightTurning = right };
    }

    // ---------------------------------------------------------------- effects and UI

    static GameObject Particle(string name)
    {
        var go = EngineHost.CreatePrefab(name);
        go.AddComponent<ParticleSystem>();
        return go;
    }

    static void CreateEffects()
    {
        // The skybox turns its layers at different rates; its renderers take the sky tints.
        skybox = EngineHost.CreatePrefab("Skybox");
        var layers = new List<HtrSkybox.SkyboxLayer>();
        // The far layer turns at 0.1, the mid layer at 0.25 and the floor not at all. Each layer's
        // renderer gets its own sky colour type.
        foreach (var (layer, rate, type) in new[] { ("Sky_Far", 0.1f, ColorTypes.Sky), ("Sky_Mid", 0.25f, ColorTypes.SkyMid), ("Sky_Floor", 0f, ColorTypes.SkyFloor) })
        {
            var go = Child(skybox, layer);
            Renderer<MeshRenderer>(go, NewMaterial(layer)).gameObject.AddComponent<EnvironmentColorElement>().colorType = type;
            layers.Add(new HtrSkybox.SkyboxLayer { transform = go.transform, rotationMultiplier = rate });
        }
        skybox.AddComponent<HtrSkybox>().paralaxLayers = layers.ToArray();

        driftLine = EngineHost.CreatePrefab("DriftLine");
        driftLine.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
        Renderer<MeshRenderer>(driftLine, NewMaterial("DriftLine")).gameObject.AddComponent<EnvironmentColorElement>().colorType = ColorTypes.FollowLine;

        // Follow effects: a particle set and a trail set for each TrailEffectState (Off is empty).
        followEffects = EngineHost.CreatePrefab("FollowEffects");
        // Placed 0.2 up and 2 behind the origin of whatever it is attached to.
        followEffects.transform.localPosition = new Vector3(0f, 0.2f, -2f);
        ParticleSystem Pfx(string n) => Child(followEffects, n).AddComponent<ParticleSystem>();
        TrailRenderer Trail(string n, float x) => Renderer<TrailRenderer>(Child(followEffects, n, new Vector3(x, 0f, 0f)), NewMaterial(n));
        var trailL = Trail("Trail_L", -0.8f);
        var trailR = Trail("Trail_R", 0.8f);
        var trailCombo = Trail("Trail_Combo", 0f);
        // Both arrays are sized by the count of TrailEffectState values and indexed by each
        // state's integer value, so every value must lie between 0 and count - 1.
        var pfxSets = new EffectArray.PfxArray[Enum.GetValues(typeof(EffectArray.TrailEffectState)).Length];
        var trailSets = new EffectArray.TrailArray[pfxSets.Length];
        foreach (EffectArray.TrailEffectState state in Enum.GetValues(typeof(EffectArray.TrailEffectState)))
        {
            int i = (int)state;
            bool off = state == EffectArray.TrailEffectState.Off;
            bool combo = state == EffectArray.TrailEffectState.ComboDriving || state == EffectArray.TrailEffectState.ComboDrifting;
            // Off gets no particle system and an empty trail list; every other state gets its own
            // particle child.
            pfxSets[i].pfx = off ? new ParticleSystem[0] : new[] { Pfx("Pfx_" + state) };
            // The trail renderers are shared. The two side trails serve every state except Off,
            // and the combo states add the centre trail.
            trailSets[i].trails = off ? new List<TrailRenderer>() : combo ? new List<TrailRenderer> { trailL, trailR, trailCombo } : new List<TrailRenderer> { trailL, trailR };
        }
        var effects = followEffects.AddComponent<EffectArray>();
        Set(effects, "pfxSets", pfxSets);
        Set(effects, "trailSets", trailSets);

        explosion = Particle("Pfx_Explosion");
        deathLine = EngineHost.CreatePrefab("DeathLine");
        Renderer<MeshRenderer>(deathLine, NewMaterial("DeathLine"));
        jumpLanding = Particle("Pfx_JumpLanding");
        // One burst per drift rating (0 perfect, 1 late, 2 early); one per tap of a section.
        driftEndBursts = new[] { Particle("Pfx_DriftEnd_Perfect"), Particle("Pfx_DriftEnd_Late"), Particle("Pfx_DriftEnd_Early") };
        // Six tap bursts, named Pfx_Tap_0 to Pfx_Tap_5.
        tapBursts = Enumerable.Range(0, 6).Select(i => Particle("Pfx_Tap_" + i)).ToArray();
    }

    /// <summary>The garage list tile: a RectTransform root with GarageItemButton and what it shows.</summary>
    static GameObject CreateGarageButton()
    {
        // Every visible part sits on a RectTransform. The root gets its RectTransform before
        // anything else, and UiChild adds one to each child right after parenting it.
        var go = EngineHost.CreatePrefab("GarageItemButton");
        go.AddComponent<RectTransform>();
        GameObject UiChild(GameObject parent, string name)
        {
            var c = Child(parent, name);
            c.AddComponent<RectTransform>();
            return c;
        }
        var button = go.AddComponent<Button>();
        var anim = go.AddComponent<Animator>();
        var art = UiChild(go, "MainArt");
        var title = UiChild(go, "Title").AddComponent<Text>();
        var image = UiChild(art, "Image").AddComponent<Image>();
        var raw = UiChild(art, "RawImage").AddComponent<RawImage>();
        var carHolder = UiChild(go, "CarHolder");
        var isNew = UiChild(go, "NewNotification");
        isNew.AddComponent<Text>().text = "NEW";
        var rarity = UiChild(go, "Rarity").AddComponent<Image>();
        var tick = UiChild(go, "SelectedTick");
        tick.AddComponent<Text>().text = "equipped";
        // The equipped tick starts hidden, while the NEW text stays active.
        tick.SetActive(false);

        // GarageItemButton is added last and given the button, the animator and each child by
        // field.
        var tile = go.AddComponent<GarageItemButton>();
        tile.button = button;
        tile.itemAnim = anim;
        Set(tile, "mainArtHolder", art);
        Set(tile, "txtTitle", title);
        Set(tile, "image", image);
        Set(tile, "rawImage", raw);
        Set(tile, "carHolder", carHolder.transform);
        Set(tile, "newNotification", isNew);
        Set(tile, "disabledColor", new Color(0.4f, 0.4f, 0.4f, 1f));
        Set(tile, "rarityImage", rarity);
        Set(tile, "selectedTick", tick);
        return go;
    }

    // ---------------------------------------------------------------- wiring

    /// <summary>Assigns every prefab, data and asset reference on the scene's components.</summary>
    public static void Wire()
    {
        // Builds the assets on first use, so Wire can run on every scene load while reusing the
        // same instances.
        EnsureCreated();

        var inventory = UnityEngine.Object.FindObjectOfType<HtrInventory>();
        // Each section runs only when FindObjectOfType finds a component of that type; Unity's
        // bool check is false when none was found.
        if (inventory)
        {
            Set(inventory, "carList", carList);
            Set(inventory, "itemList", itemList);
            Set(inventory, "rimAtlasses", rimAtlasses);
            Set(inventory, "carAssetBucket", cars);
            Set(inventory, "itemAssetBuckets", itemBuckets);
            Set(inventory, "spriteBuckets", spriteBuckets);
            // The code names tint 8 (R00-8, R01-8, R02-8): at least nine tints.
            if (inventory.rimDecalTints == null || inventory.rimDecalTints.Length < 9)
            {
                // Ten named tints that replace the whole array when it holds fewer than nine. An
                // existing array of nine or more is left untouched.
                var names = new[] { "White", "Black", "Red", "Orange", "Yellow", "Green", "Cyan", "Blue", "Purple", "Pink" };
                var tints = new[] { Color.white, Color.black, Color.red, new Color(1f, 0.5f, 0f), Color.yellow, Color.green, new Color(0f, 1f, 1f), Color.blue, new Color(0.5f, 0f, 1f), new Color(1f, 0.4f, 0.7f) };
                // Names and colours are paired by index, so both arrays must keep the same length.
                inventory.rimDecalTints = names.Select((n, i) => new HtrInventory.Tint { name = n, tint = tints[i] }).ToArray();
            }
        }

        var level = UnityEngine.Object.FindObjectOfType<HtrLevel>();
        if (level)
        {
            Set(level, "trackPools", pools);
            level.shortPool = shortPool;
            Set(level, "leadUpTrack", leadUp);
            Set(level, "endTrack", endTrack);
            Set(level, "nufTracks", nufTracks);
            Set(level, "finishLine", finishLine);
            // Difficulty indexes into trackPools: easy first, then a loop of the harder pools.
            Set(level, "trackPoolProgression", new[] { 0, 0, 1, 0, 1, 1, 2, 1, 2 });
            // Both progressions use only indices 0, 1 and 2, matching the three pools.
            Set(level, "trackPoolProgressionFinalLoop", new[] { 1, 2, 2 });
            Set(level, "numEndTracks", 5);
            // The unboxing cast requires trackSwitchDelay to be a float field. A zero or negative
            // delay becomes 1.
            if ((float)Get(level, "trackSwitchDelay") <= 0f)
                Set(level, "trackSwitchDelay", 1f);
            // One set of pools per challenge (indexed by HtrGame.curChallengeMode).
            var challenge = UnityEngine.Object.FindObjectOfType<UI_ChallengeMode>();
            // At least one set per challenge car code, or more if the scene's challenge screen
            // lists more free cars. Example: with two codes and three free cars, three sets are
            // made.
            int challenges = Math.Max(ChallengeCarCodes.Length, challenge && challenge.freeCars != null ? challenge.freeCars.Length : 0);
            // Every challenge shares the same pools. Challenge 0 uses the progression 1, 2, 1, 2,
            // and every other challenge uses 2, 2, 1.
            Set(level, "challengePools", Enumerable.Range(0, challenges).Select(i => new HtrLevel.ChallengeMode
            {
                trackPools = pools,
                challengeTrackPoolProgression = i == 0 ? new[] { 1, 2, 1, 2 } : new[] { 2, 2, 1 },
            }).ToArray());
        }

        var game = UnityEngine.Object.FindObjectOfType<HtrGame>();
        if (game)
        {
            Set(game, "skyboxPrefab", skybox);
            game.driftLinePrefab = driftLine;
            game.followEffectsPrefab = followEffects;
            game.explosionPfx = explosion;
            game.deathLine = deathLine;
            game.jumpLandingPfx = jumpLanding;
            game.driftEndBurstPfx = driftEndBursts;
            game.tapBurstPfx = tapBursts;
            // The scene's own rarity chips are kept when there is at least one per rarity name.
            if (game.rarityChips == null || game.rarityChips.Length < rarityChips.Length)
                game.rarityChips = rarityChips;
        }

        var environment = UnityEngine.Object.FindObjectOfType<HtrEnvironment>();
        if (environment)
        {
            // Takes the transition by ref, so the assignment writes into the array element or
            // field itself. All environments, normal and challenge, get the same prop prefabs.
            void Props(ref HtrEnvironment.EnvironmentTransition env)
            {
                env.propSpreadPrefabs = spreadProps;
                env.propFollowPrefabs = followProps;
            }
            if (environment.environments != null)
                for (int i = 0; i < environment.environments.Length; i++)
                    Props(ref environment.environments[i]);
            if (environment.challengeEnvironments != null)
                for (int i = 0; i < environment.challengeEnvironments.Length; i++)
                    Props(ref environment.challengeEnvironments[i]);
            Props(ref environment.localChallengeEnvironment);
            // The type pattern fails on null, so a missing or empty fill list gets the defaults
            // 0.3, 0.5 and 0.8, while a non-empty one is kept.
            if (!(Get(environment, "propFillPercentages") is float[] fill) || fill.Length == 0)
                Set(environment, "propFillPercentages", new[] { 0.3f, 0.5f, 0.8f });
            if (!(Get(environment, "elevatedPropFillPercentages") is float[] elevated) || elevated.Length == 0)
                Set(environment, "elevatedPropFillPercentages", new[] { 0.2f, 0.4f });
        }

        var garage = UnityEngine.Object.FindObjectOfType<UI_Garage>();
        if (garage)
        {
            Set(garage, "buttonPrefab", garageButton);
            // Keeps any material the garage already has and fills in only a missing one.
            if (!garage.disabledPanelMaterial)
                garage.disabledPanelMaterial = disabledPanel;
        }
        // The garage tile is added only when no entry already holds this exact prefab instance, so
        // repeated Wire calls on the same Pooling add no duplicate.
        var pooling = UnityEngine.Object.FindObjectOfType<Pooling>();
        if (pooling)
        {
            if (pooling.poolableObjects == null)
                pooling.poolableObjects = new List<Pooling.PoolableObject>();
            if (!pooling.poolableObjects.Any(p => p.prefab == garageButton))
                pooling.poolableObjects.Add(new Pooling.PoolableObject { prefab = garageButton, poolSize = 12, overflowAction = Pooling.OverflowAction.GrowPool });
        }

        var trailer = UnityEngine.Object.FindObjectOfType<HtrTrailer>();
        // The trailer always gets the generated schemes, replacing any it had.
        if (trailer)
            trailer.colorSchemeCollection = colorSchemes;
    }

    // ---------------------------------------------------------------- helpers

    static GameObject Child(GameObject parent, string name, Vector3 localPosition = default)
    {
        // Parented before any component is added, so children of a prefab never come alive.
        var go = new GameObject(name);
        // worldPositionStays false keeps the local values relative to the parent. localPosition
        // then defaults to zero when no position is given.
        go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = localPosition;
        return go;
    }

    static Material NewMaterial(string name)
    {
        // Each call makes a new material, so materials are shared only where a caller passes the
        // same one twice, as the car's kits do with paint and trim.
        return new Material(Shader.Find("Standard")) { name = name };
    }

    static Sprite NewSprite(string name)
    {
        // The sprite and its 4 × 4 texture share the same name.
        return new Sprite { name = name, texture = new Texture2D(4, 4) { name = name } };
    }

    static T Renderer<T>(GameObject go, params Material[] materials) where T : Renderer
    {
        var r = go.AddComponent<T>();
        // sharedMaterials takes the array in the order given, so the argument order is the
        // material slot order.
        r.sharedMaterials = materials;
        return r;
    }

    /// <summary>
    /// Set and Get reach fields by name through Scene, for fields this class does not assign
    /// directly.
    /// </summary>
    static void Set(object target, string field, object value) => Scene.Set(target, field, value);

    static object Get(object target, string field) => Scene.Get(target, field);

    /// <summary>
    /// The spline's control points are written by name into its points field.
    /// </summary>
    static void SetSplinePoints(BezierSpline spline, Vector3[] points)
    {
        Set(spline, "points", points);
    }

    static void SetTapTrigger(TapTrigger tap, bool last, bool boost)
    {
        tap.lastInSection = last;
        tap.triggerBoost = boost;
    }

    static void SetBoostTrigger(BoostTrigger trigger, bool start)
    {
        // start selects TrackTrigger.Type.Start; otherwise the trigger becomes an End.
        trigger.type = start ? TrackTrigger.Type.Start : TrackTrigger.Type.End;
    }
}
