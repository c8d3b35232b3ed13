/*
 * Tile that advertises the next upcoming live event. SetEvent takes, from events that have not
 * started, the first whose weapon requirement is met, or else the last upcoming one, then sets up
 * the tile with horde or boss-fight backgrounds. Each frame it shows a countdown and destroys
 * itself once that event's start time passes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LiveEventsNextEventTileHandler : LiveEventsTileHandler {
  [Header("NextEventTile Elements")]
  public Text StartsInText;
  public Text InfoText;

  private long _nextEventStartTimestamp;
  private string _startsInLocText;

  private void Update() {
    // The countdown uses the remaining time of the soonest-ending active event, which is -1 when
    // none is active.
    long startsIn = LiveEventsController.Instance.getRemainingTimeOfCurrentEvent();

    StartsInText.text = string.Format("{0} {1}", _startsInLocText, Utils.timeInSecondsToDHMS(startsIn));

    if (Utils.getSystemTimestamp() >= _nextEventStartTimestamp) {
      DestroyTile();
    }
  }

  protected override void SetUpTileComponents(bool DoNotCheckLiveEventsCompletionStatus = false) {
    // Any type other than HORDE uses the boss-fight backgrounds and additional render texture
    // index 1.
    if (_liveEvent.eventType == "HORDE") {
      LiveEventsAllBackgroundsHandlerRef = LiveEventsPanelHandlerReference.HordeBackgroundsHandler;
      AdditionalRenderTextureIndexToUse = 0;
    }
    else {
      LiveEventsAllBackgroundsHandlerRef = LiveEventsPanelHandlerReference.BossFightsBackgroundsHandler;
      AdditionalRenderTextureIndexToUse = 1;
    }

    base.SetUpTileComponents(true);

    TypeTitleText.text = Localizer.text("TOMMOROW_IN_EVENTS");
    InfoText.text = Localizer.text(_liveEvent.eventType + "_TOMMOROW_DESCRIPTION");
    _startsInLocText = "<color=orange>" + Localizer.text(_liveEvent.eventType + "_TOMMOROW_STARTS_IN") + "</color>";
  }

  public override void SetEvent(LiveEvent liveEvent, LiveEventsPanelHandler LiveEventsPanelHandlerReferenceToSet) {
    LiveEventsPanelHandlerReference = LiveEventsPanelHandlerReferenceToSet;

    // get the next one to play
    LiveEvent liveEventToSet = null;
    List<LiveEvent> events = LiveEventsController.Instance.getEvents(false);
    long currentTimestamp = Utils.getSystemTimestamp();
    // Events keep list order, so "next" means first in that order, not earliest start.
    for (int i = 0; i < events.Count; i++) {
      if (events[i].startTimestamp > currentTimestamp) {
        liveEventToSet = events[i];
        if (LiveEventsController.Instance.isWeaponRequirementsMet(liveEventToSet)) {
          break;
        }
      }
    }
    _liveEvent = liveEventToSet;
    _nextEventStartTimestamp = liveEventToSet.startTimestamp;
    
    SetUpTileComponents(false);
  }
}
