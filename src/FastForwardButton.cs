/*
 * Lets the player cycle game speed by a button click or the FastForward input action, both calling
 * GameManager.CycleSpeed, and shows an icon for the current time scale. The icon is updated from
 * OnSpeedChanged, so a speed change from any source refreshes it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;

public class FastForwardButton : MonoBehaviour
{
    [SerializeField] private Button button;
    [SerializeField] private Image buttonIcon;
    [SerializeField] private Sprite playIcon;
    [SerializeField] private Sprite fastForward2xIcon;
    [SerializeField] private Sprite fastForward3xIcon;
    [SerializeField] private Sprite pauseIcon;

    private InputActions inputActions;

    /// <summary>
    /// A/Dキーでの進行速度設定に関するinputAction
    /// </summary>
    private InputAction fastForwardAction;

    /// <summary>
    /// Awake: InputActionsの生成
    /// </summary>
    private void Awake()
    {
        inputActions = new InputActions();
        inputActions.Game.Enable();
    }

    /// <summary>
    /// OnDestroy: メモリ開放
    /// </summary>
    private void OnDestroy()
    {
        if(inputActions != null)
        {
            fastForwardAction.performed -= OnFastForwardPressed;

            inputActions.Game.Disable();
            inputActions.Dispose();
        }
    }

    public void Init()
    {
        button.onClick.AddListener(OnClick);
        GameManager.Instance.OnSpeedChanged += UpdateIcon;

        // Relies on Awake having created inputActions; Unity runs Awake before Start, where
        // BootLoader calls Init.
        fastForwardAction = inputActions.Game.FastForward;
        fastForwardAction.performed += OnFastForwardPressed;

        UpdateIcon(GameManager.Instance.timeScale);
    }

    private void OnFastForwardPressed(InputAction.CallbackContext context)
    {
        OnClick();
    }

    private void OnClick()
    {
        GameManager.Instance.CycleSpeed();
    }

    private void UpdateIcon(float newScale)
    {
        // The rounded scale picks the icon: 2.2 gives 2 and the 2x icon, while 0 or anything
        // outside 1–3 shows the pause icon.
        int rounded = Mathf.RoundToInt(newScale);
        buttonIcon.sprite = rounded switch
        {
            1 => playIcon,
            2 => fastForward2xIcon,
            3 => fastForward3xIcon,
            _ => pauseIcon
        };
    }
}
