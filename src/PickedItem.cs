/*
 * Shows a held item as a sprite with a count label, and picks whichever object touching its
 * trigger lies nearest a point. Show reads item's sprite, so item must be set first; Hide leaves
 * item and num untouched.
 */
using TMPro;
using UnityEngine;

public class PickedItem : MonoBehaviour
{
    [SerializeField]
    private SpriteRenderer SR_spriteRenderer;
    [SerializeField]
    private TextMeshProUGUI Text_num;
    [SerializeField]
    private Collider2D myTriggerCollider;

    public Item item;
    public int num;

    /// <summary>
    /// Shown text only changes here, so call this after changing num while visible.
    /// </summary>
    public void SetNum()
    {
        Text_num.text = num.ToString();
    }
    public void Hide()
    {
        SR_spriteRenderer.enabled = false;
        Text_num.enabled = false;
    }
    public void Show()
    {
        SR_spriteRenderer.sprite = item.sprite;
        SR_spriteRenderer.enabled = true;
        Text_num.enabled = true;
        SetNum();
    }
    public GameObject GetClosestOverlappedObject(Vector3 targetPosition)
    {
        ContactFilter2D filter = new ContactFilter2D();
        // Without this, other trigger colliders would be skipped by the overlap query.
        filter.useTriggers = true;
        Collider2D[] collidersArr = new Collider2D[10]; // 멈춰서 보는 오브젝트 갯수는 많아야 10개 예상
        // Results past the array's ten slots are dropped; only the first overlapCount entries are
        // filled.
        int overlapCount = myTriggerCollider.Overlap(filter, collidersArr);

        GameObject closestObject = null;
        float minDistance = float.MaxValue;

        for (int i = 0; i < overlapCount; i++)
        {
            float distance = Vector3.Distance(targetPosition, collidersArr[i].transform.position);
            // Strict comparison keeps the earlier collider on ties; with no overlaps the method
            // returns null.
            if (distance < minDistance)
            {
                minDistance = distance;
                closestObject = collidersArr[i].gameObject;
            }
        }

        return closestObject;
    }

}
