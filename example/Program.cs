/*
 * Builds the scene, runs one frame so each Awake fills its static fields, then plays two runs on
 * the same scene. Play presses the play button and steps frames while the state is "Scene", the
 * level is unfinished and fewer than 3600 frames have passed, which is 60 s at 60 frames a second.
 * It prints each jump start, each progress step ending in 0%, the first fall and the outcome.
 * PlayerPrefs values carry over from the first run to the second.
 */
using System;
using UnityEngine;

// Starts the game on the example's scene and plays two runs of its 3-lane level: one that jumps
// every gap to the finish, and one that stops touching until a ball falls.
public static class Program
{
    public static void Main()
    {
        GameScene scene = GameScene.Build();
        // Runs before any run so that RoadManager's Awake sets laneCount and destinationZPos,
        // which the run header prints.
        scene.Frame();
        Play(scene, 1, 1000);
        Play(scene, 2, 40);
    }

    // The player touches the pads before each gap while lane 0 is short of stopTouchingZ.
    static void Play(GameScene scene, int run, float stopTouchingZ)
    {
        scene.playButton.onClick.Invoke();
        Console.WriteLine("Run " + run + ": " + RoadManager.laneCount + " lanes, destination at z " + RoadManager.destinationZPos);
        // Last frame's jumping flag per lane, so a jump is printed only on the frame it starts.
        bool[] jumping = new bool[4];
        string score = "";
        bool falling = false;
        for (int frame = 0; frame < 60 * 60 && ScenesManager.gameState == "Scene" && !LevelManager.finished; frame++)
        {
            if (scene.BallZ(0) < stopTouchingZ)
            {
                scene.PlayFrame();
            }
            else
            {
                scene.Frame();
            }
            for (int lane = 0; lane < RoadManager.laneCount; lane++)
            {
                if (CharacterManager.jumpings[lane] && !jumping[lane])
                {
                    Console.WriteLine("  lane " + lane + " jumps at z " + scene.BallZ(lane).ToString("0.0"));
                }
                jumping[lane] = CharacterManager.jumpings[lane];
            }
            // Prints once per change and only at 0%, 10% and so on up to 100%, since each of these
            // ends in 0%.
            if (scene.sceneManager.scoreText.text != score && scene.sceneManager.scoreText.text.EndsWith("0%"))
            {
                Console.WriteLine("  progress " + scene.sceneManager.scoreText.text + ", speed " + CharacterManager.speed.ToString("0.0"));
            }
            score = scene.sceneManager.scoreText.text;
            // falling limits the fall message to the first frame in a run where slowingDown is
            // seen.
            if (CharacterManager.slowingDown && !falling)
            {
                falling = true;
                Console.WriteLine("  lane " + scene.LaneOverGap() + " falls into a gap at z " + scene.BallZ(0).ToString("0.0") + " (fallingBall " + CharacterManager.fallingBall + ")");
            }
        }
        if (LevelManager.finished)
        {
            Console.WriteLine("  finish: \"" + scene.levelManager.finishTextAnim.lastTrigger + "\", level " + PlayerPrefs.GetInt("CurrentLevel") + " reached");
        }
        else
        {
            Console.WriteLine("  " + ScenesManager.gameState + ": \"" + scene.levelManager.finishTextAnim.lastTrigger + "\", completed " + scene.sceneManager.completedText.text + ", attempt " + PlayerPrefs.GetInt("Attempt"));
        }
    }
}
