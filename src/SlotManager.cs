using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Builds the slot grid and moves items between slots and the held item. A slot holds one item
/// type, up to 99 units.
/// </summary>
public class SlotManager : Singleton<SlotManager>
{
    [SerializeField] private GameObject GO_slotParent;
    [SerializeField] private GameObject GO_slotBG;
    [SerializeField] private GameObject PF_slot;
    [SerializeField] private EdgeCollider2D EC_slotCollider;
    [SerializeField] private GameObject GO_itemParent;

    [Header("Slot Layout")]
    //슬롯 간격 조절용 (월드 유닛보다 픽셀 기준으로 조정)
    [SerializeField] private float pixelsPerUnit = 64f;  //에셋 PPU가 64이므로 64로 설정
    [SerializeField] private float slotSizePixels = 64f;  //슬롯 원본 에셋 크기 (64px로 정사각형)
    [SerializeField] private float slotGapPixels = 4f;    //슬롯 사이 간격을 픽셀 단위로

    //canvasUnitsPerWorldUnit:TextMeshProUGUI 좌표는 Canvas 로컬(유닛) = 월드×200.
    //텍스트를 슬롯 월드 위치(pos)로 맞추면 pos/200이 슬롯 중앙에서 벗어난 것처럼 보임.
    //캔버스 좌표만 월드와 같은 배율로 옮기려면 pos.x * canvasUnitsPerWorldUnit.
    [SerializeField] private float canvasUnitsPerWorldUnit = 200f;

    [SerializeField] private GameObject GO_slotCanvas;
    [SerializeField] private GameObject PF_slotCountText;

    private List<GameObject> GO_slots = new List<GameObject>();
    public List<Slot> slots = new List<Slot>();
    public List<Vector3> slotPos = new List<Vector3>();
    private List<GameObject> slotCounts = new List<GameObject>();

    //NPC별 저장된 인벤토리 레이아웃 (npcId → 슬롯 아이템 목록)
    //NPC 방문 시 SaveLayoutForNpc(현재 NPC 저장) + LoadLayoutForNpc(방문 NPC 복원)으로 씬 비활성화 후에도 유지
    private Dictionary<string, List<SlotSaveEntry>> _savedLayouts = new Dictionary<string, List<SlotSaveEntry>>();

    /// <summary>
    /// Only occupied slots are stored, keyed by slot ID. Any earlier snapshot for the same npcId is
    /// replaced.
    /// </summary>
    public void SaveLayoutForNpc(string npcId)
    {
        List<SlotSaveEntry> entries = new List<SlotSaveEntry>();
        foreach (Slot slot in slots)
        {
            if (slot.isItemExist)
                entries.Add(new SlotSaveEntry { slotId = slot.ID, itemId = slot.item.ID, num = slot.num });
        }
        _savedLayouts[npcId] = entries;
    }
    /// <summary>
    /// Empties the visible slots only; the saved layouts are untouched.
    /// </summary>
    public void ClearAllSlots()
    {
        foreach (Slot slot in slots)
        {
            slot.item = null;
            slot.num = 0;
            slot.isItemExist = false;
            slot.HideItem();
            slot.HideNum();
        }
    }
    /// <summary>
    /// With no saved layout the slots are left as they are. Slots not named in the entries also
    /// keep whatever they held.
    /// </summary>
    public void LoadLayoutForNpc(string npcId)
    {
        if (!_savedLayouts.TryGetValue(npcId, out var entries)) return;

        foreach (var entry in entries)
        {
            Slot slot = slots.Find(s => s.ID == entry.slotId);
            Item item = ItemDatabase.Instance.GetItemById(entry.itemId);
            // Entries whose slot ID or item ID no longer resolves are skipped.
            if (slot == null || item == null) continue;

            slot.item = item;
            slot.num = entry.num;
            slot.SetSprite();
            slot.ShowItem();
            slot.SetNum();
            slot.ShowNum();
            slot.isItemExist = true;
        }
    }

    [Serializable]
    public class SlotSaveEntry
    {
        public int slotId;
        public string itemId;
        public int num;
    }

    /// <summary>
    /// Creates 400 slots.
    /// </summary>
    public void Init()
    {
        MakeSlots(20, 20);
    }

