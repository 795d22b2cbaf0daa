/*
 * Runs one task through LocalTasks on this component, printing 0 to 99, one number per yield.
 */
using UnityEngine;
using System.Collections;

public class TaskTestScene : LocalMono
{
    private LocalTasks tasks;

    protected override void OnStart()
    {
        base.OnStart();
        this.tasks = new LocalTasks();

        this.tasks.AddTask(taskProcess());

        this.tasks.StartCoRoutine(this);
    }

    private IEnumerator taskProcess()
    {
        for(int i=0; i<100; i++)
        {
            print(i);
            yield return null;
        }
    }
}
