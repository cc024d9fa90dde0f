/*
 * Builds, in code, the scene the game's managers run in, then drives it frame by frame as a player
 * would. Build creates each object through Make, wires the managers' inspector fields and the shop
 * arrays, and lays the road boxes from Gaps with BuildRoad. It also hooks the buttons to manager
 * methods. No Awake runs until the first Frame. Touch, PlayFrame and LaneOverGap read Gaps and the
 * ball positions. ScreenPoint maps a pad's world position to the pixel that
 * Camera.ScreenPointToRay turns back into a downward ray over it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The host's part: what Unity's scene file and inspector hold, built on the engine stand-in,
// and the player's finger. The tests build their scene with the same code.
public class GameScene
{
    /// <summary>
    /// Layer numbers of the road boxes and the pads. Physics.Raycast hits a box only when the bit 1
    /// &lt;&lt; layer is set in the mask it is given.
    /// </summary>
    public const int RoadLayer = 8;
    public const int PadLayer = 9;

    // Each gap in the road: its lane, where it starts and how long it is.
    public static readonly float[,] Gaps = { { 0, 20, 3 }, { 1, 32, 3 }, { 2, 44, 3 }, { 0, 56, 3 }, { 1, 68, 3 }, { 2, 80, 3 } };

    public CharacterManager characterManager;
    public ScenesManager sceneManager;
    public LevelManager levelManager;
    public RoadManager roadManager;
    public SoundManager soundManager;
    public AdsManager adsManager;
    public ShopManager shopManager;
    public Camera camera;
    public GameObject revivePopup;
    public Button playButton, reviveButton, giveUpButton, freeGemButton;

    /// <summary>
    /// Fields can be filled after AddComponent because no Awake runs until the first Frame.
    /// RoadManager.Awake, for example, reads destinationTransform and levelLaneCount, which are set
    /// further down.
    /// </summary>
    public static GameScene Build()
    {
        // Must come first: it empties the engine's component and coroutine lists, so an object
        // made before it would get no Awake or Update.
        Engine.NewScene();
        Screen.width = 1080;
        Screen.height = 1920;
        GameScene scene = new GameScene();

        scene.camera = Make<Camera>("Main Camera");
        // Orthographic size 16 over 1920 pixels gives 1/60 unit a pixel. The view then spans x -9
        // to 9 and z -4 to 28 around the camera's x 0, z 12.
        scene.camera.transform.position = new Vector3(0, 30, 12);
        scene.camera.orthographicSize = 16;

        // Managers goes on this object because its Awake looks each manager up with GetComponent
        // on its own GameObject. ShopManager and CharacterManager are made on objects of their
        // own, so they are not published there.
        GameObject managers = new GameObject("Managers");
        managers.AddComponent<Managers>();
        ScenesManager sceneManager = scene.sceneManager = managers.AddComponent<ScenesManager>();
        LevelManager levelManager = scene.levelManager = managers.AddComponent<LevelManager>();
        RoadManager roadManager = scene.roadManager = managers.AddComponent<RoadManager>();
        SoundManager soundManager = scene.soundManager = managers.AddComponent<SoundManager>();
        scene.adsManager = managers.AddComponent<AdsManager>();
        ShopManager shopManager = scene.shopManager = Make<ShopManager>("Shop");
        CharacterManager c = scene.characterManager = Make<CharacterManager>("Characters");

        Transform start = Make<Transform>("Start");
        start.position = new Vector3(0, 0.5f, 0);
        Transform destination = Make<Transform>("Destination");
        destination.position = new Vector3(0, 0.5f, 100);

        // BuildRoad spaces the lanes by laneDistances[levelLaneCount - 2]. Three lanes take index
        // 1, which is 2.5 units; a count below 2 would index out of range.
        roadManager.laneDistances = new float[] { 3, 2.5f, 2 };
        roadManager.levelLaneCount = 3;
        roadManager.destinationTransform = destination;
        roadManager.roadMaterial = new Material { name = "Road" };
        roadManager.roadTextures = Assets<Texture2D>("road", 4);
        BuildRoad(roadManager.laneDistances[roadManager.levelLaneCount - 2], roadManager.levelLaneCount);

        soundManager.audioSource = Make<AudioSource>("Audio");
        soundManager.jumpClip = new AudioClip { name = "jump" };
        soundManager.dieClip = new AudioClip { name = "die" };
        soundManager.selectCharClip = new AudioClip { name = "select" };
        soundManager.wrongClickClip = new AudioClip { name = "wrong" };

        sceneManager.characterManager = c;
        sceneManager.scoreText = Make<Text>("Score");
        sceneManager.completedText = Make<Text>("Completed");
        sceneManager.facebookUrl = "https://www.facebook.com/";
        sceneManager.instagramUrl = "https://www.instagram.com/";
        // Starts hidden. ScenesManager.ShowRevivePopup shows it, and both popup buttons below hide
        // it.
        scene.revivePopup = sceneManager.revivePopup = new GameObject("RevivePopup");
        scene.revivePopup.SetActive(false);
        levelManager.finishTextAnim = Make<Animator>("FinishText");
        levelManager.characterManager = c;

        c.startSpeed = 8;
        c.endSpeed = 12;
        c.speedStep = 1;
        c.jumpTime = 0.5f;
        c.jumpHeight = 2;
        c.maxJumpVelocity = 10;
        c.timeToDie = 1;
        c.charRadius = 0.5f;
        c.startPosTransform = start;
        c.reviveBackDistance = 10;
        c.reviveCountDown = 3;
        c.reviveCountDownMult = 1;
        c.trailFixLocalPos = 0.2f;
        c.unlockCharDelay = 2;
        // Masks with one bit each: 1 << 8 is 256 for the road, and 1 << 9 is 512 for the pads.
        c.rayCastLayerMask = 1 << RoadLayer;
        c.rayCastLayerMaskPad = 1 << PadLayer;

        // Per-lane arrays are indexed by lane and hold four entries, one more than the level's
        // three lanes. BallZ and PlayFrame read rigidBodies and padTransforms by lane number.
        c.rigidBodies = Make<Rigidbody>("Ball", 4);
        c.charAnims = new Animator[4];
        c.meshTransforms = new Transform[4];
        c.meshFilters = new MeshFilter[4];
        c.charIdleAnims = new Animator[4];
        c.trailRenderers = new TrailRenderer[4];
        c.padTransforms = new Transform[4];
        for (int i = 0; i < 4; i++)
        {
            c.charAnims[i] = c.rigidBodies[i].gameObject.AddComponent<Animator>();
            c.meshFilters[i] = Make<MeshFilter>("Mesh" + i);
            c.meshTransforms[i] = c.meshFilters[i].transform;
            c.meshTransforms[i].parent = c.rigidBodies[i].transform;
            c.charIdleAnims[i] = c.meshFilters[i].gameObject.AddComponent<Animator>();
            Transform holder = Make<Transform>("TrailHolder" + i);
            holder.parent = c.rigidBodies[i].transform;
            c.trailRenderers[i] = Make<TrailRenderer>("Trail" + i);
            c.trailRenderers[i].transform.parent = holder;
            // Pads are boxes on the pad layer, 1 wide, 0.2 tall and 4 long. Build leaves them at
            // the origin, and PlayFrame aims at wherever padTransforms holds them when it runs.
            BoxCollider pad = Make<BoxCollider>("pad" + i);
            pad.gameObject.layer = PadLayer;
            pad.transform.localScale = new Vector3(1, 0.2f, 4);
            c.padTransforms[i] = pad.transform;
        }
        c.explodeParticles = Make<ParticleSystem>("Explode", 4);
        c.landingParticles = Make<ParticleSystem>("Landing", 4);
        c.btnJumpRectTransforms = Make<RectTransform>("BtnJump", 4);
        c.reviveTimerTextAnim = Make<Animator>("ReviveTimer");
        c.reviveTimerText = c.reviveTimerTextAnim.gameObject.AddComponent<Text>();

        // The shop: 8 characters on 3 pages, the last two the Facebook and Instagram ones; 4 road
        // skins and 4 trails on 2 pages each. A level below 0 means gems alone buy the item.
        shopManager.itemPerPage = 3;
        // Row spaces the pages 1000 apart on x, so three pages sit at 0, 1000 and 2000.
        shopManager.charPageRectTransforms = Row("CharPage", 3, 1000);
        shopManager.roadPageRectTransforms = Row("RoadPage", 2, 1000);
        shopManager.trailPageRectTransforms = Row("TrailPage", 2, 1000);
        c.shopManager = shopManager;
        c.selectorPageRectTransform = Make<RectTransform>("CharPageSelector");
        c.selectorRoadPageRectTransform = Make<RectTransform>("RoadPageSelector");
        c.selectorTrailPageRectTransform = Make<RectTransform>("TrailPageSelector");
        c.selectorRectTransform = Make<RectTransform>("CharSelector");
        c.selectorRoadRectTransform = Make<RectTransform>("RoadSelector");
        c.selectorTrailRectTransform = Make<RectTransform>("TrailSelector");
        c.charSelectorAnim = c.selectorRectTransform.gameObject.AddComponent<Animator>();
        c.roadSelectorAnim = c.selectorRoadRectTransform.gameObject.AddComponent<Animator>();
        c.trailSelectorAnim = c.selectorTrailRectTransform.gameObject.AddComponent<Animator>();
        c.warningAnim = Make<Animator>("Warning");
        c.warningText = c.warningAnim.gameObject.AddComponent<Text>();
        c.videoText = Make<Text>("Gems");

        c.charMeshes = Assets<Mesh>("character", 8);
        c.lockIconRectTransforms = Row("CharLock", 8, 100);
        c.charSelectBtns = Make<Button>("CharButton", 8);
        c.charIcons = Make<Image>("CharIcon", 8);
        c.lockAnims = Make<Animator>("CharLockAnim", 8);
        c.charIconAnims = Make<Animator>("CharIconAnim", 8);
        c.videoCostTexts = Make<Text>("CharCost", 8);
        // Indexes 6 and 7 are the two follow characters set below. With 3 items a page, 6 / 3 and
        // 7 / 3 both give page 2, the value of fb_instagramCharPage.
        c.levelToUnlockChar = new int[] { 0, 1, 3, -1, 5, -1, -1, -1 };
        c.videoToUnlockChar = new int[] { 0, 5, 10, 15, 20, 25, 0, 0 };
        c.facebookCharacterIndex = 6;
        c.instagramCharacterIndex = 7;
        c.fb_instagramCharPage = 2;
        c.videoCostTexts[6].text = "FOLLOW";
        c.videoCostTexts[7].text = "FOLLOW";

        c.lockIconRoadRectTransforms = Row("RoadLock", 4, 100);
        c.roadSelectBtns = Make<Button>("RoadButton", 4);
        c.roadIcons = Make<Image>("RoadIcon", 4);
        c.lockRoadAnims = Make<Animator>("RoadLockAnim", 4);
        c.roadVideoCostTexts = Make<Text>("RoadCost", 4);
        c.levelToUnlockRoad = new int[] { 0, 2, -1, 4 };
        c.videoToUnlockRoad = new int[] { 0, 5, 10, 15 };

        c.lockIconTrailRectTransforms = Row("TrailLock", 4, 100);
        c.trailSelectBtns = Make<Button>("TrailButton", 4);
        c.trailIcons = Make<Image>("TrailIcon", 4);
        c.lockTrailAnims = Make<Animator>("TrailLockAnim", 4);
        c.trailVideoCostTexts = Make<Text>("TrailCost", 4);
        c.levelToUnlockTrail = new int[] { 0, 1, -1, 3 };
        c.videoToUnlockTrail = new int[] { 0, 5, 10, 15 };
        c.trailMaterial = new Material { name = "Trail" };
        c.trailTextures = Assets<Texture2D>("trail", 4);
        c.trailColors = new Color[] { Color.white, new Color(1, 0, 0), new Color(0, 1, 0), new Color(0, 0, 1) };

        scene.playButton = Make<Button>("PlayButton");
        // Each press starts a run: LoadScene sets the state to Scene, clears LevelManager.finished
        // and calls Init.
        scene.playButton.onClick.AddListener(sceneManager.LoadScene);
        scene.reviveButton = Make<Button>("ReviveButton");
        // Both popup buttons hide the popup as well as calling the character manager.
        scene.reviveButton.onClick.AddListener(() => scene.revivePopup.SetActive(false));
        scene.reviveButton.onClick.AddListener(c.Revive);
        scene.giveUpButton = Make<Button>("GiveUpButton");
        scene.giveUpButton.onClick.AddListener(() => scene.revivePopup.SetActive(false));
        scene.giveUpButton.onClick.AddListener(c.DieForReal);
        scene.freeGemButton = Make<Button>("FreeGemButton");
        scene.freeGemButton.onClick.AddListener(c.AddGem);
        return scene;
    }

    // The road of each lane: boxes whose top is at y 0, broken by the lane's gaps.
    static void BuildRoad(float laneDistance, int laneCount)
    {
        for (int lane = 0; lane < laneCount; lane++)
        {
            float from = -10;
            // The loop runs one pass past the last gap. That pass skips the lane check and closes
            // the lane with a box up to z 130.
            for (int gap = 0; gap <= Gaps.GetLength(0); gap++)
            {
                if (gap < Gaps.GetLength(0) && Gaps[gap, 0] != lane)
                {
                    continue;
                }
                // Lane 0 meets gaps at 20 and 56, both 3 long, so it gets boxes from -10 to 20, 23
                // to 56 and 59 to 130. The gaps of one lane must come in rising z, or the boxes
                // overlap.
                float to = gap < Gaps.GetLength(0) ? Gaps[gap, 1] : 130;
                BoxCollider box = Make<BoxCollider>("road");
                box.gameObject.layer = RoadLayer;
                // Lanes are centred on x 0, so 3 lanes 2.5 apart sit at -2.5, 0 and 2.5. A y of
                // -0.5 with height 1 puts each box's top at 0.
                box.transform.position = new Vector3((lane - (laneCount - 1) * 0.5f) * laneDistance, -0.5f, (from + to) / 2);
                // Each box is 0.5 narrower than the lane spacing, which leaves a strip between
                // lanes.
                box.transform.localScale = new Vector3(laneDistance - 0.5f, 1, to - from);
                if (gap < Gaps.GetLength(0))
                {
                    from = to + Gaps[gap, 2];
                }
            }
        }
    }

    /// <summary>
    /// Each component gets a GameObject of its own, named as given.
    /// </summary>
    public static T Make<T>(string name) where T : Component, new()
    {
        return new GameObject(name).AddComponent<T>();
    }

    static T[] Make<T>(string name, int count) where T : Component, new()
    {
        T[] items = new T[count];
        for (int i = 0; i < count; i++)
        {
            items[i] = Make<T>(name + i);
        }
        return items;
    }

    /// <summary>
    /// Assets are plain objects with no GameObject, so the engine never lists, wakes or updates
    /// them.
    /// </summary>
    static T[] Assets<T>(string name, int count) where T : Object, new()
    {
        T[] items = new T[count];
        for (int i = 0; i < count; i++)
        {
            items[i] = new T { name = name + i };
        }
        return items;
    }

    static RectTransform[] Row(string name, int count, float step)
    {
        RectTransform[] items = Make<RectTransform>(name, count);
        for (int i = 0; i < count; i++)
        {
            items[i].anchoredPosition = new Vector2(i * step, 0);
        }
        return items;
    }

    /// <summary>
    /// A fixed 1/60 s step, so 60 calls advance Time.time by one second.
    /// </summary>
    public void Frame()
    {
        Engine.Frame(1 / 60f);
    }

    // One frame with these touches beginning on it.
    public void Touch(params Vector2[] points)
    {
        // A new Touch has phase Began because Began is the first TouchPhase member.
        Input.touches = new UnityEngine.Touch[points.Length];
        for (int i = 0; i < points.Length; i++)
        {
            Input.touches[i].position = points[i];
        }
        Frame();
        // Cleared after the frame, so each touch is seen only by that one frame's Update calls.
        Input.touches = new UnityEngine.Touch[0];
    }

    // Where a world point lies on the screen of the camera that looks straight down.
    public Vector2 ScreenPoint(Vector3 world)
    {
        // Inverse of Camera.ScreenPointToRay; y is dropped since the ray is vertical. A pad at x
        // 2.5, z 20 under the camera at x 0, z 12 gives 540 + 2.5 × 60 = 690 and 960 + 8 × 60 =
        // 1440.
        float unit = 2 * camera.orthographicSize / Screen.height;
        return new Vector2(Screen.width / 2f + (world.x - camera.transform.position.x) / unit, Screen.height / 2f + (world.z - camera.transform.position.z) / unit);
    }

    public float BallZ(int lane)
    {
        return characterManager.rigidBodies[lane].transform.position.z;
    }

    // The lane whose ball is over one of its lane's gaps, else -1.
    public int LaneOverGap()
    {
        // Only a ball strictly inside a gap counts, not one exactly at its start or end. When two
        // balls are over gaps, the first in table order wins.
        for (int gap = 0; gap < Gaps.GetLength(0); gap++)
        {
            int lane = (int)Gaps[gap, 0];
            if (BallZ(lane) > Gaps[gap, 1] && BallZ(lane) < Gaps[gap, 1] + Gaps[gap, 2])
            {
                return lane;
            }
        }
        return -1;
    }

    // The player's frame: each lane whose ball is within a unit before its next gap has its pad
    // touched.
    public void PlayFrame()
    {
        List<Vector2> points = new List<Vector2>();
        for (int gap = 0; gap < Gaps.GetLength(0); gap++)
        {
            int lane = (int)Gaps[gap, 0];
            // The window is [start - 1, start). Touches repeat on each frame the ball stays in it
            // and is not yet jumping. Several lanes in one frame are touched together.
            if (BallZ(lane) >= Gaps[gap, 1] - 1 && BallZ(lane) < Gaps[gap, 1] && !CharacterManager.jumpings[lane])
            {
                points.Add(ScreenPoint(characterManager.padTransforms[lane].position));
            }
        }
        Touch(points.ToArray());
    }
}
