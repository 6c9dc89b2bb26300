/*
 * Drives the player character. Each frame it reads the Move input, moves within GameManager's
 * moving limits and keeps the main camera following. Its input callbacks move items between the
 * held stack (pickedItem), slots through SlotManager, and GameManager's single entrance stack.
 * GameManager.isPicking records whether a stack is held, and the entrance handlers here set it
 * whenever the hand is filled or emptied. After each entrance change, UIManager is told to show,
 * hide or recount the entrance display, and GameManager is notified of the placement or removal.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;

public class PlayerController : MonoBehaviour
{
    [SerializeField] private SpriteRenderer SR_spriteRenderer1;
    [SerializeField] private SpriteRenderer SR_spriteRenderer2;

    [SerializeField] private GameObject GO_pickBound;
    
    [SerializeField] private float moveSpeed = 7f;

    [SerializeField] private PickedItem pickedItem;
    [SerializeField] private GameObject GO_pickedItem_root;

    private Camera camera;

    public InputActions inputActions;
    InputAction moveAction, pickAllAction, pickOneAction, placeOneAction, entranceAllAction, entranceOneAction;

    /// <summary>
    /// The input wrapper is created and enabled in Awake, so it exists before Start looks up its
    /// actions. OnDestroy disables and disposes it.
    /// </summary>
    private void Awake()
    {
        inputActions = new InputActions();
        inputActions.Game.Enable();
    }

    private void OnDestroy()
    {
        if (inputActions != null)
        {
            inputActions.Game.Disable();
            inputActions.Dispose();
        }
    }

    private void Start()
    {
        moveAction = inputActions.Game.Move;
        pickAllAction = inputActions.Game.PickAll;
        pickOneAction = inputActions.Game.PickOne;
        placeOneAction = inputActions.Game.PlaceOne;
        entranceAllAction = inputActions.Game.EntranceAll;
        entranceOneAction= inputActions.Game.EntranceOne;

        pickAllAction.performed += OnPickAll;
        pickOneAction.performed += OnPickOne;
        placeOneAction.performed += OnPlaceOne;
        entranceAllAction.performed += OnEntranceAll;
        entranceOneAction.performed+= OnEntranceOne;
        
        // Camera.main is looked up once here, and Update then moves this cached camera every
        // frame.
        camera = Camera.main;
    }

    void Update()
    {
        Move();

        // The camera keeps a fixed offset from the player. The z of -10 keeps it in front of the
        // 2D scene it renders.
        camera.transform.position = transform.position + new Vector3(-0.5f, 0.2f, -10);
    }

    void Move()
    {
        Vector3 dir = Vector3.zero;
        Vector2 input = moveAction.ReadValue<Vector2>();

        // Horizontal input is reduced to a direction of exactly -1 or +1. It flips both sprites
        // and moves the held-item root and the pick bound to the facing side. With zero x, the
        // facing and those offsets stay as they were.
        if (input.x < 0)
        {
            dir = Vector3.left;

            SR_spriteRenderer1.flipX = false;
            SR_spriteRenderer2.flipX = false;
            
            GO_pickedItem_root.transform.localPosition = new Vector3(-0.5f,0.2f,0);
            GO_pickBound.transform.localPosition = new Vector3(-0.5f,0.2f,0);
            
        }
        else if (input.x > 0)
        {
            dir = Vector3.right;

            SR_spriteRenderer1.flipX = true;
            SR_spriteRenderer2.flipX = true;
            
            GO_pickedItem_root.transform.localPosition = new Vector3(0.5f,0.2f,0);
            GO_pickBound.transform.localPosition = new Vector3(0.5f,0.2f,0);
        }

        // Vertical movement uses the raw input value, so an analogue y of 0.5 moves at half speed,
        // while any nonzero x moves at full speed.
        dir.y = input.y;

        // Movement slows when the game time scale is below 1 but is capped at 1. A timeScale of 3
        // gives 1, and 0.5 gives half speed.
        float moveSpeedScale = Mathf.Min(GameManager.Instance.timeScale, 1);
        
        var destination = gameObject.transform.position + dir * (moveSpeed * moveSpeedScale) * Time.deltaTime;
        
        // The step is kept only if it stays inside the limits shrunk by 0.5 horizontally and 0.75
        // vertically. With left -10 and right 10, x must stay between -9.5 and 9.5. A step that
        // fails on either axis is dropped whole, so the player does not slide along an edge.
        if (destination.x > GameManager.Instance.movingLimit.left+0.5 && destination.x < GameManager.Instance.movingLimit.right-0.5
            && destination.y < GameManager.Instance.movingLimit.top-0.75 && destination.y > GameManager.Instance.movingLimit.bottom+0.75)
        {
            transform.position = destination;
        }
    }
    
    void OnPickAll(InputAction.CallbackContext context)
    {
        // The closest overlapped slot is measured from the held-item root, so the target follows
        // the facing side set in Move.
        GameObject closestSlot = pickedItem.GetClosestOverlappedObject(GO_pickedItem_root.transform.position);
        // The same input picks up the whole slot stack when the hand is empty and places the whole
        // held stack otherwise.
        if (!GameManager.Instance.isPicking)
        {
            SlotManager.Instance.PickWholeItemInSlot(closestSlot);
        }
        else
        {
            SlotManager.Instance.PlaceWholeItemInSlot(pickedItem,closestSlot);
        }
    }

    void OnPickOne(InputAction.CallbackContext context)
    {
        GameObject closestSlot = pickedItem.GetClosestOverlappedObject(GO_pickedItem_root.transform.position);
        // Picking one is forwarded whether or not a stack is held, and SlotManager decides what
        // happens in each case.
        SlotManager.Instance.PickOneItemInSlot(closestSlot);
    }

    void OnPlaceOne(InputAction.CallbackContext context)
    {
        // Placing one needs a held stack; otherwise the input is ignored.
        if (GameManager.Instance.isPicking)
        {
            GameObject closestSlot = pickedItem.GetClosestOverlappedObject(GO_pickedItem_root.transform.position);
            SlotManager.Instance.PlaceOneItemInSlot(pickedItem, closestSlot);
        }
    }

    void OnEntranceAll(InputAction.CallbackContext context)
    {
        if (GameManager.Instance.isPicking)
        {
            // An empty entrance takes the whole held stack, and the hand is emptied and hidden.
            if (GameManager.Instance.itemInEntrance.num == 0)
            {
                GameManager.Instance.itemInEntrance.item = pickedItem.item;
                GameManager.Instance.itemInEntrance.num += pickedItem.num;

                pickedItem.item = null;
                pickedItem.num = 0;

                UIManager.Instance.ShowItemInEntrance();
                pickedItem.Hide();

                GameManager.Instance.isPicking = false;
                GameManager.Instance.NotifyItemPlacedInEntrance();
            }
            else if (GameManager.Instance.itemInEntrance.item == pickedItem.item)
            {
                // When the entrance already holds the same item, this input pulls the entrance
                // stack into the hand: holding 3 with 2 waiting gives 5 in hand and an empty
                // entrance. A different item in the entrance leaves both sides untouched.
                pickedItem.item = GameManager.Instance.itemInEntrance.item;
                pickedItem.num += GameManager.Instance.itemInEntrance.num;

                GameManager.Instance.itemInEntrance.item = null;
                GameManager.Instance.itemInEntrance.num = 0;
                
                UIManager.Instance.HideItemInEntrance();
                pickedItem.SetNum();
                
                GameManager.Instance.NotifyEntranceItemTaken();
            }
        }
        else
        {
            // With an empty hand the whole entrance stack is picked up, and an empty entrance does
            // nothing.
            if (GameManager.Instance.itemInEntrance.num > 0)
            {
                pickedItem.item = GameManager.Instance.itemInEntrance.item;
                pickedItem.num = GameManager.Instance.itemInEntrance.num;

                GameManager.Instance.itemInEntrance.item = null;
                GameManager.Instance.itemInEntrance.num = 0;

                UIManager.Instance.HideItemInEntrance();
                pickedItem.Show();

                GameManager.Instance.isPicking = true;
                GameManager.Instance.NotifyEntranceItemTaken();
            }
        }
    }

    void OnEntranceOne(InputAction.CallbackContext context)
    {
        if (GameManager.Instance.isPicking)
        {
            // 입구가 비었거나 같은 아이템이면 하나만 넣기
            if (GameManager.Instance.itemInEntrance.num == 0 || GameManager.Instance.itemInEntrance.item == pickedItem.item)
            {
                // For example, holding 2 with an empty entrance, one press leaves 1 in hand and 1
                // in the entrance. A second press empties the hand, clears isPicking and hides the
                // held item.
                GameManager.Instance.itemInEntrance.item = pickedItem.item;
                GameManager.Instance.itemInEntrance.num += 1;
                pickedItem.num -= 1;

                UIManager.Instance.ShowItemInEntrance();

                if (pickedItem.num == 0)
                {
                    pickedItem.item = null;
                    pickedItem.Hide();
                    GameManager.Instance.isPicking = false;
                }
                else
                {
                    pickedItem.SetNum();
                }

                GameManager.Instance.NotifyItemPlacedInEntrance();
            }
        }
        else
        {
            // 입구에서 하나만 꺼내기
            if (GameManager.Instance.itemInEntrance.num > 0)
            {
                // Taking one out starts a held stack of 1. With 3 in the entrance the count drops
                // to 2 and only the number is refreshed. The taken notification is sent only when
                // the entrance reaches 0.
                pickedItem.item = GameManager.Instance.itemInEntrance.item;
                pickedItem.num = 1;
                GameManager.Instance.itemInEntrance.num -= 1;

                pickedItem.Show();
                GameManager.Instance.isPicking = true;

                if (GameManager.Instance.itemInEntrance.num == 0)
                {
                    GameManager.Instance.itemInEntrance.item = null;
                    UIManager.Instance.HideItemInEntrance();
                    GameManager.Instance.NotifyEntranceItemTaken();
                }
                else
                {
                    UIManager.Instance.SetNumItemInEntrance();
                }
            }
        }
    }
}
