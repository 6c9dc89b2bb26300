/*
 * Checks moment-to-moment play in the game scene through GameTest's commands: the clock and its
 * speeds, pause, walking, picking and dropping stacks in slots and the entrance, the item info
 * panel and sounds. Player reads the position of the pick point's parent, which WalkTo also moves.
 */
using UnityEngine;
using Xunit;

public class PlayTests : GameTest
{
    static Vector3 Player => GameManager.Instance.pickedItem.transform.parent.position;

    [Fact]
    public void ClockRunsAMinuteASecondFromTheWakeTime()
    {
        Boot();
        Assert.Contains("TMP_timeText: \"09:00\"", Do("click startButton"));
        Assert.Contains("TMP_timeText: \"09:03\"", Do("wait 3"));
    }

    [Fact]
    public void FastForwardCyclesBySpeedButNotWhilePaused()
    {
        // While paused, the speed key and button give no output and timeScale stays at 0.
        Boot();
        Do("click startButton");
        Assert.Contains("buttonIcon: image fastForward2x", Do("key a"));
        Assert.Contains("buttonIcon: image fastForward3x", Do("click fastForwardButton"));
        Do("wait 1.02");
        Assert.Contains("TMP_timeText: \"09:04\"", Do("wait 1.02"));
        Assert.Contains("buttonIcon: image play", Do("key d"));

        Do("key escape");
        Assert.Equal("", Do("key a", "click fastForwardButton"));
        Assert.Equal(0f, GameManager.Instance.timeScale);
    }

    [Fact]
    public void PauseStopsTheClockUntilEscOrResume()
    {
        // Time spent paused is not counted: 2 seconds after unpausing show 09:02, not 09:05.
        Boot();
        Do("click startButton");
        Assert.Contains("GO_pausePanel shown", Do("key escape"));
        Assert.DoesNotContain("TMP_timeText", Do("wait 3"));
        Assert.Contains("GO_pausePanel hidden", Do("key escape"));
        Assert.Contains("TMP_timeText: \"09:02\"", Do("wait 2"));

        Do("key escape");
        Assert.Contains("GO_pausePanel hidden", Do("click resumeButton"));
        Assert.Contains("TMP_timeText: \"09:03\"", Do("wait 1"));
    }

    [Fact]
    public void ArrowsMoveThePlayerInsideTheGridAtNoMoreThanNormalSpeed()
    {
        // The player walks at 7 units a second, the rate GameTest.Hold assumes, even with the
        // clock sped up. Holding right for one second ends at x 7, flips the sprite to face right
        // and puts the pick point 0.5 ahead.
        Boot();
        Do("click startButton", "key a", "key a");
        string screen = Do("hold rightArrow 1");
        Assert.Equal(7f, Player.x, 2);
        Assert.Contains("camera: (6.50, 0.20)", screen);
        Assert.Contains("SR_spriteRenderer1: sprite player flipped", screen);
        Assert.Equal(Player.x + 0.5f, GameManager.Instance.pickedItem.transform.position.x, 2);

        // Half a second up and a tenth of a second left give (6.3, 3.5), and facing left moves the
        // pick point 0.5 to the player's left.
        Do("hold upArrow 0.5", "hold leftArrow 0.1");
        Assert.Equal((6.3f, 3.5f), (Player.x, Player.y), new Vec2Comparer());
        Assert.Equal(Player.x - 0.5f, GameManager.Instance.pickedItem.transform.position.x, 2);

        // Five seconds to the right would pass the edge, so x is clamped below movingLimit.right -
        // 0.5.
        Do("hold rightArrow 5");
        Assert.InRange(Player.x, 9f, GameManager.Instance.movingLimit.right - 0.5f);

        // The arrows don't move the player while paused.
        Do("key escape", "hold downArrow 1");
        Assert.Equal(3.5f, Player.y, 2);
    }

