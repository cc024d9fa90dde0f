/*
 * Holds the shop's page transforms and how many items each page shows, with no behaviour of its
 * own.
 */
using UnityEngine;

public class ShopManager : MonoBehaviour
{
    public RectTransform[] charPageRectTransforms;
    public RectTransform[] roadPageRectTransforms;
    public RectTransform[] trailPageRectTransforms;
    public int itemPerPage;
}
