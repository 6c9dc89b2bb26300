/*
 * Keeps the gameplay HUD in step with GameManager. Init sets the starting place and time,
 * subscribes handlers to GameManager's events and paints the initial time, trust and tier;
 * OnDisable removes the same handlers. The handlers write NPC dialogue, time, trust, tier and
 * entrance contents. FixedUpdate fills an info panel with the item in the slot nearest the
 * held-item root, or with the held item while one is held. PlayerController calls the entrance
 * show, hide and count methods directly after moving items.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class UIManager : Singleton<UIManager>
{
    [SerializeField] private Image Image_entranceItem;
    [SerializeField] private TextMeshProUGUI TMP_entranceItem;

    [SerializeField] public PickedItem pickedItem;
    [SerializeField] private GameObject GO_pickedItem_root;

    [SerializeField] private Image Image_inBoundItemImage;
    [SerializeField] private TextMeshProUGUI TMP_inBoundItemNameText;
    [SerializeField] private TextMeshProUGUI TMP_inBoundItemDescriptionText;
    [SerializeField] private TextMeshProUGUI TMP_timeText;

    [SerializeField] public TextMeshProUGUI NPCTalkText;

    [SerializeField] private TextMeshProUGUI TMP_currentPlaceInfoText;
    [SerializeField] private GameObject GO_outside;
    [SerializeField] private Image Image_outside;
    [SerializeField] private TextMeshProUGUI TMP_trustTierText;
    [SerializeField] private GameObject GO_tierList;
    [SerializeField] private TextMeshProUGUI TMP_currentTrustText;
    
    public Item closestItem = null;
    
    protected override void Awake()
    {
        base.Awake();
    }

    public void Init()
    {
        // Init needs GameManager and PlaceDatabase to exist already. It sets the starting place
        // and a 09:30 start before painting the time.
        GameManager.Instance.currentPlace =
            PlaceDatabase.Instance.GetPlaceById("P_A0002");
        GameManager.Instance.SetStartingTime(9, 30);
        // Each event subscribed here has a matching removal in OnDisable. Adding one without the
        // other leaves a handler on GameManager after this object is disabled.
        GameManager.Instance.OnMinuteChanged += UpdateTimeText;
        GameManager.Instance.OnTaskSpawned += HandleTaskSpawned;
        GameManager.Instance.OnTaskSuccess += HandleTaskSuccess;
        GameManager.Instance.OnTaskFail += HandleTaskFail;
        GameManager.Instance.OnPlaceChanged += HandlePlaceChanged;
        GameManager.Instance.OnGiveTaskSpawned += HandleGiveTaskSpawned;
        GameManager.Instance.OnGiveItemPlaced += HandleGiveItemPlaced;
        GameManager.Instance.OnGiveTaskSuccess += HandleGiveTaskSuccess;
        GameManager.Instance.OnGiveTaskFail += HandleGiveTaskFail;
        GameManager.Instance.OnEntranceContentsChanged += HandleEntranceContentsChanged;
        GameManager.Instance.OnTierChanged += HandleTierChanged;
        GameManager.Instance.OnTrustChanged += HandleTrustChanged;
        GameManager.Instance.OnWakeMessage += HandleWakeMessage;
        GameManager.Instance.OnSleepMessage += HandleSleepMessage;

        UpdateTimeText(GameManager.Instance.currentHour, GameManager.Instance.currentMinute);
        TMP_trustTierText.text = GameManager.Instance.GetTrustTier(GameManager.Instance.trust).tierName;
        TMP_currentTrustText.text = GameManager.Instance.trust.ToString();
    }

    private void OnDisable()
    {
        if (GameManager.Instance == null) return;
        GameManager.Instance.OnMinuteChanged -= UpdateTimeText;
        GameManager.Instance.OnTaskSpawned -= HandleTaskSpawned;
        GameManager.Instance.OnTaskSuccess -= HandleTaskSuccess;
        GameManager.Instance.OnTaskFail -= HandleTaskFail;
        GameManager.Instance.OnPlaceChanged -= HandlePlaceChanged;
        GameManager.Instance.OnGiveTaskSpawned -= HandleGiveTaskSpawned;
        GameManager.Instance.OnGiveItemPlaced -= HandleGiveItemPlaced;
        GameManager.Instance.OnGiveTaskSuccess -= HandleGiveTaskSuccess;
        GameManager.Instance.OnGiveTaskFail -= HandleGiveTaskFail;
        GameManager.Instance.OnEntranceContentsChanged -= HandleEntranceContentsChanged;
        GameManager.Instance.OnTierChanged -= HandleTierChanged;
        GameManager.Instance.OnTrustChanged -= HandleTrustChanged;
        GameManager.Instance.OnWakeMessage -= HandleWakeMessage;
        GameManager.Instance.OnSleepMessage -= HandleSleepMessage;
    }

    void FixedUpdate()
    {
        // With an empty hand, the panel describes the nearest slot's item and is hidden when that
        // slot is empty. closestItem keeps its last value while an item is held.
        if (!GameManager.Instance.isPicking)
        {
            // Relies on the nearest overlapped object existing and carrying a Slot component.
            closestItem = pickedItem.GetClosestOverlappedObject(GO_pickedItem_root.transform.position).GetComponent<Slot>().item;

            if (closestItem != null)
            {
                Image_inBoundItemImage.enabled = true;
                TMP_inBoundItemNameText.gameObject.SetActive(true);
                TMP_inBoundItemDescriptionText.gameObject.SetActive(true);
                
                Image_inBoundItemImage.sprite = closestItem.sprite;
                TMP_inBoundItemNameText.text = closestItem.itemName;
                TMP_inBoundItemDescriptionText.text = closestItem.description;
            }
            else
            {
                Image_inBoundItemImage.enabled = false;
                TMP_inBoundItemNameText.gameObject.SetActive(false);
                TMP_inBoundItemDescriptionText.gameObject.SetActive(false);
            }
        }
        else
        {
            // While holding, the panel shows the held item, so pickedItem.item must be set
            // whenever isPicking is true.
            Image_inBoundItemImage.enabled = true;
            TMP_inBoundItemNameText.gameObject.SetActive(true);
            TMP_inBoundItemDescriptionText.gameObject.SetActive(true);
            
            Image_inBoundItemImage.sprite = pickedItem.item.sprite;
            TMP_inBoundItemNameText.text = pickedItem.item.itemName;
            TMP_inBoundItemDescriptionText.text = pickedItem.item.description;
        }
    }

    /// <summary>
    /// Repaints each state-driven element by calling the same handlers the events use, so the HUD
    /// can be brought up to date from current state at any time.
    /// </summary>
    public void RefreshFromGameState()
    {
        UpdateTimeText(GameManager.Instance.currentHour, GameManager.Instance.currentMinute);
        HandleTrustChanged(GameManager.Instance.trust);
        HandleTierChanged(GameManager.Instance.GetTrustTier(GameManager.Instance.trust));
        HandleEntranceContentsChanged();
    }

    private void UpdateTimeText(int hour, int minute)
    {
        // D2 pads to two digits, so hour 9 and minute 5 show as 09:05.
        TMP_timeText.text = $"{hour:D2}:{minute:D2}";
    }

    public void ShowItemInEntrance()
    {
        // Reads the item's sprite directly, so it must only be called while the entrance holds an
        // item.
        Image_entranceItem.sprite = GameManager.Instance.itemInEntrance.item.sprite;
        Image_entranceItem.gameObject.SetActive(true);
        TMP_entranceItem.gameObject.SetActive(true);

        SetNumItemInEntrance();
    }

    public void HideItemInEntrance()
    {
        Image_entranceItem.gameObject.SetActive(false);
        TMP_entranceItem.gameObject.SetActive(false);

        // The count text is written even while hidden, so it shows the current number when it is
        // shown again.
        SetNumItemInEntrance();
    }

    public void SetNumItemInEntrance()
    {
        TMP_entranceItem.text = GameManager.Instance.itemInEntrance.num.ToString();
    }
    
    public void ShowPlace()
    {
        Image_outside.sprite = GameManager.Instance.currentPlace.placeSprite;
        GO_outside.SetActive(true);
        TMP_currentPlaceInfoText.text = GameManager.Instance.currentPlace.placeName;
    }
    
    private void HandlePlaceChanged(Place newPlace)
    {
        // A place change blanks the name to ??? until ShowPlace writes the real name.
        TMP_currentPlaceInfoText.text = "???";
    }
    
    private void HandleTaskSpawned(TodoTask task)
    {
        // Spawn, wake and sleep messages play the message sound. The success and fail handlers
        // write fixed lines without sound.
        NPCTalkText.text = task.message;
        AudioManager.Instance.PlayNPCMessageSFX();
    }

    private void HandleTaskSuccess(TodoTask task, int score)
    {
        NPCTalkText.text = "감사합니다.";
    }

    private void HandleTaskFail(TodoTask task)
    {
        NPCTalkText.text = "너무 느려요...";
    }
    
    private void HandleGiveTaskSpawned(GiveTask task)
    {
        NPCTalkText.text = task.message;
        AudioManager.Instance.PlayNPCMessageSFX();
    }

    private void HandleGiveItemPlaced(Item item, int amount)
    {
        // The display is redrawn from GameManager's entrance state rather than from the arguments.
        ShowItemInEntrance();
    }

    private void HandleGiveTaskSuccess(GiveTask task, int score)
    {
        NPCTalkText.text = "다 정리했군요!";
    }

    private void HandleGiveTaskFail(GiveTask task)
    {
        NPCTalkText.text = "너무 오래 걸리는 거 아니에요...?";
    }
    
    private void HandleEntranceContentsChanged()
    {
        // The entrance is shown only when it has both an item and a positive count; otherwise it
        // is hidden.
        if (GameManager.Instance.itemInEntrance.item != null && GameManager.Instance.itemInEntrance.num > 0)
            ShowItemInEntrance();
        else
            HideItemInEntrance();
    }

    private void HandleTierChanged(TrustTier tier)
    {
        TMP_trustTierText.text = tier.tierName;
    }

    private void HandleTrustChanged(int trust)
    {
        TMP_currentTrustText.text = trust.ToString();
    }
    
    public void OnTierClicked()
    {
        // Each call flips the tier list panel between shown and hidden.
        if (GO_tierList.activeSelf)
            GO_tierList.SetActive(false);
        else
            GO_tierList.SetActive(true);
    }

    private void HandleWakeMessage(string message)
    {
        NPCTalkText.text = message;
        AudioManager.Instance.PlayNPCMessageSFX();
    }

    private void HandleSleepMessage(string message)
    {
        NPCTalkText.text = message;
        AudioManager.Instance.PlayNPCMessageSFX();
    }
}
