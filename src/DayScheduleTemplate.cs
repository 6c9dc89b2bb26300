using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plain data for one scheduled event. Times are kept as separate hour and minute fields.
/// </summary>
public class TaskEventTemplate
{
    public string taskId;
    public ScheduleEventType eventType;

    /// <summary>이벤트 시작 시각</summary>
    public int startHour;
    public int startMinute;

    /// <summary>이벤트 종료 시각 (Stay/Exit 등 duration 개념)</summary>
    public int endHour;
    public int endMinute;

    public string placeId;
    /// <summary>
    /// Each pair holds an item id string and its amount, not an Item reference.
    /// </summary>
    public List<(string itemId, int amount)> itemRequirements;
    public int timeLimitMinutes;
    public string message;
}

/// <summary>
/// 일자별 NPC 스케줄 템플릿
/// </summary>
public class DayScheduleTemplate
{
    // NPC & 날짜
    public string templateId;
    public string npcId;
    public int dayNumber;

    // 기상
    public int wakeStartHour;
    public int wakeStartMinute;
    public int wakeEndHour;
    public int wakeEndMinute;
    public string wakePlaceId;
    public string wakeMessage;

    // 취침
    public int sleepStartHour;
    public int sleepStartMinute;
    public int sleepEndHour;
    public int sleepEndMinute;
    public string sleepPlaceId;
    public string sleepMessage;

    // TaskEvent 목록
    public List<TaskEventTemplate> tasks = new();
}
