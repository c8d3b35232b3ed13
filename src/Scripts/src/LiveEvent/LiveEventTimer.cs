/*
 * Counts live-event play time in steps of one hundredth of a second and shows it as text.
 * updateTimer must be called every frame from outside to advance the count; Update only redraws
 * the text. The tick count is kept in encoded form and decoded for every read or increment.
 */
using UnityEngine;
using UnityEngine.UI;

public class LiveEventTimer : MonoBehaviour
{
    public Text timerText;

    private HealthHandler _playerHealthHandler;

    private const int TIMER_UPDATE_RATE = 100;
    private float _timerUpdateTime;
    private uint _timerFrameCount;

    private void Awake()
    {
        _playerHealthHandler = LevelController.Instance.player.GetComponent<HealthHandler>();
        // The timer object is switched off outside live-event sessions.
        gameObject.SetActive(GameData.Instance.isLiveEventSession());
    }

    private void Start()
    {
        initializeTimer();
    }

    private void Update()
    {
        timerText.text = getTimeString();
    }

    private uint encodeCounter(uint x)
    {
        // decodeCounter undoes this exactly, because the low 16 bits kept here are enough to
        // rebuild and cancel the term mixed into the upper half.
        return x ^ 0xDEADC0DE ^ (((x ^ 0xC0DE) & 0xFFFF) << 16);
    }

    private uint decodeCounter(uint x)
    {
        return x ^ ((x & 0xFFFF) << 16) ^ 0xDEADC0DE;
    }

    private void initializeTimer()
    {
        _timerUpdateTime = 0;
        _timerFrameCount = encodeCounter(0);
    }

    public void updateTimer()
    {
        _timerUpdateTime += Time.deltaTime;
        // Leftover time carries over: a 0.035 s frame adds 3 ticks and keeps 0.005 s for the next
        // frame.
        while (_timerUpdateTime >= 1.0f / TIMER_UPDATE_RATE)
        {
            _timerUpdateTime -= 1.0f / TIMER_UPDATE_RATE;
            _timerFrameCount = encodeCounter(decodeCounter(_timerFrameCount) + 1);
        }
    }

    public float getTime()
    {
        return (float)decodeCounter(_timerFrameCount) / TIMER_UPDATE_RATE;
    }

    public string getTimeString(float time)
    {
        // For example, 3725.5 s gives t 372550, h 1, m 2, s 5 and d 50, shown as 1:02:05.50. Hours
        // appear only when nonzero.
        var t = (int)(time * TIMER_UPDATE_RATE);
        var h = t / (3600 * TIMER_UPDATE_RATE);
        var m = (t % (3600 * TIMER_UPDATE_RATE)) / (60 * TIMER_UPDATE_RATE);
        var s = (t % (60 * TIMER_UPDATE_RATE)) / TIMER_UPDATE_RATE;
        var d = t % TIMER_UPDATE_RATE;
        if (h > 0)
        {
            return string.Format("{0}:{1:00}:{2:00}.{3:00}", h, m, s, d);
        }

        return string.Format("{0:00}:{1:00}.{2:00}", m, s, d);
    }

    public string getTimeString()
    {
        return getTimeString(getTime());
    }
}
