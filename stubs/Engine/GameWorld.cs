// Engine stand-in (not the real engine): Game (world map). Plain; it holds only what the game calls.
// WorldManager reads every level file once (Init) for the doors that link levels and the rooms of the PDA map.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AdvanceMath;

namespace TE
{
    /// <summary>The world: every level file in FileHandling.PathSpLevels is a room of the PDA map. Init reads the
    /// levels' doors (linking a door with no target to the door that names it as target), and loads the map objects,
    /// map polygons, obstacle areas and global listeners of each level into a throw-away scene.
    /// Map coordinates: world position rotated by -AngleOnMapCoordinates, × 0.02, + PositionOnMapCoordinates; the
    /// rooms are laid out side by side in file order.</summary>
    public static class WorldManager
    {
        const float MapScale = 0.02f, RoomPadding = 300f, RoomGap = 10f;
        static readonly List<MapRoomRenderData> rooms = new List<MapRoomRenderData>();
        static readonly List<MapRoom.ExtraPoly> worldEdges = new List<MapRoom.ExtraPoly>();
        static readonly Dictionary<string, DoorLinkageData> linkages = new Dictionary<string, DoorLinkageData>();
        static readonly List<KeyValuePair<string, IGlobalProgressChangeListener>> globalListeners = new List<KeyValuePair<string, IGlobalProgressChangeListener>>();

        public static bool IsCurrentlyInitializing { get; private set; }

        public static void Init()
        {
            IsCurrentlyInitializing = true;
            rooms.Clear();
            worldEdges.Clear();
            linkages.Clear();
            globalListeners.Clear();
            Scene previous = SceneManager.CurrentScene;
            try
            {
                if (Directory.Exists(FileHandling.PathSpLevels))
                {
                    float mapX = 0;
                    foreach (var file in Directory.GetFiles(FileHandling.PathSpLevels, "*" + FileHandling.FileExtensionLevel).OrderBy(f => f, StringComparer.Ordinal))
                        mapX = ReadLevel(Path.GetFileNameWithoutExtension(file), file, mapX) + RoomGap;
                }
                LinkDoors();
            }
            catch (Exception ex) { Log.Write("WorldManager could not read the levels: ", ex, DebugLevel.Warning); }
            finally
            {
                SceneManager.CurrentScene = previous;
                IsCurrentlyInitializing = false;
            }
            Log.Write("World: " + rooms.Count + " rooms.");
        }

