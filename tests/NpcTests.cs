/*
 * Plays the starting NPC's day through its scheduled requests and deliveries, checking the talk
 * text, sounds and trust shown in the output of GameTest's helpers. Each test boots a fresh game,
 * so trust starts at 50 unless set. Key z takes one item from the slot under the pick point into
 * the hand, key e moves a whole stack between hand and entrance, and key r moves one item. Two
 * presses of key a speed the clock up so later schedule times come quickly, and WaitUntil stops on
 * the given minute.
 */
using UnityEngine;
using Xunit;

public class NpcTests : GameTest
{
    [Fact]
    public void RequestHandedInThroughTheEntranceRaisesTrustByTheTimeLeft()
    {
        // Trust is set to 55 so that the gain crosses the 60 tier threshold: 55 + 8 = 63, and the
        // tier text changes. The three z presses leave three I_0001 items in hand, the amount the
        // 9:05 request asks for.
        Boot();
        Do("click startButton");
        GameManager.Instance.trust = 55;
        WalkTo(SlotWith("I_0001"));
        Do("key z", "key z", "key z");
        string spawned = WaitUntil(9, 5);
        Assert.Contains("NPCTalkText: \"사과 3개를 입구로 가져다 줄래요?\"", spawned);
        Assert.Contains("♪ npcMessageSFX", spawned);

        WaitUntil(9, 9);
        string done = Do("key escape", "key e", "wait 2");
        Assert.Contains("NPCTalkText: \"감사합니다.\"", done);
        Assert.Contains("♪ successSFX", done);
        Assert.Contains("TMP_currentTrustText: \"63\"", done);
        Assert.Contains("TMP_trustTierText: \"견습\"", done);
        // The handed-in stack is used up, leaving the entrance empty.
        Assert.Equal(0, GameManager.Instance.itemInEntrance.num);
    }

    [Fact]
    public void RequestThatRunsOutTakesTheMissingItemsFromHandEntranceAndSlots()
    {
        // Two items go to the hand, then r at 9:23 moves one into the entrance. When the request
        // runs out it collects 1 from the hand, 1 from the entrance and the third from the slot,
        // so 10 - 2 - 1 = 7 are left there, and trust drops from 50 to 40.
        Boot();
        Do("click startButton");
        WalkTo(SlotWith("I_0001"));
        Do("key z", "key z");
        WaitUntil(9, 23);
        Do("key r");
        string failed = Do("wait 1.2");

        Assert.Contains("NPCTalkText: \"너무 느려요...\"", failed);
        Assert.Contains("♪ failSFX", failed);
        Assert.Contains("TMP_currentTrustText: \"40\"", failed);
        Assert.Equal((false, 0), (GameManager.Instance.isPicking, GameManager.Instance.itemInEntrance.num));
        Assert.Equal(7, SlotWith("I_0001").num);
    }

    [Fact]
    public void DeliveryComesOneItemAtATimeAndARequestWaitsForIt()
    {
        // A third press of a at 9:29 changes the speed again before the 9:30 delivery arrives.
        Boot();
        Do("click startButton", "key a", "key a");
        WaitUntil(9, 29);
        Do("key a");
        string arrived = WaitUntil(9, 30);
        Assert.Contains("NPCTalkText: \"택배가 왔어요. 창고에 넣어 주세요.\"", arrived);
        Assert.Contains("TMP_entranceItem: \"6\"", arrived);

        // Taking the first stack with e brings up the next delivered item, 4 of them, in the
        // entrance. The request due meanwhile stays held back until that last item is taken at
        // 9:41.
        string next = Do("key e");
        Assert.Contains("Image_entranceItem: image 설탕", next);
        Assert.Contains("TMP_entranceItem: \"4\"", next);
        WalkTo(EmptySlotNear(SlotWith("I_0001")));
        Do("key space");
        Assert.DoesNotContain("우유 2개도 부탁해요.", WaitUntil(9, 41));

        string done = Do("key e");
        Assert.Contains("♪ successSFX", done);
        Assert.Contains("NPCTalkText: \"우유 2개도 부탁해요.\"", done);
    }

    [Fact]
    public void DeliveryThatRunsOutNoLongerHoldsBackTheWaitingRequest()
    {
        Boot();
        Do("click startButton", "key a", "key a");
        // Nothing is done with the delivery, so the request stays held until the delivery runs out
        // between 9:45 and 9:51, and by then trust has fallen from 50 to 30.
        Assert.DoesNotContain("우유 2개도 부탁해요.", WaitUntil(9, 45));

        string failed = WaitUntil(9, 51);
        Assert.Contains("TMP_currentTrustText: \"30\"", failed);
        Assert.Contains("NPCTalkText: \"우유 2개도 부탁해요.\"", failed);
    }

