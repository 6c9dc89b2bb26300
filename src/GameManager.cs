/*
 * Runs a day-based game clock and the work requests tied to it. A coroutine advances one game
 * minute per real interval set by timeScale, and each minute raises OnMinuteChanged. Init
 * subscribes this class's own checks to that event in a fixed order: pending place changes,
 * scheduled events, request timers, then delivery timers. Each day is rolled from a per-NPC
 * template parsed from CSV. Wake and sleep times are randomized within ranges, and each task event
 * gets a random minute inside the waking window; the events are sorted into a queue and fire once
 * the total elapsed minutes reach them. Requests are filled from items dropped at a single
 * entrance slot, and deliveries place their items at that same slot one at a time. Outcomes change
 * a trust value that maps to named tiers and weights the end-of-day choice of the next NPC.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;


/// <summary>
/// Awake only registers the singleton, and Init must be called separately. Init reads NPCDatabase,
/// PlaceDatabase and SlotManager through their Instance properties, so those instances must exist
/// before it runs.
/// </summary>
public class GameManager : Singleton<GameManager>
{
    [Header("Time Settings")] 
    public float timeScale = 1f;
    /// <summary>
    /// Counts up from the starting value; AdvanceMinute and SleepUntil keep currentHour in 0–23 and
    /// currentMinute in 0–59.
    /// </summary>
    public int currentDay;
    public int currentHour;
    public int currentMinute;
    
    /// <summary>
    /// Handle of the TimeTick coroutine started at the end of Init.
    /// </summary>
    private Coroutine _timeCoroutine;
    /// <summary>
    /// Set only inside SleepUntil; TimeTick skips ticks while it is true.
    /// </summary>
    private bool _isSleeping;

    [Header("Schedule")]
    [SerializeField] private TextAsset scheduleCSV;
    /// <summary>
    /// NPC id to that NPC's day templates. Filled by ScheduleCSVParser.Parse in Init; if it stays
    /// empty, a new game starts no day.
    /// </summary>
    private Dictionary<string, List<DayScheduleTemplate>> _dayTemplatesByNpc = new();

    /// <summary>
    /// Today's events in ascending trigger order; BuildDayEvents clears and refills it, and
    /// CheckTodayEvents drains it from the head.
    /// </summary>
    private Queue<ScheduledEvent> _todayEvents = new Queue<ScheduledEvent>();

    private ScheduledDay? _activeDay;   // 진행 중인 날
    /// <summary>
    /// Rolled in ConfirmNpcChoice just before sleeping and moved into _activeDay by HandleWakeUp;
    /// while it is null, EnterSleep wakes at 07:00.
    /// </summary>
    private ScheduledDay? _pendingDay;  // 곧 시작될 다음 날

    /// <summary>
    /// Deliveries not yet finished; a failed one is flagged first and then removed with RemoveAll.
    /// </summary>
    private List<GiveTask> _activeGiveTasks = new List<GiveTask>();
    /// <summary>
    /// One entry per item of every spawned delivery, shown at the entrance strictly in enqueue
    /// order.
    /// </summary>
    private Queue<(GiveTask task, GiveItemEntry entry)> _entranceQueue = new Queue<(GiveTask, GiveItemEntry)>();
    /// <summary>
    /// The delivery entry now sitting at the entrance; while it is set, TryShowNextEntranceItem
    /// shows nothing new.
    /// </summary>
    private (GiveTask task, GiveItemEntry entry)? _currentEntranceDelivery;
    /// <summary>
    /// The single entrance slot. Deliveries fill it in TryShowNextEntranceItem, and request
    /// submissions drain it in SubmitItemsFromEntrance.
    /// </summary>
    public ItemInEntrance itemInEntrance = new ItemInEntrance(null, 0);
    
    public MovingLimit movingLimit;
    /// <summary>
    /// The item the player currently holds; ForceStoreCarriedItemsBeforeNpcSwitch and
    /// ForceCollectRequiredItemsOnFail empty or reduce it.
    /// </summary>
    public PickedItem pickedItem;
    public bool isPicking;

    /// <summary>
    /// Every add and remove in this class touches this list and activeTasks together, so both hold
    /// the same requests.
    /// </summary>
    private List<TodoTask> todoTaskQueue = new List<TodoTask>();
    /// <summary>
    /// Requests currently counting down; timers, submission and IsTaskInProgress read this list.
    /// </summary>
    private List<TodoTask> activeTasks = new List<TodoTask>();

    [Header("Starting NPC")]
    [SerializeField] private string startingNpcId = "NPC_A0001";

    [Header("Trust Settings")]
    public int trust = 50;
    /// <summary>
    /// Trust gained for a score of 100; lower scores give a proportional, rounded share.
    /// </summary>
    [SerializeField] private int trustGainMax = 10;
    /// <summary>
    /// Subtracted for each failed request or delivery, including failures at day end and on waking.
    /// </summary>
    [SerializeField] private int trustLossOnFail = 10;
    
    [Header("Fast Forward")]
    [SerializeField] private float[] speedStages = { 1f, 2f, 3f };
    
    [Header("NPC")]
    private Dictionary<string, int> _daysWorkedWith = new Dictionary<string, int>();
    
    [Header("Sleep Message")]
    [SerializeField] private float sleepMessageDisplaySeconds = 5f;
    
    [Header("NPC Choice")]
    [SerializeField] private int npcChoiceCount = 3;
    /// <summary>
    /// Multiplies the weight of NPCs whose requiredTrust is above the current trust.
    /// </summary>
    [SerializeField] private float lockedNpcWeightMultiplier = 0.3f;
    
    [Header("Item Submission")]
    [SerializeField] private float itemSubmitDelaySeconds = 1.5f;

    /// <summary>
    /// Absolute minute index counted from day 0 at 00:00 (currentDay * 1440 + hour * 60 + minute).
    /// Event triggers and place reveals are compared against it.
    /// </summary>
    public int TotalElapsedMinutes { get; private set; }

    /// <summary>
    /// Raised once per advanced minute with the new hour and minute; SleepUntil jumps time without
    /// raising it.
    /// </summary>
    public event Action<int, int> OnMinuteChanged;
    public event Action<int> OnHourChanged;
    public event Action<int> OnDayChanged;
    public event Action OnSleepStart;
    /// <summary>
    /// Carries the wake hour; HandleWakeUp is subscribed to it in Init.
    /// </summary>
    public event Action<int> OnWakeUp;

    public event Action<Place> OnPlaceChanged;
    public event Action<TodoTask, int> OnTaskSuccess;
    public event Action<TodoTask> OnTaskFail;
    public event Action<TodoTask> OnTaskSpawned;

    public event Action<GiveTask> OnGiveTaskSpawned;
    public event Action<Item, int> OnGiveItemPlaced;
    public event Action<GiveTask, int> OnGiveTaskSuccess;
    public event Action<GiveTask> OnGiveTaskFail;

    /// <summary>
    /// Raised after a save loads and at the end of each day. Time stays paused from then until
    /// ConfirmNpcChoice calls ResumeTime.
    /// </summary>
    public event Action<List<NPC>> OnDayEndNeedsNpcChoice;
    public event Action<int> OnTrustChanged;
    public event Action<TrustTier> OnTierChanged;

    /// <summary>
    /// Unfinished deliveries count too, so an open delivery keeps new requests in
    /// _waitingTaskEvents.
    /// </summary>
    private bool IsTaskInProgress => activeTasks.Count > 0 || _activeGiveTasks.Count > 0;
    
    /// <summary>
    /// A place switch that CheckPendingPlaceChange applies once TotalElapsedMinutes reaches
    /// revealMinute.
    /// </summary>
    private struct PendingPlaceChange
    {
        public int revealMinute;
        public Place place;
    }
    
    /// <summary>
    /// A template plus its rolled wake and sleep times, with hours already wrapped into 0–23.
    /// </summary>
    private struct ScheduledDay
    {
        public DayScheduleTemplate template;
        public int wakeHour;
        public int wakeMinute;
        public int sleepHour;
        public int sleepMinute;
    }
    
    [Header("NPC Assignment")]
    public NPC currentNpc;   // 지금 일하는 NPC
    /// <summary>
    /// Changed at wake-up and when a pending place change is revealed.
    /// </summary>
    public Place currentPlace;
    private PendingPlaceChange? _pendingPlaceChange;
    
    /// <summary>
    /// Must stay in ascending minTrust order, because GetTrustTier stops at the first tier it
    /// cannot reach.
    /// </summary>
    private static readonly List<TrustTier> TrustTiers = new()
    {
        new TrustTier("수습",  0),
        new TrustTier("견습",  60),
        new TrustTier("정직원", 150),
        new TrustTier("베테랑", 300),
        new TrustTier("에이스", 550),
        new TrustTier("전설의 알바생", 1000),
        new TrustTier("인벤토리의 신", 2000),
    };
    /// <summary>
    /// Last tier reported through OnTierChanged; the event fires only when Equals says the new tier
    /// differs.
    /// </summary>
    private TrustTier _currentTier;
    /// <summary>
    /// True after a save loads, so that ConfirmNpcChoice starts a day at once instead of sleeping
    /// into it.
    /// </summary>
    private bool _isColdStart;
    
    protected override void Awake()
    {
        base.Awake();
    }

    public void Init()
    {
        // A duplicate instance that Singleton.Awake scheduled for destruction returns here, so it
        // does not subscribe handlers or start a second clock.
        if (Instance != this) return;
        
        if (scheduleCSV == null)
        {
            Debug.LogWarning("[GameManager] scheduleCSV가 아직 할당되지 않아 스케줄 생성을 건너뜁니다.");
        }
        else
        {
            _dayTemplatesByNpc = ScheduleCSVParser.Parse(scheduleCSV);
        }
        
        // A value set before Init wins; otherwise startingNpcId is looked up.
        if (!currentNpc)
        {
            currentNpc = NPCDatabase.Instance.GetNpcById(startingNpcId);
            if (!currentNpc)
                Debug.LogError($"[GameManager] 시작 NPC '{startingNpcId}'를 NPCDatabase에서 찾을 수 없습니다.");
        }
        
        // Handlers run in subscription order. The place reveal is applied before events fire, so a
        // reveal due at the trigger minute lands first. Timers run after events, so a request
        // spawned this minute already counts one elapsed minute in the same tick.
        OnWakeUp += HandleWakeUp;
        OnMinuteChanged += CheckPendingPlaceChange;
        OnMinuteChanged += CheckTodayEvents;
        OnMinuteChanged += CheckActiveTaskTimers;
        OnMinuteChanged += CheckActiveGiveTaskTimer;

        // With a save loaded, the day is built later in ConfirmNpcChoice after an NPC is picked.
        // Without one, a new game starts only if templates exist.
        if (SaveManager.TryLoad())
        {
            _isColdStart = true;
            PauseTime();
            OnDayEndNeedsNpcChoice?.Invoke(GenerateNpcChoices());
        }
        else if (_dayTemplatesByNpc.Count > 0)
        {
            StartNewDay(); 
        }

        // Started in every case; TimeTick idles while timeScale is 0.
        _timeCoroutine = StartCoroutine(TimeTick());
    }
    
    /// <summary>
    /// Used only for a fresh game. Starting items are applied before BuildDayEvents because that
    /// call increments the day count, after which the first-time check would fail.
    /// </summary>
    private void StartNewDay()
    {
        ApplyNpcStartingItemsIfFirstTime(currentNpc);

        _activeDay = RollDay(currentNpc);
        // With no template for the NPC, nothing is scheduled, though the clock still runs.
        if (_activeDay == null) return;
        
        SetStartingTime(_activeDay.Value.wakeHour, _activeDay.Value.wakeMinute);
        currentPlace = PlaceDatabase.Instance.GetPlaceById(_activeDay.Value.template.wakePlaceId);
        
        // Passing currentDay keeps the trigger times on the same absolute scale that
        // SetStartingTime just gave TotalElapsedMinutes.
        BuildDayEvents(_activeDay.Value, currentDay);
        ScheduleNextPlaceReveal();
        OnWakeMessage?.Invoke(_activeDay.Value.template.wakeMessage);
    }

    /// <summary>
    /// While paused it yields one frame at a time, so a resume takes effect on the next frame.
    /// Example: timeScale 3 waits about 0.333 s per game minute.
    /// </summary>
    private IEnumerator TimeTick()
    {
        while (true)
        {
            if (timeScale <= 0f || _isSleeping)
            {
                yield return null;
                continue;
            }
            yield return new WaitForSeconds(1f / timeScale);
            
            // Checked again because PauseTime may run during the wait; without this, one extra
            // minute would tick after a pause.
            if(timeScale <= 0f)
                continue;

            if (!_isSleeping)
            {
                AdvanceMinute();
            }
        }
    }

    /// <summary>
    /// Rolls minutes into hours and hours into days. From day 4 at 23:59, one call gives day 5 at
    /// 00:00 and raises the minute, hour and day events in that order.
    /// </summary>
    private void AdvanceMinute()
    {
        TotalElapsedMinutes++;
        
        currentMinute++;
        bool hourChanged = false;
        bool dayChanged = false;

        if (currentMinute >= 60)
        {
            currentMinute -= 60;
            currentHour++;
            hourChanged = true;

            if (currentHour >= 24)
            {
                currentHour -= 24;
                currentDay++;
                dayChanged = true;
            }
        }
        
        OnMinuteChanged?.Invoke(currentHour, currentMinute);
        if (hourChanged) OnHourChanged?.Invoke(currentHour);
        if (dayChanged) OnDayChanged?.Invoke(currentDay);
    }
    
    /// <summary>
    /// Leaves _currentSpeedIndex alone; ResumeTime resets it.
    /// </summary>
    public void PauseTime()
    {
        timeScale = 0f;
        OnSpeedChanged?.Invoke(timeScale);
    }

    public void ResumeTime()
    {
        // Resuming always drops back to normal speed, whatever stage was active before the pause.
        _currentSpeedIndex = 0;
        timeScale = speedStages[0];
        OnSpeedChanged?.Invoke(timeScale);
    }
    
    /// <summary>
    /// currentDay must be set before this call, because TotalElapsedMinutes is recomputed from it.
    /// Example: day 2 at 07:30 gives 2*1440 + 450 = 3330.
    /// </summary>
    public void SetStartingTime(int hour, int minute)
    {
        currentHour = hour;
        currentMinute = minute;
        TotalElapsedMinutes = currentDay * 24 * 60 + hour * 60 + minute;
    }
    
    /// <summary>
    /// Jumps to the wake time in one step, raising only OnSleepStart and OnWakeUp. A wake time at
    /// or before the current time means the next day.
    /// </summary>
    public void SleepUntil(int wakeHour, int wakeMinute = 0)
    {
        _isSleeping = true;
        OnSleepStart?.Invoke();

        int currentTotalMinutes = currentHour * 60 + currentMinute;
        int targetTotalMinutes  = wakeHour * 60 + wakeMinute;
        int minutesUntilWake    = targetTotalMinutes - currentTotalMinutes;
        // Example: 23:00 to 07:00 gives 420 - 1380 = -960, plus 1440 = 480 minutes.
        if (minutesUntilWake <= 0)
            minutesUntilWake += 24 * 60;
        
        TotalElapsedMinutes += minutesUntilWake;

        // Continuing the example: (1380 + 480) / 60 - 23 = 8 hours, then dayDelta = (23 + 8) / 24
        // = 1. From 01:00 to 07:00 it gives 6 hours and dayDelta 0.
        int hourDelta   = (currentHour * 60 + currentMinute + minutesUntilWake) / 60 - currentHour;
        currentMinute   = wakeMinute;
        int dayDelta    = (currentHour + hourDelta) / 24;
        currentHour     = wakeHour;

        if (dayDelta > 0)
            currentDay += dayDelta;

        _isSleeping = false;
        OnWakeUp?.Invoke(currentHour);
    }

    // ── 배속 ──────────────────────────────────────────────────────
    private int _currentSpeedIndex = 0;

    public event Action<float> OnSpeedChanged;
    /// <summary>
    /// The first stage, which ResumeTime restores.
    /// </summary>
    public float NormalTimeScale => speedStages[0];

    /// <summary>
    /// Ignored while paused. With stages {1, 2, 3}, repeated calls go 1 → 2 → 3 → 1.
    /// </summary>
    public void CycleSpeed()
    {
        if (timeScale <= 0f) return; // 일시정지 중엔 무시
        _currentSpeedIndex = (_currentSpeedIndex + 1) % speedStages.Length;
        timeScale = speedStages[_currentSpeedIndex];
        OnSpeedChanged?.Invoke(timeScale);
    }
    
    // NPC별 출근 횟수(근무한 날 수)
    private int GetDaysWorkedWith(NPC npc)
    {
        // Returns 0 for a null NPC or one never worked with.
        if (npc != null && _daysWorkedWith.TryGetValue(npc.npcId, out var n)) return n;
        return 0;
    }
    /// <summary>
    /// Does nothing for a null NPC.
    /// </summary>
    private void IncrementDaysWorkedWith(NPC npc)
    {
        if (npc == null) return;
        _daysWorkedWith[npc.npcId] = GetDaysWorkedWith(npc) + 1;
    }
    
    public event Action<string> OnWakeMessage;
    public event Action<string> OnSleepMessage;

    /// <summary>
    /// Picks the template whose dayNumber equals the days already worked plus one, so the first day
    /// with an NPC uses dayNumber 1. If no such template exists, it picks a random one from the
    /// pool.
    /// </summary>
    private DayScheduleTemplate PickTemplateForToday(NPC npc, DayScheduleTemplate excludeForFallback = null)
    {
        if (npc == null) return null;
        // NPC의 날짜별 템플릿 풀을 찾는다. 없으면 스케줄 준비 불가.
        if (!_dayTemplatesByNpc.TryGetValue(npc.npcId, out List<DayScheduleTemplate> pool) || pool.Count == 0)
            return null;

        // 오늘이 이 NPC의 몇 번째 근무일인지.
        int dayIndex = GetDaysWorkedWith(npc) + 1;

        var matched = pool.Find(t => t.dayNumber == dayIndex);
        if (matched != null)
            return matched;

        // 해당 날짜 템플릿이 없으면 (NPC가 푼 마지막 날 이후 혹은 데이터 누락) 랜덤으로 대체한다.
        Debug.LogWarning($"[GameManager] '{npc.npcId}'의 {dayIndex}일차 스케줄을 찾지 못해 랜덤 템플릿으로 대체합니다.");
        var candidates = pool;
        // The excluded template is skipped only when the pool has more than one entry; with a
        // single template it can repeat.
        if (excludeForFallback != null && pool.Count > 1)
            candidates = pool.Where(t => t.templateId != excludeForFallback.templateId).ToList();
        return candidates[UnityEngine.Random.Range(0, candidates.Count)];
    }

    /// <summary>
    /// int Random.Range excludes its maximum, so times fall in [start, end). Example: a wake range
    /// of 6:30–7:30 gives 390–449, so 412 becomes 6:52. Hours wrap with % 24, so a range written
    /// past midnight comes out in the next day's early hours.
    /// </summary>
    private ScheduledDay? RollDay(NPC npc, DayScheduleTemplate excludeForFallback = null)
    {
        var template = PickTemplateForToday(npc, excludeForFallback);
        if (template == null) return null;

        int wakeTotal = UnityEngine.Random.Range(
            template.wakeStartHour * 60 + template.wakeStartMinute,
            template.wakeEndHour * 60 + template.wakeEndMinute);

        int sleepTotal = UnityEngine.Random.Range(
            template.sleepStartHour * 60 + template.sleepStartMinute,
            template.sleepEndHour * 60 + template.sleepEndMinute);

        return new ScheduledDay
        {
            template    = template,
            wakeHour    = (wakeTotal / 60) % 24,
            wakeMinute  = wakeTotal % 60,
            sleepHour   = (sleepTotal / 60) % 24,
            sleepMinute = sleepTotal % 60,
        };
    }
    
    /// <summary>
    /// Triggers are absolute minutes, dayOffset plus minute-of-day. Example: day 1 with wake 7:00
    /// and sleep 1:00 gives sleepTotal 60 + 1440 = 1500 and a sleep trigger of 1440 + 1500 = 2940.
    /// </summary>
    private void BuildDayEvents(ScheduledDay day, int dayIndex)
    {
        _todayEvents.Clear();
        int dayOffset = dayIndex * 24 * 60;
        int wakeTotal  = day.wakeHour  * 60 + day.wakeMinute;
        int sleepTotal = day.sleepHour * 60 + day.sleepMinute;
        if (sleepTotal <= wakeTotal) sleepTotal += 24 * 60;  // 자정을 넘겨 자는 날

        var events = new List<ScheduledEvent>();

        // 재우기 옵션
        var sleepEvent = new ScheduledEvent
        {
            type = ScheduleEventType.Sleep,
            triggerTotalMinutes = dayOffset + sleepTotal,
            place = PlaceDatabase.Instance.GetPlaceById(day.template.sleepPlaceId),
        };
        events.Add(sleepEvent);

        // 일하기, 주기 옵션
        foreach (var taskEvent in day.template.tasks)
        {
            // The window is clamped to [wake, sleep). Example: a task written as 6:00–9:00 on a
            // 7:00 wake can only fire from 7:00 to 8:59.
            int windowStart = Mathf.Max(taskEvent.startHour * 60 + taskEvent.startMinute, wakeTotal);
            int windowEnd   = Mathf.Min(taskEvent.endHour   * 60 + taskEvent.endMinute, sleepTotal);

            if (windowStart >= windowEnd) continue;  // 기상~취침 사이에 남는 구간이 없으면 소멸

            int randomMinute = UnityEngine.Random.Range(windowStart, windowEnd);

            events.Add(new ScheduledEvent
            {
                type                = taskEvent.eventType,
                triggerTotalMinutes = dayOffset + randomMinute,
                taskId              = taskEvent.taskId,
                npcId               = day.template.npcId,
                place               = PlaceDatabase.Instance.GetPlaceById(taskEvent.placeId),
            });
        }
        // Sorting is required because CheckTodayEvents only looks at the queue head; an early
        // event behind a later one would be held back. Events with equal trigger times have no
        // guaranteed order.
        events.Sort((a, b) => a.triggerTotalMinutes.CompareTo(b.triggerTotalMinutes));
        foreach (var ev in events)
            _todayEvents.Enqueue(ev);

        // Counts the day for currentNpc, which the next template pick and the first-time
        // starting-items check both read.
        IncrementDaysWorkedWith(currentNpc);
    }
    
    /// <summary>
    /// Loops, so every event already due fires in the same tick. Deliveries always spawn, while
    /// requests are deferred while anything is in progress.
    /// </summary>
    private void CheckTodayEvents(int hour, int minute)
    {
        while (_todayEvents.Count > 0 && TotalElapsedMinutes >= _todayEvents.Peek().triggerTotalMinutes)
        {
            var next = _todayEvents.Dequeue();

            if (next.type == ScheduleEventType.Sleep)
            {
                // Pausing stops further ticks, so no later events fire while the sleep message is
                // shown.
                PauseTime();
                OnSleepMessage?.Invoke(_activeDay?.template.sleepMessage);
                StartCoroutine(ProceedToSleepAfterDelay());
            }
            else if (next.type == ScheduleEventType.NPCRequest || next.type == ScheduleEventType.NPCGive)
            {
                if (next.type == ScheduleEventType.NPCGive)
                {
                    // NPCGive는 진행 중인 과제와 관계없이 바로 새로 스폰한다.
                    SpawnGiveTask(next.taskId, next.place);
                }
                else if (!IsTaskInProgress)
                {
                    SpawnTodoTask(next.taskId, next.place);
                }
                else
                {
                    _waitingTaskEvents.Enqueue(next);
                }
            }
        }
    }
    
    /// <summary>
    /// WaitForSeconds follows Unity's Time.timeScale, not this class's timeScale, so the pause does
    /// not stall it. Tasks are failed first, so their items are collected from the held item before
    /// ForceStoreCarriedItemsBeforeNpcSwitch moves it into slots, and the save then includes the
    /// trust loss.
    /// </summary>
    private IEnumerator ProceedToSleepAfterDelay()
    {
        yield return new WaitForSeconds(sleepMessageDisplaySeconds);
        FailAllActiveTasks();
        _waitingTaskEvents.Clear();
        _pendingPlaceChange = null;
        ForceStoreCarriedItemsBeforeNpcSwitch();
        SaveManager.Save();
        OnDayEndNeedsNpcChoice?.Invoke(GenerateNpcChoices());
    }

    private void EnterSleep()
    {
        int wakeHour = _pendingDay?.wakeHour ?? 7;
        int wakeMinute = _pendingDay?.wakeMinute ?? 0;
        SleepUntil(wakeHour, wakeMinute);
    }
    
    /// <summary>
    /// Deliveries still unfinished after the night fail with a trust loss before the new day
    /// starts. Without a pending day, nothing new is scheduled.
    /// </summary>
    private void HandleWakeUp(int wakeHour)
    {
        foreach (var task in _activeGiveTasks)
        {
            if (!task.IsAllGiven && !task.isFailed)
            {
                StopTaskAlert(task);
                AudioManager.Instance.PlayFailSFX();
                task.isFailed = true;
                OnGiveTaskFail?.Invoke(task);
                ApplyTrustChange(-trustLossOnFail);
            }
        }
        _activeGiveTasks.RemoveAll(task => task.isFailed);

        if (_pendingDay == null) return;

        _activeDay = _pendingDay;
        _pendingDay = null;
        currentPlace = PlaceDatabase.Instance.GetPlaceById(_activeDay.Value.template.wakePlaceId);

        // currentDay has already been advanced by SleepUntil, so the triggers land on the new day.
        BuildDayEvents(_activeDay.Value, currentDay);
        ScheduleNextPlaceReveal();
        OnWakeMessage?.Invoke(_activeDay.Value.template.wakeMessage);
    }
    
    /// <summary>
    /// Builds the request from the first template task with this id. Unknown item ids are logged
    /// and skipped, so the request keeps only the items that resolve.
    /// </summary>
    private void SpawnTodoTask(string taskId, Place place)
    {
        var template = _activeDay?.template.tasks.Find(t => t.taskId == taskId);
        if (template == null) return;
        var task = new TodoTask
        {
            taskId = template.taskId,
            npcId = _activeDay!.Value.template.npcId,
            requiredItems = new Dictionary<Item, ItemRequirement>(),
            place = place,
            message = template.message,
            timeLimitMinutes = template.timeLimitMinutes,
        };
        foreach (var (itemId, amount) in template.itemRequirements)
        {
            var item = ItemDatabase.Instance.GetItemById(itemId);
            if (item == null)
            {
                Debug.LogError($"[SpawnTodoTask] ItemDatabase에서 '{itemId}'를 찾을 수 없습니다. (TaskId: {template.taskId})");
                continue;
            }
            task.requiredItems[item] = new ItemRequirement(amount, 0);
        }
        todoTaskQueue.Add(task);
        activeTasks.Add(task);
        OnTaskSpawned?.Invoke(task);
        SubmitItemsFromEntrance();  // 아이템을 입구에 놓은 채 기다리지 않도록 즉시 확인
    }
    
    /// <summary>
    /// Requests deferred because a task was in progress, first in first out;
    /// ProceedToSleepAfterDelay clears them at day end.
    /// </summary>
    private Queue<ScheduledEvent> _waitingTaskEvents = new Queue<ScheduledEvent>();

    /// <summary>
    /// Spawns at most one waiting event per call, and only when nothing is in progress.
    /// </summary>
    private void TrySpawnNextWaitingTask()
    {
        if (IsTaskInProgress) return;
        if (_waitingTaskEvents.Count == 0) return;

        var next = _waitingTaskEvents.Dequeue();

        if (next.type == ScheduleEventType.NPCRequest)
            SpawnTodoTask(next.taskId, next.place);
        else if (next.type == ScheduleEventType.NPCGive)
            SpawnGiveTask(next.taskId, next.place);
    }

    /// <summary>
    /// Each item entry is queued for the entrance, and the first one appears at once if the
    /// entrance is free.
    /// </summary>
    private void SpawnGiveTask(string taskId, Place place)
    {
        var template = _activeDay?.template.tasks.Find(t => t.taskId == taskId);
        if (template == null) return;
       
        var items = new List<GiveItemEntry>();
        foreach (var (itemId, amount) in template.itemRequirements)
        {
            var item = ItemDatabase.Instance.GetItemById(itemId);
            items.Add(new GiveItemEntry { item = item, amount = amount });
        }

        var task = new GiveTask
        {
            taskId           = template.taskId,
            npcId            = _activeDay!.Value.template.npcId,
            place            = place,
            message          = template.message,
            itemsToGive      = items,
            currentIndex     = 0,
            timeLimitMinutes = template.timeLimitMinutes,
        };
        
        _activeGiveTasks.Add(task);
        OnGiveTaskSpawned?.Invoke(task);

        foreach (var entry in items)
        {
            _entranceQueue.Enqueue((task, entry));
        }
        TryShowNextEntranceItem();
    }
    
    /// <summary>
    /// Shows the next delivery item only when no delivery item is pending, the entrance is empty
    /// and the queue has entries.
    /// </summary>
    private void TryShowNextEntranceItem()
    {
        if (_currentEntranceDelivery != null) return;
        
        // 입구에 아이템이 아직 있으면 대기.
        if (itemInEntrance.item != null && itemInEntrance.num > 0) return;
        
        if (_entranceQueue.Count == 0) return;

        var next = _entranceQueue.Dequeue();
        _currentEntranceDelivery = next;

        itemInEntrance.item = next.entry.item;
        itemInEntrance.num  = next.entry.amount;

        OnGiveItemPlaced?.Invoke(next.entry.item, next.entry.amount);
    }
    
    /// <summary>
    /// Counts the shown delivery item as handed over. On a delivery's last item it scores and
    /// removes the delivery unless it already failed. ResolveAfterTaskEnd runs after every handed
    /// item, not only after the last one.
    /// </summary>
    public void NotifyEntranceItemTaken()
    {
        if (_currentEntranceDelivery != null)
        {
            var (task, _) = _currentEntranceDelivery.Value;
            _currentEntranceDelivery = null;

            task.currentIndex++;

            // A delivery that failed earlier is still removed here, but it gives no score.
            if (task.IsAllGiven)
            {
                StopTaskAlert(task);
                if (!task.isFailed)
                {
                    AudioManager.Instance.PlaySuccessSFX();
                    int score = task.CalculateScore(100);
                    ApplyTrustChange(score);
                    OnGiveTaskSuccess?.Invoke(task, score);
                }
                _activeGiveTasks.Remove(task);
            }
            
            ResolveAfterTaskEnd();
        }
        TryShowNextEntranceItem();
    }

    private void ResolveAfterTaskEnd()
    {
        ScheduleNextPlaceReveal();
        TrySpawnNextWaitingTask();
    }

    /// <summary>
    /// Iterates backwards so that RemoveAt does not skip the next task. Completion is checked
    /// before the time limit, so a request finished on its last minute counts as a success. A limit
    /// of 30 fails on the 30th tick, counting the tick of its spawn.
    /// </summary>
    private void CheckActiveTaskTimers(int hour, int minute)
    {
        bool placeMightChange = false;

        for (int i = activeTasks.Count - 1; i >= 0; i--)
        {
            var task = activeTasks[i];
            task.elapsedMinutes++;

            if (task.IsAllComplete())
            {
                StopTaskAlert(task);
                AudioManager.Instance.PlaySuccessSFX();
                int score = task.CalculateScore(100);
                todoTaskQueue.Remove(task);
                activeTasks.RemoveAt(i);
                ApplyTrustChange(score);
                OnTaskSuccess?.Invoke(task, score);
                placeMightChange = true;
            }
            else if (task.elapsedMinutes >= task.timeLimitMinutes)
            {
                StopTaskAlert(task);
                AudioManager.Instance.PlayFailSFX();
                task.isFailed = true;
                todoTaskQueue.Remove(task);
                activeTasks.RemoveAt(i);
                ForceCollectRequiredItemsOnFail(task);
                ApplyTrustChange(-trustLossOnFail);
                OnTaskFail?.Invoke(task);
                placeMightChange = true;
            }
            else
            {
                TryStartDeadlineAlert(task, task.RemainingMinutes);
            }
        }

        if (placeMightChange) ScheduleNextPlaceReveal();
        TrySpawnNextWaitingTask(); // 마지막으로 실행, 대기 중인 다음 과제가 있으면 실패한 이전 과제를 다 정리한 다음에 스폰
    }

    /// <summary>
    /// Targets the oldest waiting event, otherwise the next queued task event; sleep events never
    /// trigger a reveal. A new target replaces any earlier pending change.
    /// </summary>
    private void ScheduleNextPlaceReveal()
    {
        Place nextPlace = null;
        int nextTriggerMinutes = -1;

        // 대기 중인 과제 이벤트가 있으면 가장 먼저 온 것을 예고
        if (_waitingTaskEvents.Count > 0)
        {
            nextPlace = _waitingTaskEvents.Peek().place;
            nextTriggerMinutes = _waitingTaskEvents.Peek().triggerTotalMinutes;
        }
        else if (_todayEvents.Count > 0)
        {
            var next = _todayEvents.Peek();
            if (next.type == ScheduleEventType.NPCRequest || next.type == ScheduleEventType.NPCGive)
            {
                nextPlace = next.place;
                nextTriggerMinutes = next.triggerTotalMinutes;
            }
        }

        if (nextPlace == null) return;
        if (nextPlace == currentPlace) return; // 이미 그 장소에 있음

        // 이벤트 발동 시각(TotalElapsedMinutes 기준) 직전~그 시각 사이 임의 시각
        int currentTotal = TotalElapsedMinutes;
        // Random.Range with +1 makes the trigger minute itself possible. Example: now 500 and
        // trigger 520 gives a reveal at 500–520. A waiting event's trigger is already past, so it
        // reveals at the current minute.
        int revealMinute = nextTriggerMinutes <= currentTotal
            ? currentTotal
            : UnityEngine.Random.Range(currentTotal, nextTriggerMinutes + 1);

        _pendingPlaceChange = new PendingPlaceChange
        {
            revealMinute = revealMinute,
            place = nextPlace,
        };
    }

    private void CheckPendingPlaceChange(int hour, int minute)
    {
        if (_pendingPlaceChange == null) return;
        if (TotalElapsedMinutes < _pendingPlaceChange.Value.revealMinute) return;

        currentPlace = _pendingPlaceChange.Value.place;
        _pendingPlaceChange = null;
        OnPlaceChanged?.Invoke(currentPlace);
    }
    
    /// <summary>
    /// Fails only requests; deliveries are failed in HandleWakeUp. A request that is already
    /// complete stays in the list for CheckActiveTaskTimers to credit after time resumes.
    /// </summary>
    private void FailAllActiveTasks()
    {
        for (int i = activeTasks.Count - 1; i >= 0; i--)
        {
            var task = activeTasks[i];
            if (!task.IsAllComplete())
            {
                StopTaskAlert(task);
                AudioManager.Instance.PlayFailSFX();
                task.isFailed = true;
                todoTaskQueue.Remove(task);
                activeTasks.RemoveAt(i);
                ForceCollectRequiredItemsOnFail(task);
                ApplyTrustChange(-trustLossOnFail);
                OnTaskFail?.Invoke(task);
            }
        }
    }

    /// <summary>
    /// Failed deliveries are skipped in the loop and removed after it, because the list cannot
    /// change inside foreach.
    /// </summary>
    private void CheckActiveGiveTaskTimer(int hour, int minute)
    {
        foreach (var task in _activeGiveTasks)
        {
            if (task.isFailed) continue;
            
            task.elapsedMinutes++;

            if (task.elapsedMinutes >= task.timeLimitMinutes)
            {
                StopTaskAlert(task);
                AudioManager.Instance.PlayFailSFX();
                task.isFailed = true;
                OnGiveTaskFail?.Invoke(task);
                ApplyTrustChange(-trustLossOnFail);
            }
            else
            {
                int remainingMinutes = task.timeLimitMinutes - task.elapsedMinutes;
                TryStartDeadlineAlert(task, remainingMinutes);
            }
        }
        // 실패한 배달은 진행 중인 과제에서 빼고, 대기 중인 요청을 스폰
        if (_activeGiveTasks.RemoveAll(task => task.isFailed) > 0)
            ResolveAfterTaskEnd();
    }
    
    /// <summary>
    /// With the tiers above, 149 maps to the 60 tier and 150 to the 150 tier; any value below 60
    /// maps to the first tier.
    /// </summary>
    public TrustTier GetTrustTier(int trustValue)
    {
        TrustTier current = TrustTiers[0];
        foreach (var tier in TrustTiers)
        {
            if (trustValue < tier.minTrust)
                break;
            current = tier;
        }
        return current;
    }
    
    /// <summary>
    /// A loss is subtracted directly and floored at 0. A gain is treated as a score out of 100 and
    /// scaled: with trustGainMax 10, a score of 73 gives 7.3, rounded to +7. The events fire even
    /// when the value does not change.
    /// </summary>
    private void ApplyTrustChange(int delta)
    {
        if (delta < 0)
        {
            trust = Mathf.Max(trust + delta, 0);
        }
        else
        {
            // 보상 100을 기준으로 trustGainMax 비율로 정규화
            int gain = Mathf.RoundToInt((delta / 100f) * trustGainMax);
            trust += gain;
        }

        OnTrustChanged?.Invoke(trust);

        var newTier = GetTrustTier(trust);
        if (!newTier.Equals(_currentTier))
        {
            _currentTier = newTier;
            OnTierChanged?.Invoke(newTier);
        }
    }
    
    /// <summary>
    /// Loads the value unscaled, clamped at 0, and announces the tier only if it changed.
    /// </summary>
    public void SetTrustFromSave(int value)
    {
        trust = Mathf.Max(value, 0);
        OnTrustChanged?.Invoke(trust);
        var tier = GetTrustTier(trust);
        if (!tier.Equals(_currentTier))
        {
            _currentTier = tier;
            OnTierChanged?.Invoke(tier);
        }
    }
    
    private void ApplyNpcStartingItemsIfFirstTime(NPC npc)
    {
        // Only before the first built day with this NPC; BuildDayEvents increments the count on
        // the NPC's first day.
        if (npc == null || GetDaysWorkedWith(npc) != 0) return;
        SlotManager.Instance.PlaceRandomStartingItems(npc.startingItems);
    }
    
    /// <summary>
    /// Weighted picks without replacement, with weights recomputed over the remaining pool each
    /// round. chosenIndex starts at the last entry in case float rounding leaves roll just above
    /// the final cumulative sum.
    /// </summary>
    public List<NPC> GenerateNpcChoices()
    {
        var pool = new List<NPC>(NPCDatabase.Instance.allNPCs);
        pool.Remove(currentNpc);

        var result = new List<NPC>();

        for (int i = 0; i < npcChoiceCount && pool.Count > 0; i++)
        {
            var weights = new List<float>();
            float totalWeight = 0f;
            foreach (var npc in pool)
            {
                float w = ComputeNpcWeight(npc);
                weights.Add(w);
                totalWeight += w;
            }

            float roll = UnityEngine.Random.Range(0f, totalWeight);
            float cumulative = 0f;
            int chosenIndex = pool.Count - 1;
            for (int j = 0; j < pool.Count; j++)
            {
                cumulative += weights[j];
                if (roll <= cumulative) { chosenIndex = j; break; }
            }

            result.Add(pool[chosenIndex]);
            pool.RemoveAt(chosenIndex);
        }

        return result;
    }

    /// <summary>
    /// Peaks at 1 when trust equals requiredTrust. Example: with trust 50, required 60 gives 1/11 ≈
    /// 0.091, times 0.3 ≈ 0.027, while required 40 stays at 1/11.
    /// </summary>
    private float ComputeNpcWeight(NPC npc)
    {
        float difference = Mathf.Abs(trust - npc.requiredTrust);
        float weight = 1f / (1f + difference);
        if (npc.requiredTrust > trust)
            weight *= lockedNpcWeightMultiplier;
        return weight;
    }

    /// <summary>
    /// Switching NPCs saves the old layout, clears the slots, and then either places starting items
    /// for a new NPC or restores the saved layout. Picking the same NPC leaves the slots untouched.
    /// </summary>
    public void ConfirmNpcChoice(NPC chosenNpc)
    {
        // 다른 NPC로 바꾸는 경우 이전 NPC의 배치를 저장해 둔다.
        if (currentNpc != null && currentNpc != chosenNpc)
            SlotManager.Instance.SaveLayoutForNpc(currentNpc.npcId);

        if (currentNpc != chosenNpc)
        {
            SlotManager.Instance.ClearAllSlots();
            currentNpc = chosenNpc;
            
            if (GetDaysWorkedWith(chosenNpc) == 0)
                ApplyNpcStartingItemsIfFirstTime(chosenNpc);
            else
                SlotManager.Instance.LoadLayoutForNpc(chosenNpc.npcId);
        }

        ResumeTime();

        if (_isColdStart)
        {
            _isColdStart = false;
            _activeDay = RollDay(currentNpc);
            if (_activeDay != null)
            {
                SetStartingTime(_activeDay.Value.wakeHour, _activeDay.Value.wakeMinute);
                currentPlace = PlaceDatabase.Instance.GetPlaceById(_activeDay.Value.template.wakePlaceId);
                BuildDayEvents(_activeDay.Value, currentDay);
                ScheduleNextPlaceReveal();
                OnWakeMessage?.Invoke(_activeDay.Value.template.wakeMessage);
            }
        }
        else
        {
            // Today's template is excluded only from the random fallback, not from the day-number
            // match.
            _pendingDay = RollDay(currentNpc, _activeDay?.template);
            EnterSleep();
        }
    }
    
    /// <summary>
    /// Moves the held item, the entrance contents and every queued delivery entry into the slots
    /// nearest the held item's position, or the world origin without one. Clearing
    /// _currentEntranceDelivery detaches the shown delivery so the next day starts with an empty
    /// entrance pipeline.
    /// </summary>
    private void ForceStoreCarriedItemsBeforeNpcSwitch()
    {
        Vector3 dropPos = pickedItem != null
            ? pickedItem.transform.position
            : Vector3.zero;

        // 들고 있던 아이템 보관
        if (isPicking && pickedItem?.item != null && pickedItem.num > 0)
        {
            bool stored = SlotManager.Instance.TryPlaceItemInNearestSlot(
                pickedItem.item, pickedItem.num, dropPos);

            if (stored)
            {
                pickedItem.item = null;
                pickedItem.num  = 0;
                pickedItem.Hide();
                isPicking = false;
            }
            else
            {
                Debug.LogWarning("[GameManager] 슬롯 공간이 부족해 들고 있던 아이템을 보관하지 못했습니다.");
            }
        }

        // 입구에 놓인 아이템 보관
        if (itemInEntrance.item != null && itemInEntrance.num > 0)
        {
            bool stored = SlotManager.Instance.TryPlaceItemInNearestSlot(
                itemInEntrance.item, itemInEntrance.num, dropPos);

            if (stored)
            {
                itemInEntrance.item = null;
                itemInEntrance.num  = 0;
                OnEntranceContentsChanged?.Invoke();
            }
        }

        // 대기 중인 배달 아이템 보관
        while (_entranceQueue.Count > 0)
        {
            var (_, entry) = _entranceQueue.Dequeue();
            SlotManager.Instance.TryPlaceItemInNearestSlot(entry.item, entry.amount, dropPos);
        }
        _currentEntranceDelivery = null;
    }
    
    public event Action OnEntranceContentsChanged;

    private Coroutine _submitDelayCoroutine;
    
    public void NotifyItemPlacedInEntrance()
    {
        // 아이템을 한 번에 여러 개 옮길 때 프레임마다 코루틴이 스택되고 쌓인 코루틴이 일제히 만료되는 spike를 방지해야 함
        if (_submitDelayCoroutine != null)
            StopCoroutine(_submitDelayCoroutine);

        _submitDelayCoroutine = StartCoroutine(SubmitAfterDelay());
    }

    /// <summary>
    /// Clears the handle after submitting so the next placement starts a fresh wait.
    /// </summary>
    private IEnumerator SubmitAfterDelay()
    {
        yield return new WaitForSeconds(itemSubmitDelaySeconds);
        SubmitItemsFromEntrance();
        _submitDelayCoroutine = null;
    }

    /// <summary>
    /// Walks active requests in spawn order, giving each as much as it still needs. Example: 5
    /// items with request A needing 3 and B needing 4 gives A 3 and B 2, leaving the entrance
    /// empty. Emptying the entrance also counts any shown delivery item as handed over.
    /// </summary>
    private void SubmitItemsFromEntrance()
    {
        if (itemInEntrance.item == null || itemInEntrance.num <= 0) return;
        
        TodoTask completedTask = null;

        foreach (var task in activeTasks)
        {
            if (task.isFailed) continue;
            if (task.requiredItems.TryGetValue(itemInEntrance.item, out var req) && !req.IsComplete)
            {
                int needed = req.requiredAmount - req.submittedAmount;
                int toSubmit = Mathf.Min(needed, itemInEntrance.num);
                req.Submit(toSubmit);
                itemInEntrance.num -= toSubmit;

                if (task.IsAllComplete()) completedTask = task;
                
                if (itemInEntrance.num <= 0)
                {
                    itemInEntrance.item = null;
                    break;
                }
            }
        }

        OnEntranceContentsChanged?.Invoke();
        
        // 입구가 비워졌으면 배달 아이템은 받은 것으로 치고 대기 중인 다음 배달 아이템을 바로 보여준다
        if (itemInEntrance.item == null)
        {
            NotifyEntranceItemTaken();
        }

        if (completedTask != null)
        {
            StopTaskAlert(completedTask);
            AudioManager.Instance.PlaySuccessSFX();
            int score = completedTask.CalculateScore(100);
            todoTaskQueue.Remove(completedTask);
            activeTasks.Remove(completedTask);
            ApplyTrustChange(score);
            OnTaskSuccess?.Invoke(completedTask, score);
            ScheduleNextPlaceReveal();
            TrySpawnNextWaitingTask();  // 과제 완료 → 다음 대기 과제 스폰
        }
    }
    
    /// <summary>
    /// Takes each missing amount from the held item first, then from the entrance, then from slots.
    /// The entrance is skipped while a delivery item is pending there.
    /// </summary>
    private void ForceCollectRequiredItemsOnFail(TodoTask task)
    {
        foreach (var kvp in task.requiredItems)
        {
            Item item = kvp.Key;
            var req = kvp.Value;
            int needed = req.requiredAmount - req.submittedAmount;
            if (needed <= 0) continue;

            if (isPicking && pickedItem?.item == item && pickedItem.num > 0)
            {
                int taken = Mathf.Min(pickedItem.num, needed);
                pickedItem.num -= taken;
                needed -= taken;
                if (pickedItem.num <= 0)
                {
                    pickedItem.item = null;
                    pickedItem.Hide();
                    isPicking = false;
                }
                else
                {
                    pickedItem.SetNum();
                }
            }

            if (needed <= 0) continue;

            if (itemInEntrance.item == item && itemInEntrance.num > 0 && _currentEntranceDelivery == null)  // 받지 않은 배달 아이템은 회수하지 않음
            {
                int taken = Mathf.Min(itemInEntrance.num, needed);
                itemInEntrance.num -= taken;
                needed -= taken;
                if (itemInEntrance.num <= 0) itemInEntrance.item = null;
                OnEntranceContentsChanged?.Invoke();
            }

            if (needed <= 0) continue;

            int removed = SlotManager.Instance.RemoveItemFromNearestSlots(item, needed);
            needed -= removed;
            if (needed > 0)
            {
                Debug.LogWarning(
                    $"[GameManager] '{item.itemName}' 재고가 부족해 실패한 요청의 나머지를 전부 회수하지 못했습니다. (부족분: {needed})");
            }
        }
    }
    
    /// <summary>
    /// Holds both requests and deliveries, hence the object element type.
    /// </summary>
    HashSet<object> _alertingTasks = new HashSet<object>();

    void TryStartDeadlineAlert(object task, int remainingMinutes)
    {
        if (_alertingTasks.Contains(task)) return;
        // Remaining game minutes divided by timeScale gives about the real seconds left; the beep
        // starts at 5 or fewer. Example: 8 minutes at speed 2 gives 4 and beeps, while at speed 1
        // it gives 8 and does not. The 0.01 floor keeps a paused clock from alerting.
        if (remainingMinutes  / Mathf.Max(timeScale, 0.01f) > 5f) return;
        _alertingTasks.Add(task);
        AudioManager.Instance.PlayAlertBeep();
    }

    void StopTaskAlert(object task)
    {
        if (!_alertingTasks.Remove(task)) return;
        // The shared beep stops only when the last alerting task is cleared.
        if (_alertingTasks.Count == 0) AudioManager.Instance.StopAlertBeep();
    }

    /// <summary>
    /// 저장 시스템에서 NPC별 근무일수 전체를 가져옴
    /// </summary>
    /// <returns>NPC ID를 키로, 근무일수를 값으로 하는 딕셔너리</returns>
    public Dictionary<string, int> GetAllDaysWorkedWith()
    {
        // Returns the live dictionary, so changes by the caller affect this class.
        return _daysWorkedWith;
    }

    /// <summary>
    /// 저장된 데이터로 근무일수 딕셔너리를 복원 (로드 시 사용)
    /// </summary>
    /// <param name="data">복원할 NPC ID ↔ 근무일 수 매핑</param>
    public void LoadDaysWorkedWith(Dictionary<string, int> data)
    {
        // Replaces the reference with the passed dictionary; later increments write into that
        // object.
        _daysWorkedWith = data;
    }
}
