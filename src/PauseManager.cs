/*
 * Toggles a pause state from the ESC input action or a resume button, stopping and restarting game
 * time through GameManager and showing the pause panel while paused. Awake creates and enables the
 * input map, and Init must be called afterwards to hook up ESC and the button.
 */
using UnityEngine;
using UnityEngine.UI;

public class PauseManager : MonoBehaviour
{
    [SerializeField] private GameObject GO_pausePanel;
    [SerializeField] private Button resumeButton;

    private InputActions inputActions;
    private UnityEngine.InputSystem.InputAction escAction;

    public bool IsPaused { get; private set; }

    private void Awake()
    {
        inputActions = new InputActions();
        inputActions.Game.Enable();
    }

    private void OnDestroy()
    {
        if (inputActions != null)
        {
            escAction.performed -= OnEscPressed;
            inputActions.Game.Disable();
            inputActions.Dispose();
        }
    }

    public void Init()
    {
        escAction = inputActions.Game.ESC;
        escAction.performed += OnEscPressed;
        resumeButton.onClick.AddListener(Resume);
    }

    private void OnEscPressed(UnityEngine.InputSystem.InputAction.CallbackContext context)
    {
        if (IsPaused) Resume();
        else Pause();
    }

    public void Pause()
    {
        // The guard makes repeated Pause calls harmless, so PauseTime runs once per pause; Resume
        // mirrors it.
        if (IsPaused) return;

        IsPaused = true;
        GameManager.Instance.PauseTime();
        GO_pausePanel.SetActive(true);
    }

    public void Resume()
    {
        if (!IsPaused) return;

        IsPaused = false;
        GameManager.Instance.ResumeTime();
        GO_pausePanel.SetActive(false);
    }
}
