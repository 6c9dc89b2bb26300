/*
 * Builds one Game action map in code: a 2D arrow-key composite for movement and single keys for
 * the other actions, with FastForward answering to both A and D. Callers reach the actions through
 * Game and must call Game.Enable before any of them respond.
 */
using System;
using UnityEngine.InputSystem;

/// <summary>
/// 프로젝트의 입력 액션 (Input System이 액션 에셋에서 생성하는 클래스)
/// Game 맵: 이동은 방향키, 배속은 A/D
/// </summary>
public class InputActions : IDisposable
{
    public GameActions Game { get; } = new GameActions();

    public void Dispose()
    {
        // Only disables the map; the actions are kept, so a later Game.Enable turns them back on.
        Game.Disable();
    }

    public class GameActions
    {
        private readonly InputActionMap map = new InputActionMap("Game");

        public InputAction Move { get; }
        public InputAction PickAll { get; }
        public InputAction PickOne { get; }
        public InputAction PlaceOne { get; }
        public InputAction EntranceAll { get; }
        public InputAction EntranceOne { get; }
        public InputAction FastForward { get; }
        public InputAction ESC { get; }

        public GameActions()
        {
            Move = map.AddAction("Move");
            // Each part is one arrow key, so opposite arrows held together cancel to zero on that
            // axis.
            Move.AddCompositeBinding("2DVector")
                .With("Up", "<Keyboard>/upArrow")
                .With("Down", "<Keyboard>/downArrow")
                .With("Left", "<Keyboard>/leftArrow")
                .With("Right", "<Keyboard>/rightArrow");
            PickAll = map.AddAction("PickAll", "<Keyboard>/space");
            PickOne = map.AddAction("PickOne", "<Keyboard>/z");
            PlaceOne = map.AddAction("PlaceOne", "<Keyboard>/x");
            EntranceAll = map.AddAction("EntranceAll", "<Keyboard>/e");
            EntranceOne = map.AddAction("EntranceOne", "<Keyboard>/r");
            FastForward = map.AddAction("FastForward", "<Keyboard>/a");
            FastForward.AddBinding("<Keyboard>/d");
            ESC = map.AddAction("ESC", "<Keyboard>/escape");
        }

        public void Enable() => map.Enable();
        public void Disable() => map.Disable();
    }
}
