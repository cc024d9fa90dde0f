/*
 * Tests of the run loop, driven frame by frame on a built GameScene: the starting line-up and
 * speed ramp, jumps from touches, falls into gaps, revive, and finishing the level. Game state
 * lives in statics of CharacterManager, ScenesManager and LevelManager and in PlayerPrefs, so
 * Start wipes these before each scene is built, and tests run one at a time. Most tests call Run,
 * which also presses play. They then step frames directly or through PlayTo, which plays until
 * lane 0 reaches a given z, and read the statics afterwards.
 */
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class RunTests
{
    // A new start of the game on the example's scene, with these values stored beforehand.
    public static GameScene Start(params (string key, int value)[] stored)
    {
        // Stored values survive between tests in one process, so they are wiped first and the
        // given pairs are written only after the wipe.
        PlayerPrefs.DeleteAll();
        // The revive flag is static and would otherwise carry a used revive into the next test.
        ScenesManager.revived = false;
        foreach ((string key, int value) in stored)
        {
            PlayerPrefs.SetInt(key, value);
        }
        GameScene scene = GameScene.Build();
        // One frame runs before returning, so callers see the scene after its first update.
        scene.Frame();
        return scene;
    }

    static GameScene Run()
    {
        GameScene scene = Start();
        scene.playButton.onClick.Invoke();
        return scene;
    }

    static void Frames(GameScene scene, int count)
    {
        for (int i = 0; i < count; i++)
        {
            scene.Frame();
        }
    }

    // The player jumps every gap until lane 0 reaches z.
    static void PlayTo(GameScene scene, float z)
    {
        while (scene.BallZ(0) < z)
        {
            scene.PlayFrame();
        }
    }

    static void TouchPad(GameScene scene, int lane)
    {
        // Touches the screen point under the pad's world position, so it hits the pad itself
        // rather than a screen strip.
        scene.Touch(scene.ScreenPoint(scene.characterManager.padTransforms[lane].position));
    }

    static Vector2 Strip(int lane)
    {
        // Puts x 100 pixels into the lane's third of the screen width. With a width of 1080, lane
        // 2 gives 360 * 2 + 100 = 820.
        return new Vector2(Screen.width / 3f * lane + 100, 1800);
    }

    [Fact]
    public void LoadSceneLinesUpTheBallsAndRunsThemForward()
    {
        GameScene scene = Run();
        CharacterManager c = scene.characterManager;
        float spacing = scene.roadManager.laneDistances[1];

        for (int i = 0; i < 3; i++)
        {
            // The lanes are spaced by laneDistances[1] and centred on lane 1, so lanes 0, 1 and 2
            // sit at -spacing, 0 and +spacing.
            Assert.Equal((i - 1) * spacing, c.rigidBodies[i].transform.position.x);
            Assert.Equal(c.rigidBodies[i].transform.position.x, c.padTransforms[i].position.x);
            Assert.Equal(spacing, c.padTransforms[i].localScale.x);
        }
        // The fourth ball and its pad start inactive, with the ball parked at z -68.
        Assert.False(c.rigidBodies[3].gameObject.activeSelf);
        Assert.Equal(-68, c.rigidBodies[3].transform.position.z);
        Assert.False(c.padTransforms[3].gameObject.activeSelf);
        Assert.Equal(c.startSpeed, CharacterManager.speed);

        Frames(scene, 60);
        // After 60 frames the speed has risen by exactly one speedStep, and lane 2 is at about z
        // 8.5.
        Assert.Equal(c.startSpeed + c.speedStep, CharacterManager.speed, 2);
        Assert.Equal(8.5f, scene.BallZ(2), 1);
        PlayTo(scene, 45);
        Assert.Equal(c.endSpeed, CharacterManager.speed, 1);
    }

    [Fact]
    public void TouchingAPadJumpsItsLaneOnTheParabola()
    {
        GameScene scene = Run();
        CharacterManager c = scene.characterManager;
        TouchPad(scene, 1);
        Assert.True(CharacterManager.jumpings[1]);
        Assert.False(CharacterManager.jumpings[0]);
        Assert.Equal(scene.soundManager.jumpClip, scene.soundManager.audioSource.lastPlayedClip);

        Frames(scene, 16);
        // Sixteen frames in, the ball is at the top of its arc: the resting height of 0.5 plus
        // jumpHeight.
        Assert.Equal(0.5f + c.jumpHeight, c.rigidBodies[1].transform.position.y, 2);
        scene.soundManager.audioSource.lastPlayedClip = null;
        TouchPad(scene, 1);
        // A touch while the ball is in the air plays no jump sound, so there is no second jump.
        Assert.Null(scene.soundManager.audioSource.lastPlayedClip);

        int frames = 0;
        while (CharacterManager.jumpings[1])
        {
            Assert.False(c.landingParticles[1].isPlaying);
            scene.Frame();
            frames++;
        }
        // The landing comes 13 to 14 frames after the peak. Landing particles start only then, at
        // the ball's z.
        Assert.InRange(frames, 13, 14);
        Assert.True(c.landingParticles[1].isPlaying);
        Assert.Equal(c.rigidBodies[1].transform.position.z, c.landingParticles[1].transform.position.z);
        scene.Frame();
        // On the next frame the height is back at exactly 0.5.
        Assert.Equal(0.5f, c.rigidBodies[1].transform.position.y);
    }

    [Fact]
    public void TouchesOutsideThePadsPickTheLaneByScreenStrip()
    {
        GameScene scene = Run();
        scene.Touch(Strip(2), Strip(0), Strip(1));
        // Lanes 2 and 0 jump, but the third touch, in strip 1, leaves lane 1 on the ground.
        Assert.Equal(new[] { true, false, true, false }, CharacterManager.jumpings);

        Frames(scene, 40);
        // A touch held in the Stationary phase starts no jump, while the new touch from
        // scene.Touch does.
        Input.touches = new[] { new Touch { position = Strip(1), phase = TouchPhase.Stationary } };
        scene.Frame();
        Assert.False(CharacterManager.jumpings[1]);
        scene.Touch(Strip(1));
        Assert.True(CharacterManager.jumpings[1]);
    }

    [Fact]
    public void RunningIntoAGapSlowsDownThenEndsTheRun()
    {
        GameScene scene = Run();
        CharacterManager c = scene.characterManager;
        PlayTo(scene, 40);
        while (!CharacterManager.slowingDown)
        {
            scene.Frame();
        }
        // The run ends over lane 2's gap while no ball has fallen, so fallingBall stays -1.
        Assert.Equal(2, scene.LaneOverGap());
        Assert.Equal(-1, CharacterManager.fallingBall);
        for (int i = 0; i < 3; i++)
        {
            Assert.False(c.rigidBodies[i].isKinematic);
            // Every ball stops being kinematic and keeps 86% of endSpeed along z. A pad touch
            // during this slow-down starts no jump.
            Assert.Equal(c.endSpeed * 0.86f, c.rigidBodies[i].velocity.z, 3);
        }
        TouchPad(scene, 0);
        Assert.False(CharacterManager.jumpings[0]);

        Frames(scene, 55);
        // Lane 0 explodes between 55 and 65 frames after the slow-down begins.
        Assert.False(c.explodeParticles[0].isPlaying);
        Frames(scene, 10);
        Assert.True(c.explodeParticles[0].isPlaying);
        // No ad was loaded, so no revive popup is offered and the run goes straight to GameOver
        // with the Fail trigger.
        Assert.False(scene.revivePopup.activeSelf);
        Assert.Equal("GameOver", ScenesManager.gameState);
        Assert.Equal("Fail", scene.levelManager.finishTextAnim.lastTrigger);
        Assert.InRange(CharacterManager.completedPercentage, 44, 60);
        Assert.Equal(CharacterManager.completedPercentage + "%", scene.sceneManager.completedText.text);
        Assert.Equal(1, PlayerPrefs.GetInt("Attempt"));

        // Clearing the static count and building a new scene shows that the attempt count is read
        // back from PlayerPrefs.
        LevelManager.attempt = 0;
        GameScene.Build().Frame();
        Assert.Equal(1, LevelManager.attempt);
    }

    // The ball of lane jumps too early and lands in its next gap, as the second fallen lane when
    // fallenBefore is one.
    static void LandInGap(GameScene scene, int lane, int fallenBefore)
    {
        // Gives 32 for lane 1 and 44 for lane 2. The pad is touched 4 units early, so the ball
        // comes down within 3 units past the gap's start.
        float gapStart = 20 + 12 * lane;
        PlayTo(scene, gapStart - 4);
        // Preset so that the run is treated as if another lane had already fallen.
        CharacterManager.fallingBall = fallenBefore;
        TouchPad(scene, lane);
        while (!CharacterManager.slowingDown)
        {
            scene.Frame();
        }
        Assert.InRange(scene.BallZ(lane), gapStart, gapStart + 3);
    }

    [Theory]
    [InlineData(1, -1, 2)]
    [InlineData(2, 2, 32)]
    public void ABallThatLandsOnAGapIsRecordedAndLeftToFall(int lane, int fallenBefore, int fallingBall)
    {
        GameScene scene = Run();
        LandInGap(scene, lane, fallenBefore);
        // Lane 1 with nothing fallen gives 2, which is lane + 1. Lane 2 after lane 1 gives 32,
        // with the new lane + 1 in the tens and the earlier one in the units.
        Assert.Equal(fallingBall, CharacterManager.fallingBall);
        for (int i = 0; i < 3; i++)
        {
            // For 2 this gives lanes 1 and -1, so only lane 1. For 32 it gives lanes 1 and 2.
            // Fallen balls have zero z velocity, and the rest keep 10.32.
            bool fallen = i == fallingBall % 10 - 1 || i == fallingBall / 10 - 1;
            Assert.Equal(fallen ? 0 : 10.32f, scene.characterManager.rigidBodies[i].velocity.z, 3);
        }
    }

    [Fact]
    public void ReviveBringsTheBallsBackOnceARun()
    {
        GameScene scene = Run();
        CharacterManager c = scene.characterManager;
        scene.adsManager.adLoaded = true;
        PlayTo(scene, 40);
        while (!scene.revivePopup.activeSelf)
        {
            scene.Frame();
        }
        // The run stopped one frame ago, at 10.32 units per second and 1/60 s per frame, so this
        // is about 0.172 behind the current z.
        float deathZ = scene.BallZ(0) - 10.32f / 60;
        Assert.Equal("Scene", ScenesManager.gameState);
        Assert.False(CharacterManager.isAlive);

        scene.reviveButton.onClick.Invoke();
        Assert.False(scene.revivePopup.activeSelf);
        Assert.True(CharacterManager.isAlive);
        Assert.Equal(deathZ - c.reviveBackDistance, scene.BallZ(0), 3);
        Assert.Equal(deathZ - c.reviveBackDistance, scene.BallZ(2), 3);
        // Revive moves every ball back by reviveBackDistance, which still leaves lane 2 over its
        // gap.
        Assert.Equal(2, scene.LaneOverGap());

        string shown = "";
        while (CharacterManager.reviveTimer > 0)
        {
            scene.Frame();
            if (!shown.EndsWith(c.reviveTimerText.text))
            {
                shown += c.reviveTimerText.text;
            }
        }
        // Each countdown value is collected once as it appears. The timer runs 3, 2, 1, 0 and then
        // plays Disappear, and the slow-down is cleared.
        Assert.Equal("3210", shown);
        Assert.Equal("Disappear", c.reviveTimerTextAnim.lastTrigger);
        Assert.False(CharacterManager.slowingDown);

        while (ScenesManager.gameState == "Scene")
        {
            scene.Frame();
            Assert.False(scene.revivePopup.activeSelf);
        }
        // The popup is never offered a second time in the same run, and the revived flag is reset
        // once the run ends.
        Assert.False(ScenesManager.revived);
    }

    [Fact]
    public void RevivePopupIsOfferedOnlyFromThirtyFivePercentWithAnAd()
    {
        GameScene scene = Run();
        scene.adsManager.adLoaded = true;
        while (ScenesManager.gameState == "Scene")
        {
            scene.Frame();
            Assert.False(scene.revivePopup.activeSelf);
        }
        // Without jumps, the first run dies below 35%, so no popup is shown even with an ad
        // loaded.
        Assert.InRange(CharacterManager.completedPercentage, 20, 34);

        scene.playButton.onClick.Invoke();
        PlayTo(scene, 40);
        while (!scene.revivePopup.activeSelf)
        {
            scene.Frame();
        }
        scene.giveUpButton.onClick.Invoke();
        Assert.False(scene.revivePopup.activeSelf);
        Assert.Equal("GameOver", ScenesManager.gameState);
        // A second play is the second attempt. Giving up hides the popup and ends the game.
        Assert.Equal(2, LevelManager.attempt);
    }

    [Fact]
    public void ReachingTheDestinationFinishesTheLevel()
    {
        GameScene scene = Run();
        PlayTo(scene, 37.5f);
        // At this point the score shows one percent per unit of lane 0's z, rounded down.
        Assert.Equal(Mathf.FloorToInt(scene.BallZ(0)) + "%", scene.sceneManager.scoreText.text);
        while (!LevelManager.finished)
        {
            scene.PlayFrame();
        }
        float z = scene.BallZ(0);
        Assert.Equal("100%", scene.sceneManager.scoreText.text);
        Assert.Equal("Finish", scene.levelManager.finishTextAnim.lastTrigger);
        // Finishing level 1 stores CurrentLevel 1 and unlocks character 1 but not character 2.
        Assert.Equal(1, PlayerPrefs.GetInt("CurrentLevel"));
        Assert.Equal(1, PlayerPrefs.GetInt("CharacterUnlocked1"));
        Assert.Equal(0, PlayerPrefs.GetInt("CharacterUnlocked2"));

        Frames(scene, 200);
        // After the finish the balls stand still, stay alive, and the state stays Scene.
        Assert.Equal(z, scene.BallZ(0));
        Assert.True(CharacterManager.isAlive);
        Assert.Equal("Scene", ScenesManager.gameState);

        scene.playButton.onClick.Invoke();
        Assert.False(LevelManager.finished);
        // Play restarts at z 0 and clears the finished flag, and the next frame moves forward
        // again.
        Assert.Equal(0, scene.BallZ(0));
        scene.Frame();
        Assert.True(scene.BallZ(0) > 0);
    }
}
