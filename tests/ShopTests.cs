/*
 * Tests of the shop, driven through the scene's buttons and PlayerPrefs. They check that stored
 * choices are applied at start, that an owned character, road or trail is selected and stored when
 * picked, and that a locked one is bought with gems from VideoCount or answered with a warning.
 * They also check that following a social link unlocks its character after a delay. Each test
 * begins with RunTests.Start, so only the listed pairs are stored when the scene is built.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ShopTests
{
    [Fact]
    public void AwakeAppliesTheStoredStatus()
    {
        // Stores character 4, road 1 and trail 3 as current, 7 gems and level 2.
        GameScene scene = RunTests.Start(("CurrentCharacter", 4), ("CharacterUnlocked4", 1), ("CurrentRoad", 1), ("CurrentTrail", 3), ("TrailUnlocked3", 1), ("VideoCount", 7), ("CurrentLevel", 2));
        CharacterManager c = scene.characterManager;

        Assert.All(c.meshFilters, filter => Assert.Equal(c.charMeshes[4], filter.mesh));
        Assert.Equal(scene.roadManager.roadTextures[1], scene.roadManager.roadMaterial.mainTexture);
        Assert.Equal(c.trailColors[3], c.trailMaterial.color);
        Assert.Equal(c.trailTextures[3], c.trailMaterial.mainTexture);
        Assert.Equal(c.lockIconRectTransforms[4].anchoredPosition, c.selectorRectTransform.anchoredPosition);
        // Selectors sit on the chosen item's lock icon and its page. Character 4 is on character
        // page 1, road 1 on road page 0 and trail 3 on trail page 1.
        Assert.Equal(scene.shopManager.charPageRectTransforms[1].anchoredPosition, c.selectorPageRectTransform.anchoredPosition);
        Assert.Equal(c.lockIconRoadRectTransforms[1].anchoredPosition, c.selectorRoadRectTransform.anchoredPosition);
        Assert.Equal(scene.shopManager.roadPageRectTransforms[0].anchoredPosition, c.selectorRoadPageRectTransform.anchoredPosition);
        Assert.Equal(scene.shopManager.trailPageRectTransforms[1].anchoredPosition, c.selectorTrailPageRectTransform.anchoredPosition);

        // Character icons are white for 0 and the owned 4 and black for 1 to 3. The owned item's
        // lock icon is scaled to zero, while a locked one keeps full scale.
        Assert.Equal(new[] { Color.white, Color.black, Color.black, Color.black, Color.white }, c.charIcons[0..5].Select(icon => icon.color));
        Assert.Equal(Vector3.zero, c.lockIconRectTransforms[4].localScale);
        Assert.Equal(Vector3.one, c.lockIconRectTransforms[1].localScale);
        Assert.Equal(new[] { Color.white, Color.white, Color.black, Color.black }, c.roadIcons.Select(icon => icon.color));
        Assert.Equal(new[] { Color.white, Color.white, new Color(1, 1, 1, 0), Color.white }, c.trailIcons.Select(icon => icon.color));
        Assert.All(c.lockAnims, anim => Assert.True(anim.isPlaying));

        Assert.Equal("7", c.videoText.text);
        // Characters 0 to 5 cost 5 gems per index, while 6 and 7 show FOLLOW instead of a price.
        // Road 2 costs 10 and trail 3 costs 15, in line with the same step.
        Assert.Equal(new[] { "0", "5", "10", "15", "20", "25", "FOLLOW", "FOLLOW" }, c.videoCostTexts.Select(text => text.text));
        Assert.Equal("10", c.roadVideoCostTexts[2].text);
        Assert.Equal("15", c.trailVideoCostTexts[3].text);
    }

    [Fact]
    public void PickingAnOwnedItemSelectsAndStoresIt()
    {
        GameScene scene = RunTests.Start(("CharacterUnlocked2", 1), ("RoadUnlocked3", 1), ("TrailUnlocked3", 1));
        CharacterManager c = scene.characterManager;

        // Picking an owned character stores it, swaps every ball's mesh, moves the selector, fires
        // Select and plays the selection sound.
        c.charSelectBtns[2].onClick.Invoke();
        Assert.Equal(2, PlayerPrefs.GetInt("CurrentCharacter"));
        Assert.All(c.meshFilters, filter => Assert.Equal(c.charMeshes[2], filter.mesh));
        Assert.Equal(c.lockIconRectTransforms[2].anchoredPosition, c.selectorRectTransform.anchoredPosition);
        Assert.Equal("Select", c.charSelectorAnim.lastTrigger);
        Assert.Equal(scene.soundManager.selectCharClip, scene.soundManager.audioSource.lastPlayedClip);

        c.roadSelectBtns[3].onClick.Invoke();
        Assert.Equal(3, PlayerPrefs.GetInt("CurrentRoad"));
        Assert.Equal(scene.roadManager.roadTextures[3], scene.roadManager.roadMaterial.mainTexture);
        // Road 3 is on road page 1.
        Assert.Equal(scene.shopManager.roadPageRectTransforms[1].anchoredPosition, c.selectorRoadPageRectTransform.anchoredPosition);
        Assert.Equal("Select", c.roadSelectorAnim.lastTrigger);

        c.trailSelectBtns[3].onClick.Invoke();
        Assert.Equal(3, PlayerPrefs.GetInt("CurrentTrail"));
        Assert.Equal(c.trailTextures[3], c.trailMaterial.mainTexture);
        Assert.Equal(c.lockIconTrailRectTransforms[3].anchoredPosition, c.selectorTrailRectTransform.anchoredPosition);
        Assert.Equal("Select", c.trailSelectorAnim.lastTrigger);
    }

    [Fact]
    public void BuyingAnItemTakesItsPriceInGems()
    {
        GameScene scene = RunTests.Start(("VideoCount", 10));
        CharacterManager c = scene.characterManager;

        c.roadSelectBtns[2].onClick.Invoke();
        // Road 2 costs exactly the 10 stored gems, so buying it leaves 0, whitens its icon, and
        // selects and stores it.
        Assert.Equal(0, PlayerPrefs.GetInt("VideoCount"));
        Assert.Equal("0", c.videoText.text);
        Assert.Equal(Color.white, c.roadIcons[2].color);
        Assert.Equal(2, PlayerPrefs.GetInt("CurrentRoad"));

        c.charSelectBtns[2].onClick.Invoke();
        // With no gems left, each locked pick shows its price and stores nothing. Character 2 also
        // names level 3 as a way to unlock it, while character 3 and trail 2 show only their gem
        // price.
        Assert.Equal("REACH LEVEL 3 OR\n 10 GEMS", c.warningText.text);
        Assert.Equal("Warning", c.warningAnim.lastTrigger);
        Assert.Equal(scene.soundManager.wrongClickClip, scene.soundManager.audioSource.lastPlayedClip);
        c.charSelectBtns[3].onClick.Invoke();
        Assert.Equal("15 GEMS", c.warningText.text);
        c.trailSelectBtns[2].onClick.Invoke();
        Assert.Equal("10 GEMS", c.warningText.text);
        Assert.Equal(0, PlayerPrefs.GetInt("CurrentCharacter") + PlayerPrefs.GetInt("CharacterUnlocked2") + PlayerPrefs.GetInt("TrailUnlocked2"));
        Assert.Equal(Color.black, c.charIcons[2].color);

        scene.freeGemButton.onClick.Invoke();
        // The free gem button adds one gem and refreshes the text.
        Assert.Equal(1, PlayerPrefs.GetInt("VideoCount"));
        Assert.Equal("1", c.videoText.text);
    }

    [Fact]
    public void FollowingUnlocksTheSocialCharacterAfterTheDelay()
    {
        GameScene scene = RunTests.Start();
        CharacterManager c = scene.characterManager;

        c.charSelectBtns[6].onClick.Invoke();
        // The Facebook character opens its link, and the unlock lands between 115 and 125 frames
        // later. It then becomes current, whitens its icon and moves the selector to page 2.
        Assert.Equal(scene.sceneManager.facebookUrl, Application.openedUrl);
        for (int i = 0; i < 115; i++)
        {
            scene.Frame();
        }
        Assert.Equal(0, PlayerPrefs.GetInt("CharacterUnlocked6"));
        for (int i = 0; i < 10; i++)
        {
            scene.Frame();
        }
        Assert.Equal(1, PlayerPrefs.GetInt("CharacterUnlocked6"));
        Assert.Equal(6, CharacterManager.currentCharacter);
        Assert.Equal(Color.white, c.charIcons[6].color);
        Assert.Equal(scene.shopManager.charPageRectTransforms[2].anchoredPosition, c.selectorPageRectTransform.anchoredPosition);

        c.charSelectBtns[7].onClick.Invoke();
        Assert.Equal(scene.sceneManager.instagramUrl, Application.openedUrl);
        // Calling FollowFacebook after picking character 7 still ends with character 7 stored as
        // current and shown on the balls within 125 frames.
        scene.sceneManager.FollowFacebook();
        for (int i = 0; i < 125; i++)
        {
            scene.Frame();
        }
        Assert.Equal(7, PlayerPrefs.GetInt("CurrentCharacter"));
        Assert.Equal(c.charMeshes[7], c.meshFilters[0].mesh);
    }
}
