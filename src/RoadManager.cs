/*
 * Copies the inspector lane count and the destination's z into static fields at Awake, for readers
 * without a reference. ChangeSkin swaps the road material's texture and takes an index from 0 to
 * the texture count minus one.
 */
using UnityEngine;

public class RoadManager : MonoBehaviour
{
    public static int laneCount;
    public static float destinationZPos;

    public float[] laneDistances;
    public int levelLaneCount;
    public Transform destinationTransform;
    public Material roadMaterial;
    public Texture2D[] roadTextures;

    void Awake()
    {
        laneCount = levelLaneCount;
        destinationZPos = destinationTransform.position.z;
    }

    public void ChangeSkin(int index)
    {
        roadMaterial.mainTexture = roadTextures[index];
    }
}
