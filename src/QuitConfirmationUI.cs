/*
 * Puts a confirmation step in front of quitting. The quit button only opens a warning panel, Yes
 * calls Application.Quit, and No hides the panel again.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class QuitConfirmationUI : MonoBehaviour
{
    [SerializeField] private Button quitButton;

    [SerializeField] private GameObject GO_quitWarningPanel;
    [SerializeField] private Button warningYesButton;
    [SerializeField] private Button warningNoButton;

    void Start()
    {
        quitButton.onClick.AddListener(OnQuitClicked);
        warningYesButton.onClick.AddListener(OnWarningYes);
        warningNoButton.onClick.AddListener(OnWarningNo);

        // The panel starts hidden, so the warning appears only after the quit button is pressed.
        GO_quitWarningPanel.SetActive(false);
    }

    private void OnQuitClicked()
    {
        GO_quitWarningPanel.SetActive(true);
    }

    private void OnWarningYes()
    {
        QuitGame();
    }

    private void OnWarningNo()
    {
        GO_quitWarningPanel.SetActive(false);
    }

    private void QuitGame()
    {
        Application.Quit();
    }
}