    [Fact]
    public void SlotsTakeWholeStacksOneItemsAndAtMost99OfOneItem()
    {
        // Space takes all 10 I_0001 items and x puts one back. Then z takes it again, space drops
        // the stack and z takes one off it. The last space returns that one, leaving 10.
        Boot();
        Do("click startButton");
        Slot apples = SlotWith("I_0001");
        WalkTo(apples);
        Do("key space");
        Assert.Equal((false, 10), (apples.isItemExist, GameManager.Instance.pickedItem.num));
        Do("key x");
        Assert.Equal((1, 9), (apples.num, GameManager.Instance.pickedItem.num));
        Do("key z");
        Assert.Equal((false, 10), (apples.isItemExist, GameManager.Instance.pickedItem.num));
        Do("key space");
        Assert.Equal((10, false), (apples.num, GameManager.Instance.isPicking));
        Do("key z");
        Assert.Equal((9, 1), (apples.num, GameManager.Instance.pickedItem.num));
        Do("key space");

        // A 99 stack dropped onto another item is refused, and both keep their counts. Dropped
        // onto the 21 of its own kind, it fills that slot to 99 and 21 stay in hand: 21 + 99 =
        // 120, less 99.
        Slot flour99 = SlotManager.Instance.slots.Find(s => s.isItemExist && s.item.ID == "I_0003" && s.num == 99);
        WalkTo(flour99);
        Do("key space");
        WalkTo(SlotWith("I_0002"));
        Do("key space");
        Assert.Equal((5, 99), (SlotWith("I_0002").num, GameManager.Instance.pickedItem.num));
        WalkTo(SlotWith("I_0003"));
        Do("key space");
        Assert.Equal((99, 21), (SlotWith("I_0003").num, GameManager.Instance.pickedItem.num));
    }

    [Fact]
    public void ItemInfoShowsTheItemUnderThePickPointOrTheCarriedOne()
    {
        // Over a slot, the panel shows that slot's item; while carrying, it shows the carried
        // item; over an empty slot with an empty hand, it shows nothing. The second EmptySlotNear
        // finds another slot, because the first is now filled.
        Boot();
        Do("click startButton");
        WalkTo(SlotWith("I_0002"));
        string screen = Do("look");
        Assert.Contains("TMP_inBoundItemNameText: \"우유\"", screen);
        Assert.Contains("TMP_inBoundItemDescriptionText: \"신선한 우유 한 병.\"", screen);

        Do("key space");
        WalkTo(EmptySlotNear(SlotWith("I_0001")));
        Assert.Contains("Image_inBoundItemImage: image 우유", Do("look"));
        Do("key space");
        WalkTo(EmptySlotNear(SlotWith("I_0001")));
        Assert.DoesNotContain("TMP_inBoundItemNameText", Do("look"));
    }

    [Fact]
    public void EntranceTakesAndGivesBackWholeStacksOrOneItem()
    {
        // e moves the whole stack between hand and entrance either way. r moves one item: out of a
        // holding hand (10 to 8 after two presses), or into an empty hand (the entrance goes from
        // 10 to 9).
        Boot();
        Do("click startButton");
        WalkTo(SlotWith("I_0001"));
        Do("key space");

        string screen = Do("key e");
        Assert.Contains("TMP_entranceItem: \"10\"", screen);
        Assert.Contains("Image_entranceItem: image 사과", screen);
        Assert.Equal((10, false), (GameManager.Instance.itemInEntrance.num, GameManager.Instance.isPicking));
        Assert.Contains("Image_entranceItem hidden", Do("key e"));
        Assert.Equal((0, 10), (GameManager.Instance.itemInEntrance.num, GameManager.Instance.pickedItem.num));

        Assert.Contains("TMP_entranceItem: \"2\"", Do("key r", "key r"));
        Assert.Equal(8, GameManager.Instance.pickedItem.num);
        // With 8 in hand and 2 in the entrance, the first e takes the 2 back into the hand and the
        // second puts all 10 in.
        Do("key e", "key e");
        Assert.Equal((10, false), (GameManager.Instance.itemInEntrance.num, GameManager.Instance.isPicking));
        Assert.Contains("TMP_entranceItem: \"9\"", Do("key r"));
        Assert.Equal((1, true), (GameManager.Instance.pickedItem.num, GameManager.Instance.isPicking));
    }

    [Fact]
    public void SoundsFollowTheGame()
    {
        // Both the alert and the fail sounds come within the first ten seconds at the faster
        // speed.
        Assert.Contains("♪ defaultBGM", Boot());
        Assert.Contains("♪ npcMessageSFX", Do("click startButton"));
        string day = Do("key a", "key a", "wait 10");
        Assert.Contains("♪ alertSFX", day);
        Assert.Contains("♪ failSFX", day);
    }

    /// <summary>
    /// Compares pairs within 0.01 per part. The constant hash keeps near-equal pairs from being
    /// split by hashing, so the result rests on Equals.
    /// </summary>
    class Vec2Comparer : System.Collections.Generic.IEqualityComparer<(float, float)>
    {
        public bool Equals((float, float) a, (float, float) b) => System.Math.Abs(a.Item1 - b.Item1) < 0.01f && System.Math.Abs(a.Item2 - b.Item2) < 0.01f;
        public int GetHashCode((float, float) obj) => 0;
    }
}