    /// <summary>
    /// 20x20 칸으로 만드는 함수
    /// </summary>
    /// <param name="horizontal_num">가로 칸 개수</param>
    /// <param name="vertical_num">세로 칸 개수</param>
    private void MakeSlots(int horizontal_num, int vertical_num)
    {
        // With the defaults (64, 64, 4), slotSize is 1, slotGap is 0.0625 and slotStep is 1.0625.
        float slotSize = slotSizePixels / pixelsPerUnit;          //UI 단위 슬롯 크기
        float slotGap = slotGapPixels / pixelsPerUnit;            //UI 단위 간격
        float slotStep = slotSize + slotGap;                      //슬롯 중심 간 간격
        // n slots have n + 1 gaps, one at each edge. For 20 slots that is 20 × 1 + 21 × 0.0625 =
        // 21.3125.
        float slotRangeWidth = horizontal_num * slotSize + (horizontal_num + 1) * slotGap;
        float slotRangeHeight = vertical_num * slotSize + (vertical_num + 1) * slotGap;

        //슬롯칸 뒤에 표시할 배경 스프라이트 크기 반영
        GO_slotBG.transform.localScale = new Vector3(slotRangeWidth, slotRangeHeight, 1);

        //슬롯 범위 그리기
        Vector2[] points = new Vector2[5];
        // The bottom edge sits 0.5 below the grid. movingLimit uses the same bottom, so the
        // collider and the movement range agree.
        points[0] = new Vector2(-slotRangeWidth / 2, slotRangeHeight / 2);
        points[1] = new Vector2(slotRangeWidth / 2, slotRangeHeight / 2);
        points[2] = new Vector2(slotRangeWidth / 2, -slotRangeHeight / 2 - 0.5f);
        points[3] = new Vector2(-slotRangeWidth / 2, -slotRangeHeight / 2 - 0.5f);
        points[4] = new Vector2(-slotRangeWidth / 2, slotRangeHeight / 2);
        // points[4] repeats points[0] to close the outline.
        EC_slotCollider.points = points;

        //이동 범위 설정
        GameManager.Instance.movingLimit = new MovingLimit(-slotRangeWidth / 2, slotRangeWidth / 2, slotRangeHeight/2, -slotRangeHeight/2 - 0.5f);

        //이전 슬롯 제거
        foreach (GameObject gameObject in GO_slots)
        {
            Destroy(gameObject);
        }
        // Old slots and count texts are destroyed and the lists cleared, so calling MakeSlots
        // again does not stack grids.
        GO_slots.Clear();
        slots.Clear();
        slotPos.Clear();

        foreach (GameObject gameObject in slotCounts)
        {
            Destroy(gameObject);
        }
        slotCounts.Clear();

        //첫 칸 위치 (왼쪽 위 칸의 중심)
        Vector3 currentPos = new Vector3(-slotRangeWidth / 2 + slotGap + slotSize/2, slotRangeHeight/2 - slotGap - slotSize/2, 0);

        // i moves down one row at a time and j moves right one column. With 20 × 20, IDs run 0 to
        // 399 row by row.
        for (int i = 0; i < horizontal_num; i++)
        {
            for (int j = 0; j < vertical_num; j++)
            {
                //슬롯 생성
                GameObject slot = Instantiate(PF_slot, GO_slotParent.transform);
                slot.transform.localPosition = currentPos;
                Slot slotScript = slot.GetComponent<Slot>();
                slotScript.ID = i * horizontal_num + j;
                slotScript.pos = currentPos;

                //리스트 추가
                GO_slots.Add(slot);
                slots.Add(slotScript);
                slotPos.Add(currentPos);

                //해당 슬롯의 위치에 맞추어 아이템이 총 몇개 들어있는지 표시하는 텍스트 생성
                GameObject num = Instantiate(PF_slotCountText, GO_slotCanvas.transform);
                // The first slot's centre x is -10.65625 + 0.0625 + 0.5 = -10.09375, which becomes
                // -2018.75 on the canvas. The -50 places the count below the slot centre.
                num.GetComponent<RectTransform>().anchoredPosition = new Vector3(currentPos.x * canvasUnitsPerWorldUnit, currentPos.y * canvasUnitsPerWorldUnit - 50, 0);

                slotScript.Text_num = num.GetComponent<TMPro.TextMeshProUGUI>();
                // The count stays hidden until the slot holds an item.
                slotScript.HideNum();
                slotCounts.Add(num);

                //오른쪽 칸으로
                currentPos.x += slotStep;
            }

            //다음 행 첫 칸으로
            currentPos.x = -slotRangeWidth / 2 + slotGap + slotSize/2;
            currentPos.y -= slotStep;
        }
    }

