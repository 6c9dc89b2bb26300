using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The example's scenes, driven as the example drives them; one world, so one test at a time.
public abstract class GameTest
{
    /// <summary>
    /// Each test process gets its own PlayerPrefs file, named after its process id, so two runs at
    /// once never share a save. It must be set before anything touches PlayerPrefs.
    /// </summary>
    static GameTest()
    {
        Environment.SetEnvironmentVariable("PLAYERPREFS_PATH", Path.Combine(Path.GetTempPath(), $"storage-room-test-{Environment.ProcessId}.json"));
    }

    protected static string Boot(bool keepSave = false)
    {
        // Wiping saves and settings makes every boot a fresh install. Pass keepSave to boot again
        // onto whatever the last boot saved.
        if (!keepSave) PlayerPrefs.DeleteAll();
        // A fixed seed makes every Random draw repeat from run to run.
        UnityEngine.Random.InitState(7);
        return Program.Boot();
    }

    /// <summary>
    /// Joins what each command printed, in order.
    /// </summary>
    protected static string Do(params string[] commands) => string.Concat(commands.Select(Program.Execute));

    // A new game's first day played out at 3x: it saves and opens the NPC choice
    protected static string PlayFirstDay()
    {
        Boot();
        return Do("click startButton", "key a", "key a", "wait 30");
    }

    // Runs until the game clock reaches hour:minute; returns all that was shown
    protected static string WaitUntil(int hour, int minute)
    {
        var seen = new System.Text.StringBuilder();
        // Compares minutes since midnight, so 9:05 is 545. The cap of 3000 steps of 0.1 s stops
        // the loop after 300 s even if that time never comes.
        for (int i = 0; i < 3000 && GameManager.Instance.currentHour * 60 + GameManager.Instance.currentMinute < hour * 60 + minute; i++)
            seen.Append(Do("wait 0.1"));
        return seen.ToString();
    }

    // The choose button of the NPC so named
    protected static string Choice(string npcName) => "chooseButton[" + Enumerable.Range(0, 3)
        .First(i => Screen.Find($"nameText[{i}]").GetComponent<TMPro.TextMeshProUGUI>().text == npcName) + "]";

    protected static string SlotContents() => string.Join(" ", SlotManager.Instance.slots
        .Where(s => s.isItemExist).Select(s => $"{s.item.ID}:{s.num}").OrderBy(s => s));

    protected static Slot SlotWith(string itemId) => SlotManager.Instance.slots.First(s => s.isItemExist && s.item.ID == itemId);

    protected static Slot EmptySlotNear(Slot slot) => SlotManager.Instance.slots
        .Where(s => !s.isItemExist).OrderBy(s => Vector3.Distance(s.transform.position, slot.transform.position)).First();

    // Walks with the arrow keys until the pick point is over the slot
    protected static void WalkTo(Slot slot)
    {
        Transform player = GameManager.Instance.pickedItem.transform.parent;
        Vector3 target = slot.transform.position;
        // The pick point sits 0.5 to the player's facing side. Turning round can take an extra
        // pass, so the loop allows up to four.
        for (int i = 0; i < 4 && Math.Abs(GameManager.Instance.pickedItem.transform.position.x - target.x) > 0.1f; i++)
        {
            float x = player.position.x;
            // Moving right, the player stands 0.5 left of the slot; moving left, 0.5 right of it.
            if (target.x - 0.5f - x > 0.07f) Hold("rightArrow", target.x - 0.5f - x);
            else if (x - target.x - 0.5f > 0.07f) Hold("leftArrow", x - target.x - 0.5f);
            else Hold(target.x > x ? "leftArrow" : "rightArrow", 0.5f);
        }
        float dy = target.y - GameManager.Instance.pickedItem.transform.position.y;
        if (Math.Abs(dy) > 0.07f) Hold(dy > 0 ? "upArrow" : "downArrow", Math.Abs(dy));
    }

    /// <summary>
    /// Holding a key moves 7 units per second, so 3.5 units becomes "hold key 0.5000". Invariant
    /// formatting keeps '.' as the decimal mark in every culture.
    /// </summary>
    static void Hold(string key, float distance) =>
        Do(FormattableString.Invariant($"hold {key} {distance / 7f:F4}"));
}
