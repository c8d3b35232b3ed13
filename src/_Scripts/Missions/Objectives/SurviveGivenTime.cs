using System.Collections;
using UnityEngine;

/// <summary>
/// Runs a survival objective: progress is the time since activation as a share of SurviveTime, and
/// the top counter shows whole seconds left. EvacuateEndCallback deactivates the objective and
/// plays a scripted helicopter evacuation. The player is disabled and invulnerable during it, and
/// it ends by calling StandardEndObjectiveCallback.
/// </summary>
public class SurviveGivenTime : Objective {
    [SerializeField] private SurviveGivenTimeSpecificData surviveGivenTimeSpecificData;
    [SerializeField] private AudioSource helicopterAudioSource;

    /// <summary>
    /// Time.time at activation. Progress and the countdown both measure from it.
    /// </summary>
    private float startTimeStamp;

    protected override void objectiveAwake() {
        base.objectiveAwake();
        updateTopCounter();

        ObjectiveActivatedEvent += () => StartCoroutine(scaleTopDescriptionOnObjectiveActive());
    }

    protected override void objectiveStart() {
        base.objectiveStart();
        // The timestamp is taken when the objective is activated, not when it starts.
        ObjectiveActivatedEvent += () => startTimeStamp = Time.time;
    }

    protected override void objectiveUpdate() {
        base.objectiveUpdate();
        MissionController.Instance.TopObjectiveCounter.text = getCounterString();
    }

    /// <summary>
    /// Notifies the mission controller of the status change and the start of evacuation, then runs
    /// the evacuation sequence.
    /// </summary>
    public void EvacuateEndCallback() {
        IsObjectiveActive = false;
        MissionController.Instance.NoticeStatusChanges();
        MissionController.Instance.NoticeEvacuationStarted();

        StartCoroutine(evacuateCoroutine());
    }


    protected override float updateObjectiveProgress() {
        // Clamped so that surviving past SurviveTime still reports 1.
        return Mathf.Clamp((Time.time - startTimeStamp) / surviveGivenTimeSpecificData.SurviveTime, 0, 1);
    }

    protected override void updateTopCounter() {
        MissionController.Instance.TopObjectiveCounter.text = getCounterString();
    }

    protected override void onPlayerDisabled() {
        scaleTopDescriptionOnObjectiveCompletedOrFail();
    }

    protected override void onPlayerEnabled() {
        updateTopCounter();
        StartCoroutine(scaleTopDescriptionOnObjectiveActive());
    }

    #region Utility Methods

    /// <summary>
    /// Timeline from the call: the audio fades in over 2.75 s, and the evacuation animation is
    /// added at 0.75 s. The pitch drops from 1 to 0.85 at 2 s and returns at 5.75 s. The audio
    /// fades out from 7.25 s, and the objective ends at 11.75 s.
    /// </summary>
    private IEnumerator evacuateCoroutine() {
        scaleTopDescriptionOnObjectiveCompletedOrFail();
        playerController.disablePlayer();
        playerHealthHandler.setGodMode(true);

        if(helicopterAudioSource != null) {
            helicopterAudioSource.Play();
            StartCoroutine(CaptureAreaEvacuate.HelicopterAudioFade(true, 2.75f, helicopterAudioSource));
        }
        

        yield return new WaitForSeconds(0.75f);
        LevelController.Instance.player.AddComponent<HelicopterEvacuationAnimationHandler>();
        yield return new WaitForSeconds(1.25f);

        StartCoroutine(CaptureAreaEvacuate.HelicopterPitchFade(1, 0.85f, 2, helicopterAudioSource));
        yield return new WaitForSeconds(3.75f);

        StartCoroutine(CaptureAreaEvacuate.HelicopterPitchFade(0.85f, 1, 2, helicopterAudioSource));
        yield return new WaitForSeconds(1.5f);

        if(helicopterAudioSource!=null) {
            StartCoroutine(CaptureAreaEvacuate.HelicopterAudioFade(false, 4.5f, helicopterAudioSource));
        }
        yield return new WaitForSeconds(4.5f);

        StandardEndObjectiveCallback();
    }

    private string getCounterString() {
        // The int cast truncates: with SurviveTime 60 and 12.7 s elapsed, 47.3 shows as "47s".
        return (int)(startTimeStamp + surviveGivenTimeSpecificData.SurviveTime - Time.time) + "s";
    }

    #endregion
}
