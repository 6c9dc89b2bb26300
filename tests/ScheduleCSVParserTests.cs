/*
 * Feeds ScheduleCSVParser a small CSV and checks the per-NPC day templates it returns.
 */
using System;
using UnityEngine;
using Xunit;

public class ScheduleCSVParserTests
{
    [Fact]
    public void ParsesTemplatesByNpc()
    {
        // Rows sharing a templateId make one day, whose number comes from the _Day_ suffix. Wake
        // and Sleep rows fill the day's own fields, and only other event types become tasks. The
        // message column keeps its commas, the blank line is skipped, and items split on ';' and
        // then ':'.
        var csv = new TextAsset(
            "templateId,npcId,eventType,taskId,startHour,startMinute,endHour,endMinute,placeId,items,timeLimit,message\r\n" +
            "N_1_Day_3,N_1,Wake,,8,10,8,40,P_1,,,어서 와요, 오늘도, 부탁해요\r\n" +
            "N_1_Day_3,N_1,NPCRequest,T_1,9,0,9,30,P_2,I_1:3;I_2:1,20,사과 3개\r\n" +
            "N_1_Day_3,N_1,Sleep,,18,0,18,30,P_1,,,잘 자요\r\n" +
            "\r\n" +
            "N_2_Day_1,N_2,NPCGive,G_1,10,0,10,5,P_3,I_3:7,15,받아 주세요\r\n");

        var byNpc = ScheduleCSVParser.Parse(csv);

        var day = Assert.Single(byNpc["N_1"]);
        Assert.Equal(3, day.dayNumber);
        Assert.Equal((8, 10, 8, 40, "P_1"), (day.wakeStartHour, day.wakeStartMinute, day.wakeEndHour, day.wakeEndMinute, day.wakePlaceId));
        Assert.Equal("어서 와요, 오늘도, 부탁해요", day.wakeMessage);
        Assert.Equal((18, 30, "잘 자요"), (day.sleepStartHour, day.sleepEndMinute, day.sleepMessage));
        var request = Assert.Single(day.tasks);
        Assert.Equal((ScheduleEventType.NPCRequest, "T_1", 20), (request.eventType, request.taskId, request.timeLimitMinutes));
        Assert.Equal(new[] { ("I_1", 3), ("I_2", 1) }, request.itemRequirements);

        var give = Assert.Single(Assert.Single(byNpc["N_2"]).tasks);
        Assert.Equal((ScheduleEventType.NPCGive, "I_3", 7), (give.eventType, give.itemRequirements[0].itemId, give.itemRequirements[0].amount));

        // An unknown event type throws an exception whose message names it. This input also uses
        // plain \n line ends.
        var unknown = new TextAsset("header\nN_1_Day_1,N_1,Dance,,9,0,9,0,P_1,,,\n");
        Assert.Contains("Dance", Assert.Throws<Exception>(() => ScheduleCSVParser.Parse(unknown)).Message);
    }
}
