/*
 * Holds the finish flag and the attempt count, which is read from PlayerPrefs at Awake. Finish,
 * which ScenesManager.UpdateScore calls at 100%, sets the flag, triggers the finish animation,
 * raises CurrentLevel by one and has CharacterManager recheck unlocks.
 */
using UnityEngine;

public class LevelManager : MonoBehaviour
{
    public static bool finished;
    public static int attempt;

    public Animator finishTextAnim;
    public CharacterManager characterManager;

    void Awake()
    {
        attempt = PlayerPrefs.GetInt("Attempt");
    }

    public void Finish()
    {
        finished = true;
        finishTextAnim.SetTrigger("Finish");
        PlayerPrefs.SetInt("CurrentLevel", PlayerPrefs.GetInt("CurrentLevel") + 1);
        characterManager.CheckUnlockableCharacters();
    }
}
