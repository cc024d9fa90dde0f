/*
 * Publishes the managers on its own GameObject as static fields at Awake, so scripts reach them as
 * Managers.levelManager and so on. A manager on another object stays null here.
 */
using UnityEngine;

public class Managers : MonoBehaviour
{
    public static ScenesManager sceneManager;
    public static RoadManager roadManager;
    public static SoundManager soundManager;
    public static LevelManager levelManager;
    public static AdsManager adsManager;

    void Awake()
    {
        sceneManager = GetComponent<ScenesManager>();
        roadManager = GetComponent<RoadManager>();
        soundManager = GetComponent<SoundManager>();
        levelManager = GetComponent<LevelManager>();
        adsManager = GetComponent<AdsManager>();
    }
}