    //슬롯 칸에 아이템 넣기
    public void PlaceWholeItemInSlot(PickedItem pickedItem, GameObject closestObject)
    {
        // A slot holding a different item refuses the drop. An empty slot (num 0) takes on the
        // held item.
        Slot slot = closestObject.GetComponent<Slot>();

        //슬롯 칸에 해당 아이템이 아닌 다른 아이템이 있다면 종료
        if (slot.isItemExist && slot.item != pickedItem.item) return;

        //슬롯에 추가하려는 아이템이 없었다면
        if (slot.num == 0)
        {
            //칸에 아이템 추가
            slot.item = pickedItem.item;
            slot.SetSprite();
            slot.ShowItem();
            slot.ShowNum();
            slot.isItemExist = true;
        }

        //넣으려는 수량이 슬롯의 최대 수용량을 넘는다면
        if (slot.num + pickedItem.num > 99)
        {
            pickedItem.num -= 99 - slot.num;
            slot.num = 99;
            slot.SetNum();
            pickedItem.SetNum();
        }
        //넣으려는 수량을 모두 추가할 수 있다면
        else
        {
            //칸에 수량 추가
            slot.num += pickedItem.num;
            // When the whole stack fits, the held item is emptied and hidden, and picking ends.
            pickedItem.num = 0;

            //기존 건 숨기기
            pickedItem.Hide();

            //슬롯에 수량값 추가
            slot.SetNum();

            //들고있지 않음을 표시
            GameManager.Instance.isPicking = false;
        }
    }

    //슬롯 칸에 아이템 하나씩 놓기
    public void PlaceOneItemInSlot(PickedItem pickedItem, GameObject closestObject)
    {
        Slot slot = closestObject.GetComponent<Slot>();

        //플레이어가 들고 있는 아이템과 슬롯에 기록된 아이템이 다르면 종료
        if (slot.isItemExist && slot.item != pickedItem.item) return;

        //들고 있는 개수가 1개라면 통째 옮기기
        if (pickedItem.num == 1)
        {
            // A last single unit goes through the whole-stack path so the held item is hidden and
            // isPicking is cleared.
            PlaceWholeItemInSlot(pickedItem, closestObject);
            return;
        }

        //슬롯이 비어있으면
        if (slot.num == 0)
        {
            slot.item = pickedItem.item;
            slot.SetSprite();
            slot.ShowItem();
            slot.ShowNum();
            slot.isItemExist = true;
        }
        // A full slot takes nothing and the held count is unchanged.
        if (slot.num == 99)
        {
            return;
        }

        slot.num += 1;
        pickedItem.num -= 1;

        slot.SetNum();
        pickedItem.SetNum();
    }

    //슬롯 칸에서 아이템 집기
    public void PickWholeItemInSlot(GameObject closestObject)
    {
        Slot slot = closestObject.GetComponent<Slot>();
        if (!slot.isItemExist) return;

        //해당 칸에 이미지, 개수 숨기기
        slot.HideItem();
        slot.HideNum();

        //들고 있는 아이템 칸으로 옮기기
        GameManager.Instance.pickedItem.item = slot.item;
        // The slot count is added to what is already held, and the held item becomes the slot's
        // item.
        GameManager.Instance.pickedItem.num += slot.num;
        slot.num = 0;

        GameManager.Instance.pickedItem.Show();

        slot.item = null;
        slot.isItemExist = false;

        //들고 있음 표시
        GameManager.Instance.isPicking = true;
    }

    //슬롯 칸에서 아이템 하나 집기
    public void PickOneItemInSlot(GameObject closestObject)
    {
        Slot slot = closestObject.GetComponent<Slot>();
        // Refused when the slot is empty, or when the player holds a different item.
        if ((GameManager.Instance.isPicking && slot.item != GameManager.Instance.pickedItem.item) || !slot.isItemExist) return;

        // Taking the last unit goes through the whole-pick path so the slot is emptied and hidden.
        if(slot.num == 1)
        {
            PickWholeItemInSlot(closestObject);
            return;
        }

        GameManager.Instance.pickedItem.item = slot.item;
        GameManager.Instance.pickedItem.num += 1;
        slot.num -= 1;
        slot.SetNum();

        GameManager.Instance.pickedItem.Show();

        //들고 있음 표시
        GameManager.Instance.isPicking = true;
    }