        /// <summary>Reads one level into a room placed from mapX; returns the room's right edge on the map.</summary>
        static float ReadLevel(string level, string path, float mapX)
        {
            var room = new MapRoomRenderData { RoomKey = level, RoomNameKey = level, VisibleInMap = true };
            var doors = new DoorLinkageData();
            var positions = new List<Vector2D>();
            string[] lines = File.ReadAllLines(path);
            var mapLines = new string[lines.Length];
            for (int i = 0; i < lines.Length; i++)
            {
                List<string> tokens;
                try { tokens = ValueText.Tokenize(lines[i].Trim()); }
                catch (FormatException) { continue; }
                if (tokens.Count == 0 || tokens[0].StartsWith("#") || tokens[0].StartsWith("//")) continue;
                Type type = SerializationManager.GetEntityType(tokens[0]);
                if (type == null || typeof(GameControllerBase).IsAssignableFrom(type)) continue;
                var values = new Dictionary<string, string>();
                foreach (var t in tokens.Skip(1))
                {
                    int eq = t.IndexOf('=');
                    if (eq > 0) values[t.Substring(0, eq)] = t.Substring(eq + 1);
                }
                var pos = new Vector2D();
                string text;
                if (values.TryGetValue("Position", out text)) pos = Parse<Vector3D>(text).ToVector2D();
                positions.Add(pos);
                if (typeof(Door).IsAssignableFrom(type) && values.TryGetValue("DoorId", out text))
                {
                    string target;
                    values.TryGetValue("DoorTargetLevelName", out target);
                    doors.doorLinks[Parse<int>(text)] = new DoorLink
                    {
                        otherLevelName = string.IsNullOrEmpty(target) ? null : target,
                        otherDoorId = values.TryGetValue("DoorTargetId", out text) ? Parse<int>(text) : 0,
                        position = pos,
                    };
                }
                if (typeof(IMapRenderableObject).IsAssignableFrom(type) || typeof(IMapEdgePoly).IsAssignableFrom(type)
                    || typeof(IGlobalProgressChangeListener).IsAssignableFrom(type) || typeof(IPolygonEntity).IsAssignableFrom(type))
                    mapLines[i] = lines[i];
            }

            // Place the room: its content's bounding box, padded, starts at mapX.
            float minX = positions.Count == 0 ? 0 : positions.Min(v => v.X) - RoomPadding, maxX = positions.Count == 0 ? 0 : positions.Max(v => v.X) + RoomPadding;
            float minY = positions.Count == 0 ? 0 : positions.Min(v => v.Y) - RoomPadding, maxY = positions.Count == 0 ? 0 : positions.Max(v => v.Y) + RoomPadding;
            room.PositionOnMapCoordinates = new Vector2D(mapX - minX * MapScale, -(minY + maxY) * 0.5f * MapScale);
            room.Poly = new[] { room.ToMap(new Vector2D(minX, minY)), room.ToMap(new Vector2D(maxX, minY)),
                room.ToMap(new Vector2D(maxX, maxY)), room.ToMap(new Vector2D(minX, maxY)) };
            room.ColorFillPolygons.Add(new[] { room.Poly[0], room.Poly[1], room.Poly[2] });
            room.ColorFillPolygons.Add(new[] { room.Poly[0], room.Poly[2], room.Poly[3] });
            foreach (var d in doors.doorLinks.Values) d.position = room.ToMap(d.position);

            if (mapLines.Any(l => l != null)) LoadMapEntities(level, room, mapLines);
            rooms.Add(room);
            linkages[level] = doors;
            return room.Poly[1].X;
        }

        static T Parse<T>(string text) { return (T)ValueText.Parse(text, typeof(T)); }

        /// <summary>Creates the level's map objects, map polygons and global listeners (same line numbers as the level,
        /// so their UniqueIDs match) in a scene of their own.</summary>
        static void LoadMapEntities(string level, MapRoomRenderData room, string[] mapLines)
        {
            string temp = Path.Combine(Path.GetTempPath(), "world_" + System.Diagnostics.Process.GetCurrentProcess().Id + "_" + level + FileHandling.FileExtensionLevel);
            var scene = new Scene(new CullingSystemBruteForce());
            try
            {
                File.WriteAllLines(temp, mapLines.Select(l => l ?? ""));
                SceneManager.CurrentScene = scene;
                LevelFile.LoadFromFile(temp, null);
            }
            finally
            {
                SceneManager.RemoveScene(scene);
                try { File.Delete(temp); } catch (IOException) { }
            }
            scene.LevelName = level;
            foreach (var e in scene.GetEntityList())
            {
                var obj = e as IMapRenderableObject;
                if (obj != null)
                {
                    obj.RenderPosOnMap = room.ToMap(e.Position.ToVector2D());
                    room.RenderableObjects.Add(obj);
                }
                var edge = e as IMapEdgePoly;
                if (edge != null)
                {
                    edge.UpdatePoly();
                    e.EditorUpdate(0, 0);   // the outline in world space, as at a level start
                    var extra = new MapRoom.ExtraPoly
                    {
                        Poly = (edge.TransformedVertices ?? new Vector2D[0]).Select(room.ToMap).ToArray(),
                        Substracted = edge.SubstractedFromMapPolygon,
                        VisibleIfPlayerNotInSameRoom = edge.IsVisibleInMapIfPlayerNotInSameRoom,
                        CustomMapVisibilityScript = edge.CustomMapVisibilityScript,
                    };
                    room.Extrapolys.Add(extra);
                    worldEdges.Add(extra);
                }
                var area = e as IPolygonEntity;
                if (area != null && area.PolygonEntityExtraData != null && area.PolygonEntityExtraData.isObstacleArea)
                {
                    e.EditorUpdate(0, 0);
                    var data = area.PolygonEntityExtraData;
                    Vector2D[] outline = (area.TransformedVertices ?? new Vector2D[0]).Select(room.ToMap).ToArray();
                    if (outline.Length > 2)
                        room.Obstacles.Add(new MapRoom.ObstaclePoly
                        {
                            Magnet = new Magnet(),
                            EdgeVerts = outline,
                            PolyMapCollision = outline,
                            ColorFillPolygonVerts = PhysicsManager.Core.DecomposeConcave(outline),
                            Description = data.description,
                            VisibilityProgressKey = data.obstacleAreaVisiblityProgressKey,
                            InvertedProgressBehaviour = data.obstacleAreaInvertedProgressBehaviour,
                        });
                }
                var listener = e as IGlobalProgressChangeListener;
                if (listener != null) globalListeners.Add(new KeyValuePair<string, IGlobalProgressChangeListener>(level, listener));
            }
        }

