/*
 * Initializes the scene's components in a fixed order from a single Start call: the item, place
 * and NPC lookup tables first, then slots, UI, NPC choices and the game manager, then a UI
 * refresh, pause, the speed button and the volume sliders.
 */
using UnityEngine;

public class BootLoader : MonoBehaviour
{
    [SerializeField] private ItemDatabase itemDatabase;
    [SerializeField] private PlaceDatabase placeDatabase;
    [SerializeField] private NPCDatabase npcDatabase;
    [SerializeField] private SlotManager slotManager;
    [SerializeField] private GameManager gameManager;
    [SerializeField] private UIManager uiManager;
    [SerializeField] private NPCChoiceUI npcChoiceUI;
    [SerializeField] private PauseManager pauseManager;
    [SerializeField] private FastForwardButton fastForwardButton;

    [SerializeField] private VolumeSliderUI bgmSlider;
    [SerializeField] private VolumeSliderUI sfxSlider;

    private void Start()
    {
        itemDatabase.Init();
        placeDatabase.Init();
        npcDatabase.Init();
        slotManager.Init();
        uiManager.Init();
        npcChoiceUI.Init();
        gameManager.Init();

        // Runs after gameManager.Init so the UI reads game state that already exists.
        uiManager.RefreshFromGameState();

        pauseManager.Init();

        fastForwardButton.Init();

        bgmSlider.Init();
        sfxSlider.Init();
    }
}
