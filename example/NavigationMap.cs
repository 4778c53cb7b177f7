// The navigation map's scene, which NavSystem loads over each level (its _mapScene), built with the game's own
// classes: the NavMap on a canvas whose alpha it fades, with its coordinates labels, info displays and input prompts,
// the map camera, and a holder of map space with the cursor, the crosshair, the map's corners, the boat's
// trajectory and the path of waypoints. A map with no destinations, zones or fog to reveal yet.
using TMPro;
using UnityEngine;
using UnityEngine.U2D;

public static class NavigationMap
{
    public const string Name = "NavMap";

    public static void Build()
    {
        var root = new GameObject("NavMap") { layer = (int)LayerType.MAP };
        root.SetActive(false);
        var map = root.AddComponent<NavMap>();
        map._canvasGroup = Part<CanvasGroup>(root.transform, "Canvas");
        Transform canvas = map._canvasGroup.transform;
        map._xLabel = Part<TextMeshProUGUI>(canvas, "X");
        map._yLabel = Part<TextMeshProUGUI>(canvas, "Y");
        map._mapInfoDisplay = Part<MapInfoDisplay>(canvas, "MapInfo");
        map._mapInfoDisplayEvents = Part<MapInfoDisplay>(canvas, "MapInfoEvents");
        map._promptControllerPiece = Part<InputPromptControllerPiece>(canvas, "Prompts");
        map._mapCamera = Part<Camera>(root.transform, "MapCamera").gameObject.AddComponent<tk2dCamera>();
        // The fog of war: the reveal camera draws what the boat has revealed into the texture of the fog's quad over the
        // map, and reads it back for what is visible.
        map._revealHandler = Part<Camera>(root.transform, "RevealCamera").gameObject.AddComponent<NavMapRevealMapHandler>();
        MeshFilter fog = Part<MeshFilter>(root.transform, "Fog");
        fog.sharedMesh = new Mesh { bounds = new Bounds(Vector3.zero, new Vector3(200f, 200f, 0f)) };
        map._revealHandler._fogRenderer = fog.gameObject.AddComponent<MeshRenderer>();
        map._destinationHolder = Child(root.transform, "Destinations");
        map._cursor = Child(map._destinationHolder, "Cursor").gameObject;
        map._cursorSpeed = AnimationCurve.Linear(0f, 3.5f, 1f, 7f);
        map._bottomLeftCorner = Child(map._destinationHolder, "BottomLeft");
        map._bottomLeftCorner.localPosition = new Vector3(-100f, -100f, 0f);
        map._topRightCorner = Child(map._destinationHolder, "TopRight");
        map._topRightCorner.localPosition = new Vector3(100f, 100f, 0f);
        map.MapFXController = Part<FX_MapScreen>(root.transform, "Crosshair");
        map.MapFXController._cursor = map._cursor.transform;
        map.MapFXController._HorizontalLine = Child(map.MapFXController.transform, "Horizontal");
        map.MapFXController._VerticalLine = Child(map.MapFXController.transform, "Vertical");
        map._navTrajectoryPath = Part<FX_NavTrajectoryPath>(map._destinationHolder, "Path");
        map._navTrajectoryPath._navLineObject = TrajectoryElement("NavLine");
        map._navTrajectoryPath._navPointObject = TrajectoryElement("NavPoint");

        NavTrajectory trajectory = map._navTrajectory = Part<NavTrajectory>(map._destinationHolder, "Trajectory");
        trajectory._boat = Part<SpriteRenderer>(trajectory.transform, "Boat");
        map._boatIcon = trajectory._boatIcon = trajectory._boat.transform;
        trajectory._lineRen = Part<SpriteShapeRenderer>(trajectory.transform, "Line");
        trajectory._navTrajectoryLineSprite = Part<SpriteRenderer>(trajectory.transform, "LineSprite");
        trajectory._markerPoint = Part<SpriteRenderer>(trajectory.transform, "Marker");
        trajectory._markerPointPulse = Part<SpriteRenderer>(trajectory.transform, "MarkerPulse");
        trajectory._onClickArrowRenderer = Part<SpriteRenderer>(trajectory.transform, "Arrow");
        trajectory._onClickArrow = trajectory._onClickArrowRenderer.gameObject;
        trajectory._flowIndicator = Part<SpriteRenderer>(trajectory.transform, "Flow");
        trajectory._flowIndicatorOpacity = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        trajectory._destinationClickParticles = Part<ParticleSystem>(trajectory.transform, "ClickParticles");
        root.SetActive(true);
    }

    static Transform Child(Transform parent, string name)
    {
        var child = new GameObject(name) { layer = (int)LayerType.MAP }.transform;
        child.SetParent(parent, false);
        return child;
    }

    // A prefab of the trajectory's lines and points: the element's sprite, tinted and scaled as the path is drawn and confirmed.
    static GameObject TrajectoryElement(string name)
    {
        var element = EngineHost.CreatePrefab(name).AddComponent<FX_UITrajectoryElement>();
        element.gameObject.layer = (int)LayerType.MAP;
        element._spriteRenderer = element.gameObject.AddComponent<SpriteRenderer>();
        return element.gameObject;
    }

    static T Part<T>(Transform parent, string name) where T : Component => Child(parent, name).gameObject.AddComponent<T>();
}
