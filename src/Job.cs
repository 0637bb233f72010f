using UnityEngine;
using System.Collections;

/// <summary>
/// Runs a coroutine on an object kept across scenes, so it outlives the object that asked for it;
/// Kill stops it before its next step.
/// </summary>
public class Job
{
    private class JobRunner : MonoBehaviour
    {
    }

    private static JobRunner runner;
    private readonly IEnumerator routine;
    private bool running;

    public Job(IEnumerator routine, bool shouldStart)
    {
        this.routine = routine;
        if (shouldStart)
        {
            if (runner == null)
            {
                GameObject go = new GameObject("Jobs");
                Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<JobRunner>();
            }
            running = true;
            runner.StartCoroutine(Run());
        }
    }

    public void Kill()
    {
        running = false;
    }

    private IEnumerator Run()
    {
        while (running && routine.MoveNext())
        {
            yield return routine.Current;
        }
        running = false;
    }
}
