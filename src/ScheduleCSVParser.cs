/*
 * Turns a schedule CSV into per-NPC lists of day templates. Every data row is folded into the
 * template named in its first column. Wake and Sleep rows set that day's wake and sleep fields,
 * while NPCRequest and NPCGive rows append a task. Templates are collected by id first and grouped
 * by their npcId only at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class ScheduleCSVParser
{
    public static Dictionary<string, List<DayScheduleTemplate>> Parse(TextAsset csv)
    {
        // Keyed by day template id, so rows for the same day land on one template wherever they
        // appear in the file.
        var templateMap = new Dictionary<string, DayScheduleTemplate>();  

        var lines = csv.text.Split('\n');

        // Row 0 is the header and is skipped. Trim also strips a trailing carriage return left by
        // CRLF line endings, and blank lines are ignored.
        for (int i = 1; i < lines.Length; i++)
        {
            string line = lines[i].Trim();
            if (string.IsNullOrEmpty(line)) continue;

            // Splitting into at most 12 fields lets the last column, the message, contain commas.
            // The columns are: template id, npc id, event type, task id, start hour, start minute,
            // end hour, end minute, place id, item list, time limit and message.
            string[] col = line.Split(new[] { ',' }, 12);   
            
            string dayTemplateId     = col[0].Trim();
            string npcId             = col[1].Trim();
            // The event type is parsed before any template is made, so an unknown type throws and
            // stops the whole parse.
            ScheduleEventType event_type = ParseEventType(col[2].Trim());

            // Only the first row of a template sets its npcId and dayNumber. Later rows with the
            // same template id but another npc id still join the first NPC's template.
            if (!templateMap.TryGetValue(dayTemplateId, out DayScheduleTemplate dayTemplate))
            {
                dayTemplate = new DayScheduleTemplate
                {
                    templateId = dayTemplateId,
                    npcId      = npcId,
                    dayNumber = ParseDayNumber(dayTemplateId),
                };
                templateMap[dayTemplateId] = dayTemplate;
            }
            
            // int.Parse throws on empty or non-numeric fields, so every row needs numbers in
            // columns 4 to 7.
            int startHour   = int.Parse(col[4]);
            int startMinute = int.Parse(col[5]);
            int endHour     = int.Parse(col[6]);
            int endMinute   = int.Parse(col[7]);
            string placeId  = col[8].Trim();
            
            string message  = col.Length > 11 ? col[11] : "";

            // A later Wake or Sleep row for the same template overwrites the earlier one's fields.
            if (event_type == ScheduleEventType.Wake)
            {
                dayTemplate.wakeStartHour   = startHour;
                dayTemplate.wakeStartMinute = startMinute;
                dayTemplate.wakeEndHour     = endHour;
                dayTemplate.wakeEndMinute   = endMinute;
                dayTemplate.wakePlaceId     = placeId;
                dayTemplate.wakeMessage     = message;
            }
            else if (event_type == ScheduleEventType.Sleep)
            {
                dayTemplate.sleepStartHour   = startHour;
                dayTemplate.sleepStartMinute = startMinute;
                dayTemplate.sleepEndHour     = endHour;
                dayTemplate.sleepEndMinute   = endMinute;
                dayTemplate.sleepPlaceId     = placeId;
                dayTemplate.sleepMessage     = message;
            }
            else if (event_type == ScheduleEventType.NPCRequest || event_type == ScheduleEventType.NPCGive)
            {
                List<(string itemId, int amount)> itemReqs = new();

                // The item list holds id:amount pairs separated by semicolons, so A:2;B:1 gives
                // two entries. Empty pieces from a trailing semicolon or a blank column are
                // skipped, giving an empty list.
                var parts = col[9].Split(';');   
                
                foreach (var part in parts)
                {
                    if (string.IsNullOrEmpty(part)) continue;
                    var kv = part.Split(':');
                    itemReqs.Add((kv[0], int.Parse(kv[1])));
                }
                
                int timeLimit = int.Parse(col[10]);

                dayTemplate.tasks.Add(new TaskEventTemplate
                {
                    taskId           = col[3].Trim(),
                    eventType        = event_type,
                    startHour        = startHour,
                    startMinute      = startMinute,
                    endHour          = endHour,
                    endMinute        = endMinute,
                    placeId          = placeId,
                    itemRequirements = itemReqs,
                    timeLimitMinutes = timeLimit,
                    message          = col.Length > 11 ? col[11] : "",
                });
            }
        }

        // Each NPC's list is not sorted by dayNumber here.
        return templateMap
            .Values
            .GroupBy(t => t.npcId)
            .ToDictionary(g => g.Key, g => g.ToList());
    }

    private static int ParseDayNumber(string dayTemplateId)   // "NPC_1_Day_3" → 3
    {
        var parts = dayTemplateId.Split('_');
        // The id needs at least three underscore-separated parts with a numeric last part. Day3 or
        // NPC_1_Day_x fall back to 1 with a warning.
        if (parts.Length >= 3 && int.TryParse(parts[^1], out int n)) return n;
        
        Debug.LogWarning($"[ScheduleCSVParser] DayTemplateId '{dayTemplateId}'에서 dayNumber를 파싱할 수 없습니다. 1로 대체합니다.");
        return 1;
    }

    /// <summary>
    /// Names must match exactly, including case, and anything else throws.
    /// </summary>
    private static ScheduleEventType ParseEventType(string raw) => raw switch
    {
        "Sleep"      => ScheduleEventType.Sleep,
        "Wake"    => ScheduleEventType.Wake,
        "NPCRequest" => ScheduleEventType.NPCRequest,
        "NPCGive"    => ScheduleEventType.NPCGive,
        _            => throw new Exception($"알 수 없는 EventType: {raw}"),
    };
}
