/*
 * Asks for confirmation before leaving for the lobby. The return button opens a warning panel, Yes
 * loads the scene named by lobbySceneName, and No closes the panel.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ReturnToLobbyUI : MonoBehaviour
{
    [SerializeField] private Button returnButton;
    
    [SerializeField] private GameObject GO_returnWarningPanel;
    [SerializeField] private Button warningYesButton;
    [SerializeField] private Button warningNoButton;

    [SerializeField] private string lobbySceneName = "Lobby";

    void Start()
    {
        returnButton.onClick.AddListener(OnReturnClicked);
        warningYesButton.onClick.AddListener(OnWarningYes);
        warningNoButton.onClick.AddListener(OnWarningNo);
        
        GO_returnWarningPanel.SetActive(false);
    }

    private void OnReturnClicked()
    {
        GO_returnWarningPanel.SetActive(true);
    }

    private void OnWarningYes()
    {
        // LoadScene in its default mode replaces the current scene, destroying its objects unless
        // they are kept across loads. The name must match a scene included in the build.
        SceneManager.LoadScene(lobbySceneName);
    }

    private void OnWarningNo()
    {
        GO_returnWarningPanel.SetActive(false);
    }
}
