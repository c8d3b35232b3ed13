using System;

public static class GameEvents
{
  public static event Action LiveEventsEvent;

  public static void OnLiveEventsEvent()
  {
    if (LiveEventsEvent != null) LiveEventsEvent();
  }
}
