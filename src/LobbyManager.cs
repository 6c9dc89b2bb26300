/*
 * Runs the lobby menu: Start wires each button to a handler and hides the settings and new-game
 * warning panels. The handlers either toggle those panels or load the game scene. Continuing loads
 * the scene as it is, while starting a new game over an existing save goes through the warning
 * panel, whose confirm path erases the save first.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class LobbyManager : MonoBehaviour
{
    [Header("Core")]
    [SerializeField] private AudioManager audioManager;
    [SerializeField] private VolumeSliderUI bgmSlider;
    [SerializeField] private VolumeSliderUI sfxSlider;

    [Header("Main Buttons")]
    [SerializeField] private Button startButton;
    [SerializeField] private Button newGameButton;
    [SerializeField] private Button settingsButton;

    [Header("Settings Panel")]
    [SerializeField] private GameObject GO_settingsPanel;
    [SerializeField] private Button closeSettingsButton;

    [Header("New Game Warning")]
    [SerializeField] private GameObject GO_newGameWarningPanel;
    [SerializeField] private Button warningYesButton;
    [SerializeField] private Button warningNoButton;
    [SerializeField] private string gameSceneName = "GameScene";

    private void Start()
    {
        // Audio is initialized before saved volumes are applied, and the two sliders are set up
        // only after both steps.
        AudioManager.Instance.Init();
        SaveManager.ApplyAudioSettingsIfSaved();
        bgmSlider.Init();
        sfxSlider.Init();

        startButton.onClick.AddListener(OnStartClicked);
        newGameButton.onClick.AddListener(OnNewGameClicked);
        settingsButton.onClick.AddListener(OnSettingsClicked);
        closeSettingsButton.onClick.AddListener(() => GO_settingsPanel.SetActive(false));
        warningYesButton.onClick.AddListener(OnWarningYes);
        warningNoButton.onClick.AddListener(OnWarningNo);

        // Both panels are hidden here whatever their state in the scene, so the lobby opens on the
        // main buttons.
        GO_settingsPanel.SetActive(false);
        GO_newGameWarningPanel.SetActive(false);
    }

    private void OnStartClicked() =>
        SceneManager.LoadScene(gameSceneName);

    private void OnNewGameClicked()
    {
        // 이어하기(세이브)가 있을 때만 확인 팝업 — 없으면 바로 새 게임 시작
        if (SaveManager.HasSave())
        {
            GO_newGameWarningPanel.SetActive(true);
            return;
        }
        SceneManager.LoadScene(gameSceneName);
    }

    private void OnWarningYes()
    {
        // The save is deleted before the scene loads, so SaveManager.HasSave reports false from
        // then on.
        SaveManager.DeleteSave();
        SceneManager.LoadScene(gameSceneName);
    }

    private void OnWarningNo() =>
        GO_newGameWarningPanel.SetActive(false);

    private void OnSettingsClicked() =>
        GO_settingsPanel.SetActive(true);
}
