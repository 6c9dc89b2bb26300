using TMPro;
using UnityEngine;

public class Slot : MonoBehaviour
{
    [SerializeField]
    private SpriteRenderer SR_spriteRenderer;

    public int ID;
    public Vector3 pos;
    public Item item;
    public int num;
    public TextMeshProUGUI Text_num;

    public bool isItemExist;

    // 아이템의 아이콘을 슬롯의 SpriteRednderer 아이콘으로 저장
    public void SetSprite()
    {
        // item must be assigned first, or this throws.
        SR_spriteRenderer.sprite = item.sprite;
    }
    // SpriteRendererUI 활성화
    public void ShowItem()
    {
        SR_spriteRenderer.enabled = true;
    }
    // SpriteRendererUI 비활성화
    public void HideItem()
    {
        SR_spriteRenderer.enabled = false;
    }
    // Text_num 수정
    public void SetNum()
    {
        // The text only shows num after this runs, so call it after changing num.
        Text_num.text = num.ToString();
    }
    // Text UI 활성화
    public void ShowNum()
    {
        Text_num.enabled = true;
    }
    // Text UI 비활성화
    public void HideNum()
    {
        Text_num.enabled = false;
    }
}
