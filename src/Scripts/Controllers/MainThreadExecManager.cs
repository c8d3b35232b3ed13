/*
 * Runs queued actions from Update on a persistent singleton, draining the whole queue each frame.
 * Actions enqueued during the drain run in the same frame because the loop rechecks Count.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

public class MainThreadExecManager : MonoBehaviour {
    Queue<Action> ExecuteOnMainThread = new Queue<Action>();

    public static MainThreadExecManager Instance { get; private set; }

    protected virtual void Awake() {
        if (Instance == null) {
            Instance = this;
            DontDestroyOnLoad(this.gameObject);
        } else {
            Destroy(this.gameObject);
            return;
        }
    }

    protected virtual void OnDestroy() {
        // A destroyed duplicate leaves the live Instance in place.
        if (Instance == this) {
            Instance = null;
        }
    }

    public void Exec(Action action) {
        ExecuteOnMainThread.Enqueue(action);
    }

    // Update is called once per frame
    void Update() {
        while (ExecuteOnMainThread.Count > 0) {
            ExecuteOnMainThread.Dequeue().Invoke();
        }
    }
}
