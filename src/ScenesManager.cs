/*
 * Keeps the game state string and the revive flag as statics and drives the scene's UI text.
 * LoadScene starts a run. UpdateScore turns ball 0's z into a percentage of the
 * start-to-destination distance and finishes the level at 100. Each follow method opens its URL
 * and then unlocks a character.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScenesManager : MonoBehaviour
{
    public static string gameState;
    public static bool revived;

    public CharacterManager characterManager;
    public Text scoreText;
    public Text completedText;
    public GameObject revivePopup;
    public string facebookUrl;
    public string instagramUrl;

    public void LoadScene()
    {
        gameState = "Scene";
        LevelManager.finished = false;
        characterManager.Init();
    }

    public void UpdateScore()
    {
        float startZ = characterManager.startPosTransform.position.z;
        // With start z 0 and destination 100, ball 0 at z 37.9 gives 37%. The floor means 100% and
        // Finish come only once the ball reaches the destination z.
        int percentage = Mathf.FloorToInt((characterManager.rigidBodies[0].transform.position.z - startZ) / (RoadManager.destinationZPos - startZ) * 100);
        scoreText.text = percentage + "%";

        if (percentage >= 100)
        {
            Managers.levelManager.Finish();
        }
    }

    public void ShowRevivePopup()
    {
        revived = true;
        revivePopup.SetActive(true);
    }

    public void LoadGameOver()
    {
        gameState = "GameOver";
        completedText.text = CharacterManager.completedPercentage + "%";
    }

    public void FollowFacebook()
    {
        Application.OpenURL(facebookUrl);
        characterManager.UnlockFacebookCharacter();
    }

    public void FollowInstagram()
    {
        Application.OpenURL(instagramUrl);
        characterManager.UnlockInstagramCharacter();
    }
}