        /// <summary>A door with no target leads back through the door that names it as its target. Each door with a
        /// target gets a door icon (DoorMapIconProvider's type) and a link line on the map.</summary>
        static void LinkDoors()
        {
            foreach (var level in linkages)
                foreach (var link in level.Value.doorLinks)
                {
                    if (link.Value.otherLevelName != null) continue;
                    foreach (var other in linkages)
                        foreach (var o in other.Value.doorLinks)
                            if (o.Value.otherLevelName == level.Key && o.Value.otherDoorId == link.Key && other.Key != level.Key)
                            {
                                link.Value.otherLevelName = other.Key;
                                link.Value.otherDoorId = o.Key;
                            }
                }
            foreach (var room in rooms)
            {
                var renderList = new List<DoorLinkRenderData>();
                foreach (var l in linkages[room.RoomKey].doorLinks.Values.Where(l => l.otherLevelName != null))
                {
                    Vector2D other = l.position;
                    DoorLinkageData o;
                    DoorLink back;
                    if (linkages.TryGetValue(l.otherLevelName, out o) && o.doorLinks.TryGetValue(l.otherDoorId, out back)) other = back.position;
                    var half = new Vector2D(0, 2);
                    renderList.Add(new DoorLinkRenderData
                    {
                        otherLevelName = l.otherLevelName,
                        ownUpperRenderPosition = l.position - half,
                        ownLowerRenderPosition = l.position + half,
                        otherUpperRenderPosition = other - half,
                        otherLowerRenderPosition = other + half,
                    });
                    AddDoorIcon(room, l);
                }
                room.DoorLinksRenderList = renderList.ToArray();
            }
        }

        static void AddDoorIcon(MapRoomRenderData room, DoorLink link)
        {
            if (DoorMapIconProvider.IconType == null) return;
            var scene = new Scene(new CullingSystemBruteForce());
            Scene previous = SceneManager.CurrentScene;
            SceneManager.CurrentScene = scene;
            try
            {
                var icon = (IDoorMapIcon)Activator.CreateInstance(DoorMapIconProvider.IconType);
                icon.TargetLevelName = link.otherLevelName;
                icon.CustomVisiblityScript = new DynamicValue();
                var obj = icon as IMapRenderableObject;
                if (obj != null)
                {
                    obj.RenderPosOnMap = link.position;
                    room.RenderableObjects.Add(obj);
                }
            }
            catch (Exception ex) { Log.Write("WorldManager: could not create a door map icon: ", ex, DebugLevel.Warning); }
            finally
            {
                SceneManager.RemoveScene(scene);
                SceneManager.CurrentScene = previous;
            }
        }

