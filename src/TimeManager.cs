public enum ScheduleEventType
{
    Sleep,
    Wake,
    NPCRequest,
    NPCGive
}

public struct ScheduledEvent
{
    public ScheduleEventType type;
    /// <summary>
    /// Example: day 2 at 06:30 gives 2*1440 + 390 = 3270.
    /// </summary>
    public int triggerTotalMinutes; // Day * 1440 + 시간/분

    public string taskId;   // NPCRequest: 배당된 작업, NPCGive: NPC가 갖는 선물     , 아니면 null
    public string npcId;    // NPCRequest: 요청 대상, NPCGive: 선물의 배달 대상        , 아니면 null
    public Place place;
}
