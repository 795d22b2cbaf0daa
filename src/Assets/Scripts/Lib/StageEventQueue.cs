/*
 * Builds and drives the event pipeline for one stage. The constructor flattens wave data into one
 * list of entries, adding an optional boss warning and a clear-judge entry for each wave, and
 * attaches treasure drops. Entries then move through three lists: all holds those not yet
 * activated, current holds activated ones waiting for a trigger, and process holds ones ready to
 * run. Always-invoked entries enter current at construction, and flag-type entries enter after
 * SetFlag is followed by refreshFlagQueue. OnFrame promotes entries to process by position, and
 * ForEachProcessEvents consumes them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StageEventQueue {
    /// <summary>
    /// Entries not yet activated; refreshQueue and refreshFlagQueue remove entries from here as
    /// they move them into current.
    /// </summary>
    List<StageEventEntry> all;
    List<StageEventEntry> current;
    List<StageEventEntry> process;
    /// <summary>
    /// Flag names from SetFlag, drained in arrival order by refreshFlagQueue.
    /// </summary>
    Queue<string> flags;
    StageDataReader reader;
    /// <summary>
    /// Used as a set of the enemy types seen in any wave's entries; only its keys are read, by
    /// GetAllEnemyTypes.
    /// </summary>
    Dictionary<HSDEnemyType, bool> useFlags;
    /// <summary>
    /// Set when any wave entry reports IsTutorial.
    /// </summary>
    public bool RequireTutorial;
    public StageEventQueue(List<FloorWaves.WaveEventData> data, int[] ids, List<ItemBaseInterface> dropItems, bool skipAll, int did) {
        if(data == null) {
            data = new List<FloorWaves.WaveEventData>();
        }
        if(ids == null) {
            ids = new int[0];
        }

        useFlags = new Dictionary<HSDEnemyType, bool>();
        RequireTutorial = false;

        // Ends as the index of the last wave whose IsSafetyWave is false, or -1 when data is empty
        // or every wave has it set.
        int safetyWaveIndex = -1;
        for (int i = 0; i < data.Count; i++) {
            FloorWaves.WaveEventData wed = data[i];
            if(wed.IsSafetyWave) {
                continue;
            }
            safetyWaveIndex = i;
        }

        all = new List<StageEventEntry>();
        StageEventEntry Last = null;

        for (int i = 0; i < data.Count; i++) {
            FloorWaves.WaveEventData wed = data[i];
            // For waves A, B, C: wave 0 gets an empty NOW and NEXT B, wave 1 gets B and C, and
            // wave 2 gets C and an empty NEXT; the first wave always uses an empty NOW.
            string NEXT = ((data.Count - 1) != i) ? data[i + 1].EventId : string.Empty;
            string NOW = (i != 0) ? wed.EventId : string.Empty;

            bool isInsertBossWarning = false;
            // The warning goes before the wave at safetyWaveIndex, or one wave earlier for a
            // Shuren dungeon with more than one wave. With four waves and safetyWaveIndex 3, that
            // is before wave 3 normally and before wave 2 in Shuren; at -1 neither case matches.
            if(DungeonStage.IsShurenDungeon(did) && 1 < data.Count) {
                isInsertBossWarning = (i == safetyWaveIndex - 1);
            } else {
                isInsertBossWarning = (i == safetyWaveIndex);
            }

            if (isInsertBossWarning) {
                // The warning is added only when ids is empty or its first value is 0.
                if( (0 == ids.Length) || (0 == ids[0]) ) {
                    StageEventEntry boss_alert = new StageEventEntry(new FloorWaves.WaveEventEntry(), NOW);
                    boss_alert.instType = StageEventEntry.StageEventInstType.ShowBossWarning;
                    all.Add(boss_alert);
                }
            } 

            int maxSpawnPoint = 0;
            foreach(var we in wed.Entries) {
                StageEventEntry stageEnt = new StageEventEntry(we, NOW);
                if(stageEnt.IsTutorial) {
                    RequireTutorial = true;
                }

                maxSpawnPoint = Mathf.Max(maxSpawnPoint, we.SpawnPoint);
                stageEnt.TryGetSSAXEnemyType((HSDEnemyType et) => {
                    useFlags[et] = true;
                });
                all.Add(stageEnt);
            }

            // Each wave ends with a clear-judge entry. With skipAll it gets spawn point 0 and an
            // empty NOW instead of the wave's highest SpawnPoint and its id.
            if (skipAll) {
                Last = StageEventEntry.CreateClearJudgeForWave(0, string.Empty, NEXT, ids);                
            } else {
                Last = StageEventEntry.CreateClearJudgeForWave(maxSpawnPoint, NOW, NEXT, ids);
            }
            all.Add(Last);
        }

        current = new List<StageEventEntry>();
        process = new List<StageEventEntry>();
        flags = new Queue<string>();

        // Treasure is assigned over the full list, before skipAll trims it.
        SetReservedTreasureFlag(dropItems);

        // With skipAll only the final wave's clear judge survives, because Last holds the one made
        // in the last loop pass.
        if (skipAll) {
            all.RemoveAll((StageEventEntry e) => {
                return e != Last;
            });
        }

        refreshQueue();
    }

    /// <summary>
    /// First gives each entry that has a WorkBlackDrop the grade-3 drop whose SeqIndex equals its
    /// BlackSeqInFloor; a later match overwrites an earlier one. Then it spreads the drops of other
    /// grades at random over eligible entries.
    /// </summary>
    public void SetReservedTreasureFlag(List<ItemBaseInterface> dropItems) {
        if (all == null) {
            return;
        }

        int EntryCount = all.Count;
        if (EntryCount < 1) {
            return;
        }

        foreach (StageEventEntry s in all) {
            if(s.origEnt == null) {
                continue;
            }
            if(s.origEnt.WorkBlackDrop == null) {
                continue;
            }

            foreach(ItemBaseInterface d in dropItems) {
                if(d.BoxGrade != 3) {
                    continue;
                }

                var ee = d as BCEquipEntry;
                if(s.origEnt.WorkBlackDrop.BlackSeqInFloor == ee.SeqIndex ) {
                    s.TreasureItem = d;
                }

            }
        }


        // Drops other than grade 3 are handed out by the random pass, starting from the last one.
        var remains = new List<ItemBaseInterface>();
        dropItems.ForEach((ItemBaseInterface d) => {
            if(d.BoxGrade != 3) {
                remains.Add(d);
            }
        });

        List<int> CanUesIndex = new List<int>();
        int index;
        for (index = 0; index < EntryCount; index++)
        {
            CanUesIndex.Add(index);
        }

        int dropItemListIndex = remains.Count - 1;
        int loopCounter = 1000;
        // Each pass picks a random remaining candidate and removes it, so every entry is tried at
        // most once. The pass stops when drops or candidates run out, or after 1000 iterations.
        // Example: two remaining drops and three eligible entries give two of those entries a
        // treasure, remains[1] first.
        while (0 < loopCounter) {
            --loopCounter;
            if (dropItemListIndex < 0) {
                break;
            }
            if (CanUesIndex.Count == 0) {
                break;
            }
            
            int randomNum = LocalRandom.Instance.Next(CanUesIndex.Count);
            int rndIndex = CanUesIndex[randomNum];
            
            // Only spawner or crate-enemy entries with no BlackDropInfo and no treasure yet can
            // receive a drop.
            if( (!all[rndIndex].IsTypeSpawner) && (!all[rndIndex].IsTypeCrateEnemy) ) {
                CanUesIndex.RemoveAt(randomNum);
                continue;
            }
            
			if (!string.IsNullOrEmpty( all[rndIndex].origEnt.BlackDropInfo ) ) {
                CanUesIndex.RemoveAt(randomNum);
                continue;
            }
            
            if(all[rndIndex].TreasureItem != null) {
                CanUesIndex.RemoveAt(randomNum);
                continue;
			}
            

            all[rndIndex].TreasureItem = remains[dropItemListIndex];
            dropItemListIndex--;
            CanUesIndex.RemoveAt(randomNum);
        }

    }

    /// <summary>
    /// A flag takes effect only on the next refreshFlagQueue call.
    /// </summary>
    public void SetFlag(string str) {
        flags.Enqueue(str);
    }

    public bool HasAnyProcessEvents {
        get {
            return 0 < process.Count;
        }
    }

    public bool HasAnyQueuedFlags {
        get {
            return 0 < flags.Count;
        }
    }

    /// <summary>
    /// Runs proc on each ready entry; entries for which it returns true are removed, and the rest
    /// stay for a later call.
    /// </summary>
    public void ForEachProcessEvents(Predicate<StageEventEntry> proc) {
        process.RemoveAll(proc);
    }

    /// <summary>
    /// Rebuilds all from the reader's list and resets current, process and flags, which drops any
    /// queued flags; useFlags and RequireTutorial are left as they are.
    /// </summary>
    void init(StageDataReader reader) {
        List<StageEventEntry> eventList = reader.eventList;

        // shallow copy: entries are shared
        all = new List<StageEventEntry>(eventList);

        current = new List<StageEventEntry>();
        process = new List<StageEventEntry>();
        flags = new Queue<string>();

        refreshQueue();
    }

    /// <summary>
    /// Moves every always-invoked entry from all into current in one pass.
    /// </summary>
    void refreshQueue() {
        all.RemoveAll((StageEventEntry ent) => {
            if (ent.IsAlwaysInvokedType) {
                current.Add(ent);
                return true;
            }
            return false;
        });
    }

    /// <summary>
    /// Drains the flag queue in order. Each flag moves every flag-type entry whose first argument
    /// matches it into current, stamped with executePosX as its base position; a flag with no
    /// matching entry is discarded.
    /// </summary>
    public void refreshFlagQueue(float executePosX) {
        while (0 < flags.Count) {
            string f = flags.Dequeue();

            all.RemoveAll((StageEventEntry ent) => {
                if (ent.IsFlagType && StageEventEntry.eq(f, ent.EventArgs[0])) {
                    ent.ExecutePosX = executePosX;
                    current.Add(ent);
                    return true;
                }
                return false;
            });
        }
    }

    /// <summary>
    /// Promotes entries from current to process: immediate ones at once, preload-position ones once
    /// their offset plus ExecutePosX is below targetPosition plus preload, and just-position ones
    /// once it is below targetPosition. With offset 100, ExecutePosX 50, target 120 and preload 40,
    /// 150 &lt; 160 fires a preload entry but not a just-position one.
    /// </summary>
    public void OnFrame(float targetPosition, float preload) {
        current.RemoveAll((StageEventEntry ent) => {
            if (ent.IsInvokeImmediate) {
                process.Add(ent);
                return true;
            }

            if (ent.IsPreloadPositionType && ent.GetValueForPosition(0f) + ent.ExecutePosX < targetPosition + preload) {
                process.Add(ent);
                return true;
            }

            if (ent.IsJustPositionType && ent.GetValueForPosition(0f) + ent.ExecutePosX < targetPosition) {
                process.Add(ent);
                return true;
            }

            return false;
        });
    }

    /// <summary>
    /// Returns each enemy type recorded by the constructor once.
    /// </summary>
    public HSDEnemyType[] GetAllEnemyTypes() {
        List<HSDEnemyType> ret = new List<HSDEnemyType>();
        foreach (var et in this.useFlags.Keys) {
            ret.Add(et);
        }
        return ret.ToArray();
    }
}