        /// <summary>Where the door leads when it names no target itself; false when the world has no link for it.</summary>
        public static bool GetDoorTarget(string levelName, int doorId, out string targetLevelName, out int targetDoorId)
        {
            targetLevelName = null;
            targetDoorId = 0;
            DoorLinkageData data;
            DoorLink link;
            if (levelName == null || !linkages.TryGetValue(levelName, out data) || !data.doorLinks.TryGetValue(doorId, out link)
                || link.otherLevelName == null)
                return false;
            targetLevelName = link.otherLevelName;
            targetDoorId = link.otherDoorId;
            return true;
        }

        public static DoorLinkageData GetDoorLinkageData(string levelName)
        {
            DoorLinkageData data;
            return levelName != null && linkages.TryGetValue(levelName, out data) ? data : null;
        }

        /// <summary>Texture keys of a level, for streaming ahead; the stand-in's textures are made on request, so none.</summary>
        public static List<string> GetTextureKeys(string levelName) { return null; }

        public static List<MapRoomRenderData> GetMapDrawList() { return rooms; }

        public static List<MapRoom.ExtraPoly> GetMapWorldEdgeList() { return worldEdges; }

        public static void OnLevelStart()
        {
            foreach (var l in globalListeners.ToArray()) l.Value.OnLevelStart();
        }

        /// <summary>Progress changes reach the global listeners of the other levels (the current level's own ones
        /// are in its scene).</summary>
        public static void OnProgressChanged(ProgressKeyEvent changeEvent)
        {
            string current = ScriptFunctions.GameController == null ? null : ScriptFunctions.GameController.CurrentLevelName;
            foreach (var l in globalListeners.ToArray())
                if (l.Key != current) l.Value.OnProgressChanged(changeEvent);
        }
    }

    public class DoorLinkageData
    {
        /// <summary>Door id in this level → where it leads.</summary>
        public Dictionary<int, DoorLink> doorLinks = new Dictionary<int, DoorLink>();
    }

    public class DoorLink
    {
        public string otherLevelName;
        public int otherDoorId;
        internal Vector2D position; // the door on the map
    }

    public class DoorLinkRenderData
    {
        public string otherLevelName;
        public Vector2D ownUpperRenderPosition, ownLowerRenderPosition, otherUpperRenderPosition, otherLowerRenderPosition;
    }

    public class MapRoom
    {
        public class ExtraPoly
        {
            public Vector2D[] Poly = new Vector2D[0];
            public bool Substracted;
            public bool VisibleIfPlayerNotInSameRoom = true;
            public DynamicValue CustomMapVisibilityScript;
        }

        public class ObstaclePoly
        {
            public Magnet Magnet;
            public Vector2D[] EdgeVerts = new Vector2D[0];
            public Vector2D[] PolyMapCollision = new Vector2D[0];
            public List<Vector2D[]> ColorFillPolygonVerts = new List<Vector2D[]>();
            public string Description;
            internal string VisibilityProgressKey;
            internal bool InvertedProgressBehaviour;

            /// <summary>Shown on the map: no key, or the key is (not, when inverted) in the current profile.</summary>
            public bool ProgressBasedVisibility
            {
                get
                {
                    if (string.IsNullOrEmpty(VisibilityProgressKey)) return true;
                    return ProfileManager.CurrentProfile.IsProgressKeyAvailable(VisibilityProgressKey) != InvertedProgressBehaviour;
                }
            }
        }
    }

    /// <summary>One level as a room on the PDA map (map coordinates = world × 0.02, rotated, moved).</summary>
    public class MapRoomRenderData
    {
        public string RoomKey;
        public string RoomNameKey;
        public bool RoomIsNotAvailableInMap;
        public bool VisibleInMap;
        public float AngleOnMapCoordinates;
        public Vector2D PositionOnMapCoordinates;
        public Vector2D[] Poly = new Vector2D[0];
        public List<MapRoom.ExtraPoly> Extrapolys = new List<MapRoom.ExtraPoly>();
        public List<Vector2D[]> ColorFillPolygons = new List<Vector2D[]>();
        public List<MapRoom.ObstaclePoly> Obstacles = new List<MapRoom.ObstaclePoly>();
        public List<IMapRenderableObject> RenderableObjects = new List<IMapRenderableObject>();
        public DoorLinkRenderData[] DoorLinksRenderList = new DoorLinkRenderData[0];