    //NPC 전환 시 starting_items를 빈 슬롯에 랜덤 배치
    public void PlaceRandomStartingItems(List<StartingItemEntry> items)
    {
        if (items == null || items.Count == 0) return;

        // Each chosen slot is removed from this list, so no slot receives two entries.
        var emptySlots = slots.FindAll(s => !s.isItemExist);
        foreach (var entry in items)
        {
            int remaining = entry.amount;
            while (remaining > 0 && emptySlots.Count > 0)
            {
                int idx = UnityEngine.Random.Range(0, emptySlots.Count);
                Slot slot = emptySlots[idx];
                emptySlots.RemoveAt(idx);

                // The amount is split into stacks of at most 99; 250 becomes 99, 99 and 52. When
                // empty slots run out, the rest is dropped silently.
                int stackAmount = Mathf.Min(remaining, 99);
                slot.item = entry.item;
                slot.num = stackAmount;
                slot.SetSprite();
                slot.ShowItem();
                slot.SetNum();
                slot.ShowNum();
                slot.isItemExist = true;

                remaining -= stackAmount;
            }
        }
    }

    /// <summary>
    /// 가까운 슬롯에 아이템 배치.
    /// 슬롯이 완전히 차 있으면 false (획득 중단).
    /// </summary>
    public bool TryPlaceItemInNearestSlot(Item item, int num, Vector3 fromPosition)
    {
        // A null item or a count of zero or less reports success with nothing placed.
        if (item == null || num <= 0) return true;

        int remaining = num;
        while (remaining > 0)
        {
            // The nearest same-item stack below 99 is tried first, then the nearest empty slot.
            // Example: 150 units with a nearby stack of 80 go as 19 there, then 99 and 32 into two
            // empty slots.
            Slot target = slots
                .Where(s => s.isItemExist && s.item == item && s.num < 99)
                .OrderBy(s => Vector3.Distance(s.transform.position, fromPosition))
                .FirstOrDefault();

            if (target == null)
            {
                target = slots
                    .Where(s => !s.isItemExist)
                    .OrderBy(s => Vector3.Distance(s.transform.position, fromPosition))
                    .FirstOrDefault();
            }

            // Returns false when no room is left. Units already placed on earlier passes stay
            // placed.
            if (target == null)
                return false;

            if (!target.isItemExist)
            {
                target.item = item;
                target.SetSprite();
                target.ShowItem();
                target.ShowNum();
                target.isItemExist = true;
            }

            int add = Mathf.Min(99 - target.num, remaining);
            target.num += add;
            target.SetNum();
            remaining -= add;
        }
        return true;
    }

    //실제 보유 수량만큼만 제거하고 차감한 수량을 반환 (들고 있던 분량과 동기화용)
    public int RemoveItemFromNearestSlots(Item item, int amount)
    {
        // A null item or an amount of zero or less removes nothing and returns 0.
        if (item == null || amount <= 0) return 0;

        int remaining = amount;
        // The matching slots are copied before being changed. They are drained in list order;
        // distance is not used.
        foreach (Slot slot in slots.Where(s => s.isItemExist && s.item == item).ToList())
        {
            if (remaining <= 0) break;
            int take = Mathf.Min(slot.num, remaining);
            slot.num -= take;
            remaining -= take;
            if (slot.num <= 0)
            {
                slot.item = null;
                slot.isItemExist = false;
                slot.HideItem();
                slot.HideNum();
            }
            else
            {
                slot.SetNum();
            }
        }
        // Returns the amount actually removed: asking for 10 while holding 6 returns 6.
        return amount - remaining;
    }

    /// <summary>
    /// Returns the live dictionary, so changes made by the caller affect SlotManager.
    /// </summary>
    public Dictionary<string, List<SlotSaveEntry>> GetAllSavedLayouts() => _savedLayouts;

    /// <summary>
    /// Keeps the passed dictionary itself; later changes to it are seen here.
    /// </summary>
    public void LoadAllSavedLayouts(Dictionary<string, List<SlotSaveEntry>> data) => _savedLayouts = data;
}
