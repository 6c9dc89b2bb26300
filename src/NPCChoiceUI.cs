/*
 * Shows the end-of-day NPC choice panel when GameManager raises its choice event. It fills one
 * slot per candidate with a portrait, a name and the tier of the trust that NPC requires, then
 * hands the player's pick back through GameManager.ConfirmNpcChoice. Init and Cleanup must be
 * called in pairs, since they add and remove both the event handler and the keep-button listener.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NPCChoiceUI : MonoBehaviour
{
    [SerializeField] private GameObject GO_NPCChoice;
    
    [Serializable]
    public class NpcChoiceSlot
    {
        public Image portraitImage;
        public TextMeshProUGUI nameText;
        public TextMeshProUGUI tierText;
        public Button chooseButton;
    }
    [SerializeField] private List<NpcChoiceSlot> choiceSlots;
    [SerializeField] private Button keepNpcButton;
    [SerializeField] private Color eligibleColor = Color.black;
    [SerializeField] private Color lockedColor = Color.red;

    public void Init()
    {
        GameManager.Instance.OnDayEndNeedsNpcChoice += ShowChoices;
        keepNpcButton.onClick.AddListener(OnKeepCurrentNpc);
    }
    
    public void Cleanup()
    {
        GameManager.Instance.OnDayEndNeedsNpcChoice -= ShowChoices;
        keepNpcButton.onClick.RemoveListener(OnKeepCurrentNpc);
    }

    private void ShowChoices(List<NPC> candidates)
    {
        // Slots beyond the candidate count only have their button's GameObject hidden, and their
        // portrait and texts keep whatever was last written. With three slots and two candidates,
        // the third button is hidden.
        for (int i = 0; i < choiceSlots.Count; i++)
        {
            if (i >= candidates.Count)
            {
                choiceSlots[i].chooseButton.gameObject.SetActive(false);
                continue;
            }

            NPC npc = candidates[i];
            NpcChoiceSlot slot = choiceSlots[i];

            int currentTrust = GameManager.Instance.trust;
            // A trust of 40 against a requiredTrust of 50 gives a locked slot, with lockedColor
            // tier text and a non-interactable button. Equal values count as eligible.
            bool eligible = currentTrust >= npc.requiredTrust;

            slot.portraitImage.sprite = npc.portrait;
            slot.nameText.text = npc.npcName;
            slot.tierText.text = GameManager.Instance.GetTrustTier(npc.requiredTrust).tierName;
            slot.tierText.color = eligible ? eligibleColor : lockedColor;
            slot.chooseButton.interactable = eligible;
            slot.chooseButton.gameObject.SetActive(true);
            NPC capturedNpc = npc;
            // Clearing first keeps one handler per button when the panel is shown again on later
            // days.
            slot.chooseButton.onClick.RemoveAllListeners();
            slot.chooseButton.onClick.AddListener(() => OnChooseNpc(capturedNpc));
        }
        GO_NPCChoice.SetActive(true);
    }

    private void OnChooseNpc(NPC npc)
    {
        GO_NPCChoice.SetActive(false);
        GameManager.Instance.ConfirmNpcChoice(npc);
    }

    private void OnKeepCurrentNpc()
    {
        GO_NPCChoice.SetActive(false);
        // Keeping sends the current NPC through the same confirm call, so GameManager gets one
        // path for both outcomes.
        GameManager.Instance.ConfirmNpcChoice(GameManager.Instance.currentNpc);
    }
}