        internal Vector2D ToMap(Vector2D world)
        {
            return world.Rotated(-AngleOnMapCoordinates * (float)Math.PI / 180f) * 0.02f + PositionOnMapCoordinates;
        }

        public bool IsPointInside(Vector2D pointOnMap)
        {
            return Poly.Length > 2 && PolygonMath.ContainsInclusive(Poly, ref pointOnMap);
        }

        /// <summary>Draws the room's map objects of the visible types (the room outline is drawn by the game).</summary>
        public void Draw(MapRenderableObjectRenderData data, bool isCurrentRoom, MapRenderableObjectType visibleObjectTypes,
            float hoveredObjScaleMultiplier, IMapRenderableObject hoveredObj)
        {
            bool visited = ProfileManager.CurrentProfile.IsLevelReached(RoomKey);
            data.isCurrentRoom = isCurrentRoom;
            data.isInVisitedRoom = visited;
            foreach (var obj in RenderableObjects.ToArray())
            {
                var info = obj.Info;
                var type = info == null ? MapRenderableObjectType.Default : info.MapRenderableObjectType;
                if ((type & visibleObjectTypes) == 0 || (info != null && info.IsNotAvailableOnMap)) continue;
                if (!visited && (info == null || !info.RenderedIfRoomIsNotVisited)) continue;
                if (!obj.ShouldBeVisibleOnMap) continue;
                var d = data;
                d.scaleMult = obj == hoveredObj ? hoveredObjScaleMultiplier : 1f;
                obj.DrawOnMap(ref d);
            }
        }
    }

    // A teleporter is what connects rooms: the teleport map (ConnectedRoom) is the one that renders teleports only.
    [Flags]
    public enum MapRenderableObjectType
    {
        Default = 1, Console = 2, Teleport = 4, Teleporter = Teleport, ConnectedRoom = Teleport,
    }

    public class MapRenderableObjectInfo
    {
        public MapRenderableObjectType MapRenderableObjectType = MapRenderableObjectType.Default;
        public Magnet Magnet;
        public bool ProgressBasedVisibility = true;   // shown as its progress allows (nothing in the game hides it)
        public bool IsNotAvailableOnMap;
        public bool RenderedIfRoomIsNotVisited;
    }

    /// <summary>What a map object's DrawOnMap gets (passed by ref).</summary>
    public struct MapRenderableObjectRenderData
    {
        public ColorF color, colorFill;
        public float scaleMult, lightRingAlpha, lightRingRadius, playerIndicatorScale, deltaTime, mapAngle, sineValue, mapSymbolAngle;
        public Bounds mapRenderBounds;
        public bool useBounds, renderingTeleportsOnly, isCurrentRoom, isInVisitedRoom;
        public Vector3D offset;
    }

    public interface IMapRenderableObject
    {
        Vector2D RenderPosOnMap { get; set; }
        void DrawOnMap(ref MapRenderableObjectRenderData data);
        string Description { get; }
        MapRenderableObjectInfo Info { get; set; }
        bool ShouldBeVisibleOnMap { get; }
    }

    /// <summary>A level polygon that adds to (or cuts from) its room's outline on the map.</summary>
    public interface IMapEdgePoly
    {
        void UpdatePoly();
        Vector2D[] TransformedVertices { get; }
        bool SubstractedFromMapPolygon { get; }
        bool IsVisibleInMapIfPlayerNotInSameRoom { get; }
        DynamicValue CustomMapVisibilityScript { get; }
    }
}
