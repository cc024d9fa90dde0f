/*
 * Runs a multi-lane runner in which each lane's ball moves forward on its own and can jump
 * separately, and also runs the shop where characters, roads and trails are unlocked and chosen.
 * Each frame Update moves the kinematic balls forward at a rising speed and sets their height from
 * the per-lane arc that a Jump coroutine writes into jumpYPoses. IsSafe probes the ground under
 * every grounded lane with downward raycasts, and the first lane found without ground starts a
 * delayed Die. Die may offer a revive or go straight to DieForReal. Touches on pads or on screen
 * strips start the jumps. The shop side reads and writes unlock flags, the current selections and
 * the gem balance in PlayerPrefs, and moves the selector UI to match; the static fields are shared
 * run state that only Init or Revive set up before a run.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

/// <summary>
/// Static fields hold shared run and selection state; instance fields are inspector references and
/// tuning values. Per-lane arrays such as rigidBodies, charAnims, padTransforms, the particle
/// arrays and charIdleAnims are indexed by lane. The touch code can reach Jump03, which reads index
/// 3, so those arrays need four entries whenever it can be called.
/// </summary>
public class CharacterManager : MonoBehaviour
{
    /// <summary>
    /// Init and Revive set this to true and Die sets it to false; both Update's movement and
    /// CheckTouch stop while it is false.
    /// </summary>
    public static bool isAlive;
    /// <summary>
    /// Only Init and Revive set this here, and Update moves balls only while it is true.
    /// </summary>
    public static bool isReady;

    /// <summary>
    /// Forward speed in units per second; it starts at startSpeed and rises by speedStep per second
    /// while it is below endSpeed.
    /// </summary>
    public static float speed;

    public static Vector3[] jumpVelocities;
    /// <summary>
    /// Turns true in the first frame IsSafe(-1) finds a lane without ground; after that Update
    /// stops moving the balls, and jumps and touches are refused until Init or Revive clears it.
    /// </summary>
    public static bool slowingDown;
    public static bool[] jumpings;
    /// <summary>
    /// Set in Awake to the forward distance one jump covers at top speed.
    /// </summary>
    public static float jumpDistance;
    /// <summary>
    /// Target height for each lane, which Update forces on its ball; the Jump coroutines write the
    /// arc here and reset it to the start height on landing.
    /// </summary>
    public static float[] jumpYPoses;

    /// <summary>
    /// Run progress from the start to RoadManager.destinationZPos, floored, as written by
    /// DieForReal.
    /// </summary>
    public static int completedPercentage;
    public static bool aboutToDie;

    /// <summary>
    /// Records the lanes that lost ground right after landing: -1 means none, the ones digit holds
    /// lane+1 for the first lane and the tens digit holds lane+1 for a second. For example lane 2
    /// and then lane 0 give 3 and then 13, and Update decodes 13 into lanes 2 and 0.
    /// </summary>
    public static int fallingBall;
    /// <summary>
    /// A Jump coroutine sets this when its lane lands, and IsSafe clears it at the next ground
    /// check; if that check finds a gap while it is set, the lane is written into fallingBall.
    /// </summary>
    public static bool[] justLanding;

    /// <summary>
    /// Indices of the chosen character, road and trail, mirrored in PlayerPrefs under
    /// CurrentCharacter, CurrentRoad and CurrentTrail.
    /// </summary>
    public static int currentCharacter;
    public static int currentRoad;
    public static int currentTrail;
    /// <summary>
    /// Spendable gem balance, stored under the "VideoCount" key and shown in videoText.
    /// </summary>
    public static int gemCount;
    /// <summary>
    /// Holds the saved CharacterUnlocked flag of the slot at facebookCharacterIndex: 1 once it has
    /// been unlocked.
    /// </summary>
    public static int facebookCharacterUnlocked;

    /// <summary>
    /// Set by Die to the start position moved along z to reviveBackDistance behind where lane 0
    /// stopped; Revive lines the balls up around it.
    /// </summary>
    public static Vector3 revivePos;
    /// <summary>
    /// Grace time left after a revive; while it is not exactly zero IsSafe reports every lane as
    /// safe, and Update drains it and clamps it to zero.
    /// </summary>
    public static float reviveTimer;

    /// <summary>
    /// One ball per lane; only the first RoadManager.laneCount take part in a run, and Init and
    /// Revive park and disable the rest.
    /// </summary>
    public Rigidbody[] rigidBodies;
    public Animator[] charAnims;

    public float startSpeed;
    public float endSpeed;
    public float speedStep;
    public float jumpTime;
    public float jumpHeight;
    public float maxJumpVelocity;
    public float timeToDie;
    /// <summary>
    /// Distance ahead of and behind the ball centre at which the two extra ground rays are cast.
    /// </summary>
    public float charRadius;

    public Transform startPosTransform;
    public ParticleSystem[] explodeParticles;
    public ParticleSystem[] landingParticles;

    public TrailRenderer[] trailRenderers;

    public Transform[] padTransforms;
    public RectTransform[] btnJumpRectTransforms;

    /// <summary>
    /// Layers the downward ground rays in IsSafe can hit; rayCastLayerMaskPad is the layer of the
    /// touch pads checked in CheckTouch.
    /// </summary>
    public LayerMask rayCastLayerMask;
    public LayerMask rayCastLayerMaskPad;

    /// <summary>
    /// Rotation of these is set back to zero every frame, so the shown mesh stays upright however
    /// the ball body turns.
    /// </summary>
    public Transform[] meshTransforms;
    public MeshFilter[] meshFilters;
    public Mesh[] charMeshes;

    public RectTransform selectorRectTransform;
    public RectTransform selectorRoadRectTransform;
    public RectTransform selectorTrailRectTransform;
    public RectTransform[] lockIconRectTransforms;
    public Button[] charSelectBtns;
    public Image[] charIcons;
    public Animator[] lockAnims;
    public Animator[] charIconAnims;
    public Animator warningAnim;
    public Text warningText;

    /// <summary>
    /// Level at which each character unlocks for free; a negative entry means the character has no
    /// level gate and can only be bought with gems.
    /// </summary>
    public int[] levelToUnlockChar;
    /// <summary>
    /// Gem price of each character, written into videoCostTexts by Awake and spent in
    /// SelectCharacter.
    /// </summary>
    public int[] videoToUnlockChar;
    private Ray theRay00, theRay01, theRay02;
    private RaycastHit rayHit;
    public Text[] videoCostTexts;
    public Text videoText;

    public Animator[] charIdleAnims;

    public ShopManager shopManager;
    public RectTransform selectorPageRectTransform;
    public RectTransform selectorRoadPageRectTransform;
    public RectTransform selectorTrailPageRectTransform;

    public RectTransform[] lockIconRoadRectTransforms;
    public Button[] roadSelectBtns;
    public Image[] roadIcons;
    public Animator[] lockRoadAnims;
    public int[] levelToUnlockRoad;
    public int[] videoToUnlockRoad;
    public Text[] roadVideoCostTexts;

    public RectTransform[] lockIconTrailRectTransforms;
    public Button[] trailSelectBtns;
    public Image[] trailIcons;
    public Animator[] lockTrailAnims;
    public int[] levelToUnlockTrail;
    public int[] videoToUnlockTrail;
    public Text[] trailVideoCostTexts;
    public Material trailMaterial;
    public Texture2D[] trailTextures;
    public Color[] trailColors;

    /// <summary>
    /// Character slots with no gem price or level unlock here; they are unlocked by
    /// UnlockFacebookCharacter and UnlockInstagramCharacter.
    /// </summary>
    public int facebookCharacterIndex;
    public int instagramCharacterIndex;

    public float unlockCharDelay;

    /// <summary>
    /// Shop page the character selector moves to when either of those two slots is unlocked.
    /// </summary>
    public int fb_instagramCharPage;

    /// <summary>
    /// Distance behind the point of death at which Die places revivePos.
    /// </summary>
    public float reviveBackDistance;

    public Animator reviveTimerTextAnim;
    public Text reviveTimerText;
    /// <summary>
    /// Grace time that Revive starts with; reviveCountDownMult scales how fast Update drains it, so
    /// 3 with a multiplier of 1.5 lasts 2 seconds.
    /// </summary>
    public float reviveCountDown;
    public float reviveCountDownMult;

    /// <summary>
    /// Height above its grandparent at which each trail's parent is pinned every frame.
    /// </summary>
    public float trailFixLocalPos;

    public Animator charSelectorAnim, roadSelectorAnim, trailSelectorAnim;

    /// <summary>
    /// Tint for locked trail icons, which hides them, where locked characters and roads are drawn
    /// black.
    /// </summary>
    Color whiteTransparentColor;

    /// <summary>
    /// Loads saved selections and unlock states, fills the price labels, wires up the shop buttons
    /// and sizes the per-lane arrays to rigidBodies. It does not start a run: isAlive and isReady
    /// stay false until Init or Revive.
    /// </summary>
    void Awake()
    {
        whiteTransparentColor = new Color(1, 1, 1, 0);

        ReadCharacterStatus();
        ReadRoadStatus();
        ReadTrailStatus();

        for (int i = 0; i < videoCostTexts.Length; i++)
        {
            // The two social slots are not bought with gems, so their labels are left as they are.
            if (i != facebookCharacterIndex && i != instagramCharacterIndex)
            {
                videoCostTexts[i].text = videoToUnlockChar[i].ToString();
            }
        }
        for (int i = 0; i < charSelectBtns.Length; i++)
        {
            // A fresh copy of the index for each listener; a lambda capturing i would read i when
            // clicked, which is the array length after the loop ends.
            int charSelectIndex = i;
            charSelectBtns[i].onClick.AddListener(() => SelectCharacter(charSelectIndex));
        }

        for (int i = 0; i < roadVideoCostTexts.Length; i++)
        {
            roadVideoCostTexts[i].text = videoToUnlockRoad[i].ToString();
        }
        for (int i = 0; i < roadSelectBtns.Length; i++)
        {
            int roadSelectIndex = i;
            roadSelectBtns[i].onClick.AddListener(() => SelectRoad(roadSelectIndex));
        }

        for (int i = 0; i < trailVideoCostTexts.Length; i++)
        {
            trailVideoCostTexts[i].text = videoToUnlockTrail[i].ToString();
        }
        for (int i = 0; i < trailSelectBtns.Length; i++)
        {
            int trailSelectIndex = i;
            trailSelectBtns[i].onClick.AddListener(() => SelectTrail(trailSelectIndex));
        }

        // All three ground rays point straight down; PlaceRays only moves their origins.
        theRay00.direction = Vector3.down;
        theRay01.direction = Vector3.down;
        theRay02.direction = Vector3.down;

        rayHit = new RaycastHit();

        // For example jumpTime 0.5 and endSpeed 20 give a distance of 10 units.
        jumpDistance = jumpTime * endSpeed;
        jumpings = new bool[rigidBodies.Length];
        jumpVelocities = new Vector3[rigidBodies.Length];
        jumpYPoses = new float[rigidBodies.Length];

        justLanding = new bool[rigidBodies.Length];
    }

    void Update()
    {
        for (int i = 0; i < meshTransforms.Length; i++)
        {
            // Cancels whatever rotation the physics body has gained, for every mesh.
            meshTransforms[i].eulerAngles = Vector3.zero;
        }

        if (ScenesManager.gameState == "Scene" && isAlive && !LevelManager.finished && isReady)
        {
            for (int i = 0; i < trailRenderers.Length; i++)
            {
                // Puts each trail's parent at its own parent's world position plus a fixed height,
                // whatever offset it had picked up.
                trailRenderers[i].transform.parent.position = trailRenderers[i].transform.parent.parent.position + Vector3.up * trailFixLocalPos;
            }
            // The countdown runs only after Revive; Init leaves it at zero.
            if (reviveTimer > 0)
            {
                reviveTimer -= Time.deltaTime * reviveCountDownMult;

                if (reviveTimer <= 0)
                {
                    // Clamping to exactly zero matters because IsSafe tests reviveTimer == 0; a
                    // slightly negative value would keep the balls safe forever.
                    reviveTimer = 0;
                    reviveTimerTextAnim.SetTrigger("Disappear");
                }
                // Rounds up, so 2.3 seconds left shows as 3.
                reviveTimerText.text = Mathf.CeilToInt(reviveTimer).ToString();
            }
            // This branch runs only while slowingDown is false, so the else below runs in a single
            // frame: the one where ground is first lost.
            if (!slowingDown)
            {
                slowingDown = !IsSafe(-1);

                if (!slowingDown)
                {
                    if (speed < endSpeed)
                    {
                        // Checked before adding, so the speed can pass endSpeed by at most one
                        // frame's step; with startSpeed 10, endSpeed 20 and speedStep 2 it takes
                        // about 5 seconds.
                        speed += speedStep * Time.deltaTime;
                    }
                    for (int i = 0; i < RoadManager.laneCount; i++)
                    {
                        // The vertical term adds the gap between the target and the current
                        // height, so the new y equals jumpYPoses[i]; for example y 1 and target
                        // 2.5 add 1.5.
                        rigidBodies[i].MovePosition(rigidBodies[i].transform.position + speed * Vector3.forward * Time.deltaTime + (jumpYPoses[i] - rigidBodies[i].transform.position.y) * Vector3.up);
                    }
                    // The score only advances in frames where the balls moved.
                    Managers.sceneManager.UpdateScore();
                }
                else
                {
                    if (!LevelManager.finished && !aboutToDie)
                    {
                        // ToDie sets aboutToDie, so only one death timer starts per run.
                        StartCoroutine(ToDie());
                    }
                    
                    // Lane 0 stands in for all lanes because Init and Revive make every used lane
                    // kinematic together.
                    if (rigidBodies[0].isKinematic)
                    {
                        
                        for (int i = 0; i < RoadManager.laneCount; i++)
                        {
                            rigidBodies[i].isKinematic = false;

                            // Decodes fallingBall; the lanes it names get no push and keep
                            // falling. With -1 the two decoded values are -2 and -1, which match
                            // no lane, so every lane is pushed.
                            if (i != fallingBall % 10 - 1 && i != fallingBall / 10 - 1)
                            {
                                // The other balls go on under physics at 86% of top speed until
                                // Die.
                                rigidBodies[i].velocity = Vector3.forward * endSpeed * 0.86f;
                            }
                        }
                    }
                }
            }
        }

        CheckTouch();
    }

    /// <summary>
    /// Sets up a fresh run at startPosTransform: it enables and clears the trails, places and
    /// freezes the used lanes, parks the spare ones, resets the flags and speed, and fits the touch
    /// pads. It sets reviveTimer to zero, so ground checks count from the first frame.
    /// </summary>
    public void Init()
    {
        for (int i = 0; i < trailRenderers.Length; i++)
        {
            trailRenderers[i].gameObject.SetActive(true);
            trailRenderers[i].Clear();
        }
        for (int i = 0; i < rigidBodies.Length; i++)
        {
            rigidBodies[i].gameObject.SetActive(true);
            jumpings[i] = false;
            rigidBodies[i].isKinematic = false;
            rigidBodies[i].velocity = Vector3.zero;
            // Every lane starts its height target at the start position, so Update keeps the balls
            // level until a jump.
            jumpYPoses[i] = startPosTransform.position.y;

            if (i < RoadManager.laneCount)
            {
                // Spreads the lanes evenly around the start x; with laneDistances[laneCount - 2] =
                // d, three lanes sit at -d, 0 and +d, and four at -1.5d, -0.5d, 0.5d and 1.5d.
                // This index means laneCount must be at least 2.
                rigidBodies[i].transform.position = startPosTransform.position + (i - (RoadManager.laneCount - 1) * 0.5f) * Vector3.right * Managers.roadManager.laneDistances[RoadManager.laneCount - 2];
                // Kinematic so that Update's MovePosition alone drives the ball; Update turns it
                // off when ground is lost.
                rigidBodies[i].isKinematic = true;

                justLanding[i] = false;

                charAnims[i].SetTrigger("Appear");
            }
            else
            {
                // Spare balls are moved 68 units behind the origin before they are disabled.
                rigidBodies[i].transform.position = Vector3.back * 68 + (jumpYPoses[i] - rigidBodies[0].transform.position.y) * Vector3.up;
                rigidBodies[i].gameObject.SetActive(false);
            }

            // A random start point for each idle animation, so the balls do not animate in step.
            charIdleAnims[i].Play(0, 0, Random.value);
        }
        isAlive = true;
        isReady = true;
        aboutToDie = false;
        slowingDown = false;

        fallingBall = -1;

        reviveTimer = 0;
        reviveTimerTextAnim.SetTrigger("Hide");

        speed = startSpeed;

        for (int i = 0; i < padTransforms.Length; i++)
        {
            if (i < RoadManager.laneCount)
            {
                padTransforms[i].gameObject.SetActive(true);
                // Adds the difference so the pad's x scale ends equal to the lane spacing; the
                // next line lines its x up with its ball in the same way.
                padTransforms[i].localScale += Vector3.right * (Managers.roadManager.laneDistances[RoadManager.laneCount - 2] - padTransforms[i].localScale.x);
                padTransforms[i].position += Vector3.right * (rigidBodies[i].transform.position.x - padTransforms[i].position.x);
            }
            else
            {
                padTransforms[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Matches Init except that the balls are lined up around revivePos and a grace countdown
    /// starts, during which IsSafe treats every lane as safe.
    /// </summary>
    public void Revive()
    {
        for (int i = 0; i < trailRenderers.Length; i++)
        {
            trailRenderers[i].gameObject.SetActive(true);
            trailRenderers[i].Clear();
        }
        for (int i = 0; i < rigidBodies.Length; i++)
        {
            rigidBodies[i].gameObject.SetActive(true);
            jumpings[i] = false;
            rigidBodies[i].isKinematic = false;
            rigidBodies[i].velocity = Vector3.zero;
            jumpYPoses[i] = startPosTransform.position.y;

            if (i < RoadManager.laneCount)
            {
                rigidBodies[i].transform.position = revivePos + (i - (RoadManager.laneCount - 1) * 0.5f) * Vector3.right * Managers.roadManager.laneDistances[RoadManager.laneCount - 2];
                rigidBodies[i].isKinematic = true;

                justLanding[i] = false;

                charAnims[i].SetTrigger("Appear");
            }
            else
            {
                rigidBodies[i].transform.position = Vector3.back * 68 + (jumpYPoses[i] - rigidBodies[0].transform.position.y) * Vector3.up;
                rigidBodies[i].gameObject.SetActive(false);
            }

            charIdleAnims[i].Play(0, 0, Random.value);
        }
        isAlive = true;
        isReady = true;
        aboutToDie = false;
        slowingDown = false;

        fallingBall = -1;

        // While this is above zero IsSafe returns true, so the revived balls cannot fall for that
        // time.
        reviveTimer = reviveCountDown;
        reviveTimerTextAnim.SetTrigger("Appear");

        speed = startSpeed;

        for (int i = 0; i < padTransforms.Length; i++)
        {
            if (i < RoadManager.laneCount)
            {
                padTransforms[i].gameObject.SetActive(true);
                padTransforms[i].localScale += Vector3.right * (Managers.roadManager.laneDistances[RoadManager.laneCount - 2] - padTransforms[i].localScale.x);
                padTransforms[i].position += Vector3.right * (rigidBodies[i].transform.position.x - padTransforms[i].position.x);
            }
            else
            {
                padTransforms[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Turns new touches into lane jumps. A touch on a pad collider picks the lane by the
    /// collider's name; any other touch picks the lane by which equal vertical strip of the screen
    /// it falls in.
    /// </summary>
    void CheckTouch()
    {
        if (!slowingDown && ScenesManager.gameState == "Scene" && isAlive)
        {
            if (Input.touchCount > 0)
            {
                for (int i = 0; i < Input.touches.Length; i++)
                {
                    // Only the first two touches are read, and only in the frame they begin.
                    if (i < 2 && Input.touches[i].phase == TouchPhase.Began)
                    {
                        // A ray from the camera through the touch, up to 68 units long, that can
                        // hit only the pad layer.
                        if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.touches[i].position), out rayHit, 68, rayCastLayerMaskPad))
                        {
                            // A collider with any name other than pad0 to pad3 does nothing, and
                            // the strip fallback is not tried.
                            switch (rayHit.collider.name)
                            {
                                case "pad0":
                                    {
                                        Jump00();
                                        break;
                                    }
                                case "pad1":
                                    {
                                        Jump01();
                                        break;
                                    }
                                case "pad2":
                                    {
                                        Jump02();
                                        break;
                                    }
                                case "pad3":
                                    {
                                        Jump03();
                                        break;
                                    }
                            }
                        }
                        else
                        {
                            // The screen is split into laneCount strips; with 3 lanes and a width
                            // of 900, x below 300 is lane 0, below 600 lane 1 and below 900 lane
                            // 2.
                            if (Input.touches[i].position.x < Screen.width / (float)RoadManager.laneCount)
                            {
                                Jump00();
                            }
                            else if (Input.touches[i].position.x < Screen.width / (float)RoadManager.laneCount * 2)
                            {
                                Jump01();
                            }
                            else if (Input.touches[i].position.x < Screen.width / (float)RoadManager.laneCount * 3)
                            {
                                Jump02();
                            }
                            else
                            {
                                Jump03();
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Every meshFilter gets the mesh of currentCharacter, so all balls look alike.
    /// </summary>
    void SetCharMeshes()
    {
        for (int i = 0; i < meshFilters.Length; i++)
        {
            meshFilters[i].mesh = charMeshes[currentCharacter];
        }
    }

    /// <summary>
    /// Spreads the three ray origins along z, charRadius ahead of and behind pos, so a ball counts
    /// as grounded while any part of its length is over the road.
    /// </summary>
    void PlaceRays(Vector3 pos)
    {
        theRay00.origin = pos;
        theRay01.origin = theRay00.origin + Vector3.forward * charRadius;
        theRay02.origin = theRay00.origin + Vector3.back * charRadius;
    }

    /// <summary>
    /// Returns false if a grounded lane has no ground under any of its three rays. An id of -1
    /// checks every used lane, and a lane index checks only that lane. Lanes in mid-jump are
    /// skipped, and while reviveTimer is not zero the result is always true.
    /// </summary>
    bool IsSafe(int id)
    {
        if (reviveTimer == 0)
        {
            if (id < 0)
            {
                for (int i = 0; i < RoadManager.laneCount; i++)
                {
                    if (!jumpings[i])
                    {
                        // The rays start 1.68 above the ball and are 6.8 long, so they reach 5.12
                        // below its position.
                        PlaceRays(rigidBodies[i].transform.position + Vector3.up * 1.68f);

                        if (!Physics.Raycast(theRay00, out rayHit, 6.8f, rayCastLayerMask))
                        {
                            if (!Physics.Raycast(theRay01, out rayHit, 6.8f, rayCastLayerMask))
                            {
                                if (!Physics.Raycast(theRay02, out rayHit, 6.8f, rayCastLayerMask))
                                {
                                    // A lane that has just landed and finds a gap is written into
                                    // fallingBall, so Update can leave it out of the forward push.
                                    if (justLanding[i])
                                    {
                                        justLanding[i] = false;
                                        if (fallingBall < 0)
                                        {
                                            fallingBall = i + 1;
                                        }
                                        else
                                        {
                                            fallingBall += (i + 1) * 10;
                                        }
                                    }
                                    // Returns at the first lane without ground, so each call
                                    // records at most one lane.
                                    return false;
                                }
                            }
                        }
                        // Ground was found, so the landing flag is done with.
                        justLanding[i] = false;
                    }
                }
            }
            else
            {
                if (!jumpings[id])
                {
                    PlaceRays(rigidBodies[id].transform.position + Vector3.up * 1.68f);

                    if (!Physics.Raycast(theRay00, out rayHit, 6.8f, rayCastLayerMask))
                    {
                        if (!Physics.Raycast(theRay01, out rayHit, 6.8f, rayCastLayerMask))
                        {
                            if (!Physics.Raycast(theRay02, out rayHit, 6.8f, rayCastLayerMask))
                            {
                                if (justLanding[id])
                                {
                                    justLanding[id] = false;
                                    if (fallingBall < 0)
                                    {
                                        fallingBall = id + 1;
                                    }
                                    else
                                    {
                                        fallingBall += (id + 1) * 10;
                                    }
                                }
                                return false;
                            }
                        }
                    }
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Refused while this lane is in the air or once ground has been lost; the other three Jump
    /// methods follow the same rule for their lanes.
    /// </summary>
    public void Jump00()
    {
        if (!jumpings[0] && !slowingDown)
        {
            StartCoroutine(Jump_00());
        }
    }
    public void Jump01()
    {
        if (!jumpings[1] && !slowingDown)
        {
            StartCoroutine(Jump_01());
        }
    }
    public void Jump02()
    {
        if (!jumpings[2] && !slowingDown)
        {
            StartCoroutine(Jump_02());
        }
    }
    public void Jump03()
    {
        if (!jumpings[3] && !slowingDown)
        {
            StartCoroutine(Jump_03());
        }
    }

    /// <summary>
    /// Writes a parabola into jumpYPoses[0] for jumpTime seconds: y = 4h(t/T) - 4h(t/T)², which is
    /// 0 at the start and the end and jumpHeight at the middle. With h = 2 and T = 0.5, t = 0.25
    /// gives -2 + 4 = 2. The other three coroutines do the same for their lanes.
    /// </summary>
    IEnumerator Jump_00()
    {
        float originalY = rigidBodies[0].transform.position.y;
        jumpings[0] = true;
        Managers.soundManager.PlayJumpSound();
        for (float t = 0; t < jumpTime; t += Time.deltaTime)
        {
            jumpYPoses[0] = originalY + (-4 * (jumpHeight / (jumpTime * jumpTime)) * (t * t) + 4 * (jumpHeight / (jumpTime)) * t);
            yield return null;
        }
        // The ball lands at the start height, not at originalY.
        jumpYPoses[0] = startPosTransform.position.y;
        jumpings[0] = false;

        // Flags the landing so the next IsSafe check can tell a fall on landing from an ordinary
        // gap.
        justLanding[0] = true;

        // No landing burst once the run has started to end.
        if (!slowingDown && isAlive)
        {
            landingParticles[0].transform.position = rigidBodies[0].transform.position;
            landingParticles[0].Play();
        }
    }

    IEnumerator Jump_01()
    {
        float originalY = rigidBodies[1].transform.position.y;
        jumpings[1] = true;
        Managers.soundManager.PlayJumpSound();
        for (float t = 0; t < jumpTime; t += Time.deltaTime)
        {
            jumpYPoses[1] = originalY + (-4 * (jumpHeight / (jumpTime * jumpTime)) * (t * t) + 4 * (jumpHeight / (jumpTime)) * t);
            yield return null;
        }
        jumpYPoses[1] = startPosTransform.position.y;
        jumpings[1] = false;

        justLanding[1] = true;

        if (!slowingDown && isAlive)
        {
            landingParticles[1].transform.position = rigidBodies[1].transform.position;
            landingParticles[1].Play();
        }
    }

    IEnumerator Jump_02()
    {
        float originalY = rigidBodies[2].transform.position.y;
        jumpings[2] = true;
        Managers.soundManager.PlayJumpSound();
        for (float t = 0; t < jumpTime; t += Time.deltaTime)
        {
            jumpYPoses[2] = originalY + (-4 * (jumpHeight / (jumpTime * jumpTime)) * (t * t) + 4 * (jumpHeight / (jumpTime)) * t);
            yield return null;
        }
        jumpYPoses[2] = startPosTransform.position.y;
        jumpings[2] = false;

        justLanding[2] = true;

        if (!slowingDown && isAlive)
        {
            landingParticles[2].transform.position = rigidBodies[2].transform.position;
            landingParticles[2].Play();
        }
    }

    IEnumerator Jump_03()
    {
        float originalY = rigidBodies[3].transform.position.y;
        jumpings[3] = true;
        Managers.soundManager.PlayJumpSound();
        for (float t = 0; t < jumpTime; t += Time.deltaTime)
        {
            jumpYPoses[3] = originalY + (-4 * (jumpHeight / (jumpTime * jumpTime)) * (t * t) + 4 * (jumpHeight / (jumpTime)) * t);
            yield return null;
        }
        jumpYPoses[3] = startPosTransform.position.y;
        jumpings[3] = false;

        justLanding[3] = true;

        if (!slowingDown && isAlive)
        {
            landingParticles[3].transform.position = rigidBodies[3].transform.position;
            landingParticles[3].Play();
        }
    }

    /// <summary>
    /// Waits timeToDie seconds after ground is lost, letting the unpushed balls visibly fall, and
    /// then calls Die.
    /// </summary>
    IEnumerator ToDie()
    {
        aboutToDie = true;
        yield return new WaitForSeconds(timeToDie);
        Die();
    }

    /// <summary>
    /// Ends the run: it stops every coroutine on this object, including jump arcs and pending
    /// unlock delays, hands the balls to physics, plays the explosions and computes revivePos. It
    /// then offers a revive or goes to DieForReal. A stopped jump leaves its jumpings flag set
    /// until Init or Revive clears it.
    /// </summary>
    public void Die()
    {
        StopAllCoroutines();
        isAlive = false;

        for (int i = 0; i < RoadManager.laneCount; i++)
        {
            if (rigidBodies[i].isKinematic)
            {
                rigidBodies[i].isKinematic = false;
            }
            charAnims[i].SetTrigger("Disappear");

            explodeParticles[i].transform.position = rigidBodies[i].transform.position;
            explodeParticles[i].Play();
        }

        for (int i = 0; i < trailRenderers.Length; i++)
        {
            trailRenderers[i].gameObject.SetActive(false);
        }

        // Keeps the start x and y and moves back along z; for example a start z of 0, lane 0 at
        // 120 and a reviveBackDistance of 10 give z 110.
        revivePos = startPosTransform.position + Vector3.forward * (rigidBodies[0].transform.position.z - reviveBackDistance - startPosTransform.position.z);

        Managers.soundManager.PlayDieSound();

        // A revive is offered only once per death chain, only when a rewarded ad is available and
        // only at 35% progress or more; for example a start z of 0, a destination of 200 and z 80
        // give 40%.
        if (!ScenesManager.revived && Managers.adsManager.HasIncentivizedAds() && Mathf.FloorToInt((rigidBodies[0].transform.position.z - startPosTransform.position.z) / (RoadManager.destinationZPos - startPosTransform.position.z) * 100) >= 35)
        {
            Managers.sceneManager.ShowRevivePopup();
        }
        else
        {
            DieForReal();
        }
    }

    /// <summary>
    /// Ends the run for good: clears the revived flag, records progress, adds to the saved attempt
    /// count and loads the game-over screen.
    /// </summary>
    public void DieForReal()
    {
        ScenesManager.revived = false;
        // Progress along z, floored; z 80 of 200 gives 40.
        completedPercentage = Mathf.FloorToInt((rigidBodies[0].transform.position.z - startPosTransform.position.z) / (RoadManager.destinationZPos - startPosTransform.position.z) * 100);
        Managers.soundManager.PlayDieSound();
        Managers.levelManager.finishTextAnim.SetTrigger("Fail");
        LevelManager.attempt++;
        PlayerPrefs.SetInt("Attempt", LevelManager.attempt);
        Managers.sceneManager.LoadGameOver();
    }

    /// <summary>
    /// Sets the unlock flag for each character whose level has been reached. It only ever writes 1,
    /// never clears a flag, and skips negative levels and the two social slots.
    /// </summary>
    public void CheckUnlockableCharacters()
    {
        int currentLevel = PlayerPrefs.GetInt("CurrentLevel");
        for (int i = 0; i < levelToUnlockChar.Length; i++)
        {
            if (i != facebookCharacterIndex && i != instagramCharacterIndex)
            {
                if (levelToUnlockChar[i] >= 0 && currentLevel >= levelToUnlockChar[i])
                {
                    PlayerPrefs.SetInt("CharacterUnlocked" + i, 1);
                }
            }
        }
    }
    
    /// <summary>
    /// Same rule for roads, with no slots excluded.
    /// </summary>
    public void CheckUnlockableRoads()
    {
        int currentLevel = PlayerPrefs.GetInt("CurrentLevel");
        for (int i = 0; i < levelToUnlockRoad.Length; i++)
        {
            if (levelToUnlockRoad[i] >= 0 && currentLevel >= levelToUnlockRoad[i])
            {
                PlayerPrefs.SetInt("RoadUnlocked" + i, 1);
            }
        }
    }

    public void CheckUnlockableTrails()
    {
        int currentLevel = PlayerPrefs.GetInt("CurrentLevel");
        for (int i = 0; i < levelToUnlockTrail.Length; i++)
        {
            if (levelToUnlockTrail[i] >= 0 && currentLevel >= levelToUnlockTrail[i])
            {
                PlayerPrefs.SetInt("TrailUnlocked" + i, 1);
            }
        }
    }

    /// <summary>
    /// Loads the chosen character and gem count, applies its mesh, moves the selector to its page
    /// and icon, and draws each icon locked or unlocked.
    /// </summary>
    public void ReadCharacterStatus()
    {
        currentCharacter = PlayerPrefs.GetInt("CurrentCharacter");
        facebookCharacterUnlocked = PlayerPrefs.GetInt("CharacterUnlocked" + facebookCharacterIndex);
        SetCharMeshes();
        // The page is found by integer division; with itemPerPage 6, character 8 is on page 1.
        selectorPageRectTransform.anchoredPosition = shopManager.charPageRectTransforms[currentCharacter / shopManager.itemPerPage].anchoredPosition;
        selectorRectTransform.anchoredPosition = lockIconRectTransforms[currentCharacter].anchoredPosition;

        gemCount = PlayerPrefs.GetInt("VideoCount");
        videoText.text = gemCount.ToString();

        for (int i = 0; i < lockAnims.Length; i++)
        {
            lockAnims[i].Play(0, 0, Random.value);
        }
        
        for (int i = 0; i < charIcons.Length; i++)
        {
            // Slot 0 always counts as unlocked, whatever its saved flag.
            if (PlayerPrefs.GetInt("CharacterUnlocked" + i) == 1 || i == 0)
            {
                lockIconRectTransforms[i].localScale = Vector3.zero;
                charIcons[i].color = Color.white;
            }
            else
            {
                lockIconRectTransforms[i].localScale = Vector3.one;
                charIcons[i].color = Color.black;
            }
        }
    }

    /// <summary>
    /// Like ReadCharacterStatus for roads, but it also applies the road skin and runs
    /// CheckUnlockableRoads first, so a level just reached shows as unlocked.
    /// </summary>
    public void ReadRoadStatus()
    {
        currentRoad = PlayerPrefs.GetInt("CurrentRoad");
        Managers.roadManager.ChangeSkin(currentRoad);
        selectorRoadPageRectTransform.anchoredPosition = shopManager.roadPageRectTransforms[currentRoad / shopManager.itemPerPage].anchoredPosition;
        selectorRoadRectTransform.anchoredPosition = lockIconRoadRectTransforms[currentRoad].anchoredPosition;

        gemCount = PlayerPrefs.GetInt("VideoCount");
        videoText.text = gemCount.ToString();

        CheckUnlockableRoads();

        for (int i = 0; i < lockRoadAnims.Length; i++)
        {
            lockRoadAnims[i].Play(0, 0, Random.value);
        }
        
        for (int i = 0; i < roadIcons.Length; i++)
        {
            if (PlayerPrefs.GetInt("RoadUnlocked" + i) == 1 || i == 0)
            {
                lockIconRoadRectTransforms[i].localScale = Vector3.zero;
                roadIcons[i].color = Color.white;
            }
            else
            {
                lockIconRoadRectTransforms[i].localScale = Vector3.one;
                roadIcons[i].color = Color.black;
            }
        }
    }

    /// <summary>
    /// Like ReadRoadStatus for trails; locked trail icons are hidden with the transparent tint
    /// rather than drawn black.
    /// </summary>
    public void ReadTrailStatus()
    {
        currentTrail = PlayerPrefs.GetInt("CurrentTrail");
        ChangeTrail(currentTrail);
        selectorTrailPageRectTransform.anchoredPosition = shopManager.trailPageRectTransforms[currentTrail / shopManager.itemPerPage].anchoredPosition;
        selectorTrailRectTransform.anchoredPosition = lockIconTrailRectTransforms[currentTrail].anchoredPosition;

        gemCount = PlayerPrefs.GetInt("VideoCount");
        videoText.text = gemCount.ToString();

        CheckUnlockableTrails();

        for (int i = 0; i < lockTrailAnims.Length; i++)
        {
            lockTrailAnims[i].Play(0, 0, Random.value);
        }
        
        for (int i = 0; i < trailIcons.Length; i++)
        {
            if (PlayerPrefs.GetInt("TrailUnlocked" + i) == 1 || i == 0)
            {
                lockIconTrailRectTransforms[i].localScale = Vector3.zero;
                trailIcons[i].color = Color.white;
            }
            else
            {
                lockIconTrailRectTransforms[i].localScale = Vector3.one;
                trailIcons[i].color = whiteTransparentColor;
            }
        }
    }

    /// <summary>
    /// Changes the trailMaterial asset itself, so every renderer that shares that material takes
    /// the new colour and texture.
    /// </summary>
    void ChangeTrail(int index)
    {
        trailMaterial.color = trailColors[index];
        trailMaterial.mainTexture = trailTextures[index];
    }

    public void UnlockFacebookCharacter()
    {
        StartCoroutine(UnlockFacebookCharacter_());
    }

    public void UnlockInstagramCharacter()
    {
        StartCoroutine(UnlockInstagramCharacter_());
    }

    /// <summary>
    /// After unlockCharDelay, unlocks and selects the facebookCharacterIndex slot if it is still
    /// locked; if it is already unlocked nothing changes. Die's StopAllCoroutines cancels it if it
    /// is still waiting.
    /// </summary>
    IEnumerator UnlockFacebookCharacter_()
    {
        yield return new WaitForSeconds(unlockCharDelay);

        if (PlayerPrefs.GetInt("CharacterUnlocked" + facebookCharacterIndex) == 0)
        {
            PlayerPrefs.SetInt("CharacterUnlocked" + facebookCharacterIndex, 1);
            facebookCharacterUnlocked = 1;

            lockIconRectTransforms[facebookCharacterIndex].localScale = Vector3.zero;
            charIcons[facebookCharacterIndex].color = Color.white;

            currentCharacter = facebookCharacterIndex;
            PlayerPrefs.SetInt("CurrentCharacter", currentCharacter);
            SetCharMeshes();
            Managers.soundManager.PlaySelectCharSound();

            selectorPageRectTransform.anchoredPosition = shopManager.charPageRectTransforms[fb_instagramCharPage].anchoredPosition;
            selectorRectTransform.anchoredPosition = lockIconRectTransforms[currentCharacter].anchoredPosition;
        }
    }

    /// <summary>
    /// Same as the Facebook unlock for instagramCharacterIndex, except that
    /// facebookCharacterUnlocked is left alone.
    /// </summary>
    IEnumerator UnlockInstagramCharacter_()
    {
        yield return new WaitForSeconds(unlockCharDelay);

        if (PlayerPrefs.GetInt("CharacterUnlocked" + instagramCharacterIndex) == 0)
        {
            PlayerPrefs.SetInt("CharacterUnlocked" + instagramCharacterIndex, 1);

            lockIconRectTransforms[instagramCharacterIndex].localScale = Vector3.zero;
            charIcons[instagramCharacterIndex].color = Color.white;

            currentCharacter = instagramCharacterIndex;
            PlayerPrefs.SetInt("CurrentCharacter", currentCharacter);
            SetCharMeshes();
            Managers.soundManager.PlaySelectCharSound();

            selectorPageRectTransform.anchoredPosition = shopManager.charPageRectTransforms[fb_instagramCharPage].anchoredPosition;
            selectorRectTransform.anchoredPosition = lockIconRectTransforms[currentCharacter].anchoredPosition;
        }
    }

    /// <summary>
    /// A locked character is bought when gemCount is at least its price; with 5 gems and a price of
    /// 3 the balance drops to 2 and it is selected in the same click. An exact balance is enough.
    /// Short of gems, a warning shows the price and, if there is one, the level gate. The social
    /// slots open the follow actions instead of being bought.
    /// </summary>
    void SelectCharacter(int index)
    {
        if (PlayerPrefs.GetInt("CharacterUnlocked" + index) == 0)
        {
            if (index != facebookCharacterIndex && index != instagramCharacterIndex)
            {
                if (gemCount < videoToUnlockChar[index])
                {
                    Managers.soundManager.PlayWrongClickSound();
                    if (levelToUnlockChar[index] >= 0)
                    {
                        warningText.text = "REACH LEVEL " + levelToUnlockChar[index].ToString() + " OR\n " + videoToUnlockChar[index].ToString() + " GEMS";
                    }
                    else
                    {
                        warningText.text = videoToUnlockChar[index].ToString() + " GEMS";
                    }
                    warningAnim.SetTrigger("Warning");
                }
                else
                {
                    gemCount -= videoToUnlockChar[index];
                    PlayerPrefs.SetInt("VideoCount", gemCount);
                    videoText.text = gemCount.ToString();
                    lockIconRectTransforms[index].localScale = Vector3.zero;
                    charIcons[index].color = Color.white;
                    PlayerPrefs.SetInt("CharacterUnlocked" + index, 1);
                }
            }
            else if (index == facebookCharacterIndex)
            {
                Managers.sceneManager.FollowFacebook();
            }
            else
            {
                Managers.sceneManager.FollowInstagram();
            }
        }
        
        // Reads the flag again so that a character bought just above is selected by this same
        // click.
        if (PlayerPrefs.GetInt("CharacterUnlocked" + index) == 1)
        {
            currentCharacter = index;
            PlayerPrefs.SetInt("CurrentCharacter", currentCharacter);
            SetCharMeshes();
            Managers.soundManager.PlaySelectCharSound();

            selectorPageRectTransform.anchoredPosition = shopManager.charPageRectTransforms[currentCharacter / shopManager.itemPerPage].anchoredPosition;
            selectorRectTransform.anchoredPosition = lockIconRectTransforms[currentCharacter].anchoredPosition;

            charSelectorAnim.SetTrigger("Select");
        }
    }

    /// <summary>
    /// Same buy-then-select flow as SelectCharacter for roads, with no social slots; selecting
    /// applies the road skin.
    /// </summary>
    void SelectRoad(int index)
    {
        if (PlayerPrefs.GetInt("RoadUnlocked" + index) == 0)
        {
            if (gemCount < videoToUnlockRoad[index])
            {
                Managers.soundManager.PlayWrongClickSound();
                if (levelToUnlockRoad[index] >= 0)
                {
                    warningText.text = "REACH LEVEL " + levelToUnlockRoad[index].ToString() + " OR\n " + videoToUnlockRoad[index].ToString() + " GEMS";
                }
                else
                {
                    warningText.text = videoToUnlockRoad[index].ToString() + " GEMS";
                }
                warningAnim.SetTrigger("Warning");
            }
            else
            {
                gemCount -= videoToUnlockRoad[index];
                PlayerPrefs.SetInt("VideoCount", gemCount);
                videoText.text = gemCount.ToString();
                lockIconRoadRectTransforms[index].localScale = Vector3.zero;
                roadIcons[index].color = Color.white;
                PlayerPrefs.SetInt("RoadUnlocked" + index, 1);
            }
        }

        if (PlayerPrefs.GetInt("RoadUnlocked" + index) == 1)
        {
            currentRoad = index;
            PlayerPrefs.SetInt("CurrentRoad", currentRoad);
            Managers.roadManager.ChangeSkin(index);
            Managers.soundManager.PlaySelectCharSound();

            selectorRoadPageRectTransform.anchoredPosition = shopManager.roadPageRectTransforms[currentRoad / shopManager.itemPerPage].anchoredPosition;
            selectorRoadRectTransform.anchoredPosition = lockIconRoadRectTransforms[currentRoad].anchoredPosition;

            roadSelectorAnim.SetTrigger("Select");
        }
    }

    /// <summary>
    /// Same flow for trails; selecting one recolours the shared trail material.
    /// </summary>
    void SelectTrail(int index)
    {
        if (PlayerPrefs.GetInt("TrailUnlocked" + index) == 0)
        {
            if (gemCount < videoToUnlockTrail[index])
            {
                Managers.soundManager.PlayWrongClickSound();
                if (levelToUnlockTrail[index] >= 0)
                {
                    warningText.text = "REACH LEVEL " + levelToUnlockTrail[index].ToString() + " OR\n " + videoToUnlockTrail[index].ToString() + " GEMS";
                }
                else
                {
                    warningText.text = videoToUnlockTrail[index].ToString() + " GEMS";
                }
                warningAnim.SetTrigger("Warning");
            }
            else
            {
                gemCount -= videoToUnlockTrail[index];
                PlayerPrefs.SetInt("VideoCount", gemCount);
                videoText.text = gemCount.ToString();
                lockIconTrailRectTransforms[index].localScale = Vector3.zero;
                trailIcons[index].color = Color.white;
                PlayerPrefs.SetInt("TrailUnlocked" + index, 1);
            }
        }
        
        if (PlayerPrefs.GetInt("TrailUnlocked" + index) == 1)
        {
            currentTrail = index;
            PlayerPrefs.SetInt("CurrentTrail", currentTrail);
            ChangeTrail(index);
            Managers.soundManager.PlaySelectCharSound();

            selectorTrailPageRectTransform.anchoredPosition = shopManager.trailPageRectTransforms[currentTrail / shopManager.itemPerPage].anchoredPosition;
            selectorTrailRectTransform.anchoredPosition = lockIconTrailRectTransforms[currentTrail].anchoredPosition;

            trailSelectorAnim.SetTrigger("Select");
        }
    }

    /// <summary>
    /// Adds one gem, then saves and shows the new balance.
    /// </summary>
    public void AddGem()
    {
        gemCount++;
        PlayerPrefs.SetInt("VideoCount", gemCount);
        videoText.text = gemCount.ToString();
    }
}