    [Fact]
    public void PlaceChangesBeforeATaskAndTheOutsideButtonShowsIt()
    {
        // At the start the place is the counter. Once 9:05 passes, the place text reads ??? until
        // the outside button is clicked again and shows the new place.
        Boot();
        Do("click startButton");
        string outside = Do("click outsideButton");
        Assert.Contains("GO_outside shown", outside);
        Assert.Contains("Image_outside: image 가게 카운터", outside);
        Assert.Contains("TMP_currentPlaceInfoText: \"가게 카운터\"", outside);
        Assert.Contains("GO_outside hidden", Do("click closeOutsideButton"));

        Assert.Contains("TMP_currentPlaceInfoText: \"???\"", WaitUntil(9, 5));
        Assert.Contains("TMP_currentPlaceInfoText: \"창고 앞\"", Do("click outsideButton"));
    }

    [Fact]
    public void TrustNeverFallsBelowZeroAndTiersFollowTheThresholds()
    {
        Boot();
        Do("click startButton");
        Assert.Contains("GO_tierList shown", Do("click TMP_trustTierText"));
        Assert.Contains("GO_tierList hidden", Do("click TMP_trustTierText"));

        // 59 is still the first tier and 60 starts the second, while 150, 300, 550 and 1000 each
        // begin the next. Some value above 1000, up to 5000, begins the last tier.
        string Tier(int trust) => GameManager.Instance.GetTrustTier(trust).tierName;
        Assert.Equal(new[] { "수습", "수습", "견습", "견습", "정직원", "베테랑", "에이스", "전설의 알바생", "인벤토리의 신" },
            new[] { Tier(0), Tier(59), Tier(60), Tier(149), Tier(150), Tier(300), Tier(550), Tier(1000), Tier(5000) });

        // A miss from trust 5 clamps at 0 rather than going below it.
        GameManager.Instance.trust = 5;
        Do("key a", "key a");
        Assert.Contains("TMP_currentTrustText: \"0\"", WaitUntil(9, 25));
        Assert.Equal(0, GameManager.Instance.trust);
    }

    [Fact]
    public void DayEndFailsOpenRequestsStoresWhatIsHeldSavesAndOffersThreeNpcs()
    {
        // The first delivered stack is stored and the second is taken at 9:41, and r moves one of
        // its 4 into the entrance. At 10:00 the hand holds 3, the entrance holds 1, and the I_0002
        // request is still open.
        Boot();
        Do("click startButton", "key a", "key a");
        WaitUntil(9, 30);
        Do("key e");
        WalkTo(EmptySlotNear(SlotWith("I_0001")));
        Do("key space");
        WaitUntil(9, 41);
        Do("key e", "key r");
        Assert.Contains("NPCTalkText: \"오늘도 수고했어요.\"", WaitUntil(10, 0));
        Assert.False(SaveManager.HasSave());

        // About five seconds after the closing message, the open request takes 2 of the 5 in
        // I_0002. The 3 held and the 1 in the entrance go into the I_0005 slot, and only then is
        // the game saved and the choice of three NPCs shown.
        string end = Do("wait 5.1");
        Assert.Contains("NPCTalkText: \"너무 느려요...\"", end);
        Assert.Equal(3, SlotWith("I_0002").num);
        Assert.Equal((false, 0, 4), (GameManager.Instance.isPicking, GameManager.Instance.itemInEntrance.num, SlotWith("I_0005").num));
        Assert.True(SaveManager.HasSave());
        Assert.Contains("GO_NPCChoice shown", end);
        Assert.Contains("nameText[2]", end);
        // A locked choice answers a click with a refusal line instead of acting.
        Assert.Contains($"{Choice("사장님")}: button locked", end);
        Assert.StartsWith($"? {Choice("사장님")} can't be used now", Do($"click {Choice("사장님")}"));
        Assert.Contains($"{Choice("요리사")}: button\n", end);
    }

    [Fact]
    public void EachNpcKeepsItsOwnLayoutAndItsNextDay()
    {
        // Each NPC brings its own slot layout: this one has 20 of I_0005 and starts its day at
        // 08:30. Going back to the first NPC restores the layout left at the end of day one.
        PlayFirstDay();
        string firstLayout = SlotContents();

        string met = Do($"click {Choice("단골손님")}");
        Assert.Equal("I_0005:20", SlotContents());
        Assert.Contains("NPCTalkText: \"처음 뵙겠습니다.\"", met);
        Assert.Contains("Image_outside: image 창고 앞", Do("click outsideButton", "click closeOutsideButton"));
        Assert.Contains("TMP_timeText: \"08:31\"", Do("wait 1"));

        Do("key a", "key a", "wait 30");
        string back = Do($"click {Choice("점장")}");
        Assert.Equal(firstLayout, SlotContents());
        Assert.Contains("NPCTalkText: \"좋은 아침이에요!\"", back);
    }

    [Fact]
    public void KeepingTheNpcAfterAnOpenDeliveryStillBringsItsRequests()
    {
        PlayFirstDay();
        // The first day ended with its delivery never stored, yet keeping the same NPC still
        // brings the 9:05 request.
        Assert.Contains("NPCTalkText: \"좋은 아침이에요!\"", Do("click keepNpcButton"));
        Assert.Contains("NPCTalkText: \"우유 2개가 필요해요.\"", WaitUntil(9, 5));
    }
}
