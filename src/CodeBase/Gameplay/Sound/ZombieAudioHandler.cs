/*
 * Plays the sounds of one zombie. It plays idle sounds on a random timer while the player is out
 * of range and chase or attack sounds while the player is in range. Callers trigger spawn,
 * bullet-hit and throw sounds. The in-range state comes from events raised by the chase, attack
 * and wandering AI components on this object or its parents. Awake subscribes to them and
 * OnDestroy unsubscribes. Static fields are shared by every zombie: the last clip index per
 * category and the last play times. Because of them, one zombie does not repeat the clip another
 * just played, and a crowd does not stack the same sound.
 */
using UnityEngine;

public class ZombieAudioHandler : MonoBehaviour, IResetable
{
    [Header("Idle")]
    public AudioSource IdleAudioSource;
    public AudioClip[] IdleAudioClips;

    public float MinNextIdleSoundTimeGap;
    public float MaxNextIdleSoundTimeGap;

    public float MinVolumeRange;
    public float MaxVolumeRange;

    public float MinPitchRange;
    public float MaxPitchRange;


    /// <summary>
    /// Zero means no idle sound has been scheduled yet. RandomizeNextIdleSound turns it into the
    /// absolute time 0.1, so the first idle sound is due at once.
    /// </summary>
    private float nextIdleSoundPlayTime = 0;
    /// <summary>
    /// Each clip index is chosen by the matching Randomize method ahead of time and used by the
    /// next play.
    /// </summary>
    private int idleSoundIndexToPlay = 0;

    [Header("Attack")]
    public AudioSource AttackAudioSource;
    public AudioClip[] AttackAudioClips;

    public float MinimumAttackSoundGap;

    public float MinAttackPitchRange;
    public float MaxAttackPitchRange;

    /// <summary>
    /// Starts as true, so a first report of "in range" changes nothing, while a first "out of
    /// range" reschedules the idle sound.
    /// </summary>
    private bool lastPlayerInRange = true;

    /// <summary>
    /// Set in Start; a false flag turns off that state's sounds in Update and PlayAttackSound.
    /// </summary>
    private bool idleStateReady = false;
    private bool attackStateReady = false;
    private bool playerInRange;

    private float nextAttackSoundPlayTime;

    private int attackSoundIndexToPlay = 0;
    private int spawnSoundIndexToPlay = 0;
    private int bulletHitSoundIndexToPlay = 0;
    private int bulletHitAddOnSoundIndexToPlay = 0;

    private int knifeThrowSoundIndexToPlay = 0;

    private int brickThrowSoundIndexToPlay = 0;

    [Header("Spawn")]
    public AudioSource SpawnAudioSource;
    public AudioClip[] SpawnAudioClips;

    public float MinimumSpawnSoundGap;

    public float MinSpawnVolumeRange = 1;
    public float MaxSpawnVolumeRange = 1;

    public float MinSpawnPitchRange = 1;
    public float MaxSpawnPitchRange = 1;

    // BulletHit
    [Header("BulletHit")]
    public AudioSource BulletHitAudioSource;
    public AudioSource BulletHitAddonAudioSource;
    public AudioClip[] BulletHitAudioClips;
    public AudioClip[] BulletHitAddonAudioClips;

    public float MinBulletHitVolumeRange = 1;
    public float MaxBulletHitVolumeRange = 1;

    public float MinBulletHitPitchRange = 1;
    public float MaxBulletHitPitchRange = 1;

    public float BulletHitAddonProbability = 0.33f;

    public float MinBulletHitAddonVolumeRange = 1;
    public float MaxBulletHitAddonVolumeRange = 1;

    public float MinBulletHitAddonPitchRange = 1;
    public float MaxBulletHitAddonPitchRange = 1;

    // track last playes sound to make sure the same sound is not played twice in a row
    public static int LastIdleSoundClipIndex = -1;
    public static int LastAttackSoundClipIndex = -1;
    public static int LastSpawnSoundClipIndex = -1;
    public static int LastBulletHitSoundClipIndex = -1;
    public static int LastBulletHitAddonSoundClipIndex = -1;
    public static int LastKnifeThrowSoundClipIndex = -1;
    public static int LastBrickThrowSoundClipIndex = -1;

    /// <summary>
    /// Game times shared by all zombies, used to space out sounds across the whole crowd.
    /// </summary>
    public static float LastTimeIdleAudioHasBeenPlayed;
    public static float LastTimeAttackAudioHasBeenPlayed;
    public static float LastTimeChaseAudioHasBeenPlayed;
    public static float LastTimeSpawnAudioHasBeenPlayed;

    /// <summary>
    /// Shared count of spawn sounds requested within the last 0.2 s, capped at 3.
    /// </summary>
    public static int NumberOfConcurrentSpawnClips;

    // KnifeThrow
    [Header("Knife Throw")]
    public AudioSourceAndClips KnifeThrowAudioSourceAndClips;

    // BrickThrow
    [Header("Brick Throw")]
    public AudioSourceAndClips BrickThrowAudioSourceAndClips;

    void Awake()
    {
        // GetComponentInParent also searches this object. All three components must be found for
        // every subscription here to succeed.
        ChaseAIAction chaseAIAction = gameObject.GetComponentInParent<ChaseAIAction>();
        AIAttackHandler attackAction = gameObject.GetComponentInParent<AIAttackHandler>();
        WanderingAIAction wanderingAIAction = gameObject.GetComponentInParent<WanderingAIAction>();

        // The same handler listens to three sources; it acts only when the reported value changes.
        chaseAIAction.PlayerInRangeSetAction += OnPlayerInRangeSetAction;
        attackAction.PlayerInRangeSetAction += OnPlayerInRangeSetAction;
        attackAction.AttackAction += OnAttackAction;
        wanderingAIAction.PlayerInRangeSetAction += OnPlayerInRangeSetAction;
    }

    void OnDestroy()
    {
        ChaseAIAction chaseAIAction = gameObject.GetComponentInParent<ChaseAIAction>();
        AIAttackHandler attackAction = gameObject.GetComponentInParent<AIAttackHandler>();
        WanderingAIAction wanderingAIAction = gameObject.GetComponentInParent<WanderingAIAction>();

        // Each source is unsubscribed only if it can still be found.
        if (chaseAIAction != null)
        {
            gameObject.GetComponentInParent<ChaseAIAction>().PlayerInRangeSetAction -= OnPlayerInRangeSetAction;
        }

        if (attackAction != null)
        {
            gameObject.GetComponentInParent<AIAttackHandler>().PlayerInRangeSetAction -= OnPlayerInRangeSetAction;
            gameObject.GetComponentInParent<AIAttackHandler>().AttackAction -= OnAttackAction;
        }

        if (wanderingAIAction != null)
        {
            gameObject.GetComponentInParent<WanderingAIAction>().PlayerInRangeSetAction -= OnPlayerInRangeSetAction;
        }
    }

    void OnPlayerInRangeSetAction(bool newPlayerInRange)
    {
        playerInRange = newPlayerInRange;

        // Only transitions act. Leaving range schedules a new idle sound, and entering range plays
        // an attack sound, subject to the shared attack gap.
        if (lastPlayerInRange != newPlayerInRange)
        {
            if (!newPlayerInRange)
            {
                RandomizeNextIdleSound();
            }
            else
            {
                PlayAttackSound();
            }

            lastPlayerInRange = newPlayerInRange;
        }
    }

    void OnAttackAction()
    {
        PlayAttackSound();
    }


    // Use this for initialization
    void Start()
    {
        idleStateReady = true;
        // A missing source or an empty clip list turns that state off and logs a warning, rather
        // than failing later on an index.
        if (IdleAudioSource == null || IdleAudioClips.Length == 0)
        {
            Debug.LogWarning("ZombieAudioHandler: IdleState Audio not prepared. AudioSource not connected or no sounds added.");
            idleStateReady = false;
        }

        attackStateReady = true;
        if (AttackAudioSource == null || AttackAudioClips.Length == 0)
        {
            Debug.LogWarning("ZombieAudioHandler: AttackState Audio not prepared. AudioSource not connected or no sounds added.");
            attackStateReady = false;
        }

        if (idleStateReady)
        {
            RandomizeNextIdleSound();
        }
    }

    void Update()
    {
        // update audio state
        if (!playerInRange && idleStateReady)
        {
            if (Time.time >= nextIdleSoundPlayTime)
            {
                // If any zombie played an idle sound in the last 0.5 s, this one does not play. It
                // picks a new clip and a new time instead of retrying on the next frame.
                if (Time.time > LastTimeIdleAudioHasBeenPlayed + 0.5f)
                {
                    PlayIdleSound();
                }
                else
                {
                    RandomizeNextIdleSound();
                }
            }
        }
        else if (playerInRange && attackStateReady)
        {
            // Called every frame while in range; PlayChaseSound does its own throttling.
            PlayChaseSound();
        }
    }

    void PlayIdleSound()
    {
        IdleAudioSource.volume = Random.Range(MinVolumeRange, MaxVolumeRange);
        IdleAudioSource.pitch = Random.Range(MinPitchRange, MaxPitchRange);
        // Plays the clip chosen by the last RandomizeNextIdleSound, then picks and schedules the
        // next one.
        IdleAudioSource.PlayOneShot(IdleAudioClips[idleSoundIndexToPlay]);
        RandomizeNextIdleSound();
        LastTimeIdleAudioHasBeenPlayed = Time.time;
    }

    public void PlaySpawnSound()
    {
        // With three requests already in the last 0.2 s, further requests are dropped; each
        // accepted request frees its slot 0.2 s later through Invoke.
        if (NumberOfConcurrentSpawnClips < 3)
        {
            NumberOfConcurrentSpawnClips++;
            Invoke("LowerNumberOfConcurrentSpawnSounds", 0.2f);
            // Even an accepted request is also subject to the shared MinimumSpawnSoundGap in
            // PlaySpawnSoundClip.
            PlaySpawnSoundClip();
        }
    }

    void LowerNumberOfConcurrentSpawnSounds()
    {
        NumberOfConcurrentSpawnClips--;
    }

    public void PlayBulletHitSound()
    {
        if (BulletHitAudioClips.Length > 0)
        {
            RandomizeNextBulletHitSound();
            BulletHitAudioSource.volume = Random.Range(MinBulletHitVolumeRange, MaxBulletHitVolumeRange);
            BulletHitAudioSource.pitch = Random.Range(MinBulletHitPitchRange, MaxBulletHitPitchRange);
            BulletHitAudioSource.PlayOneShot(BulletHitAudioClips[bulletHitSoundIndexToPlay]);
        }

        // additional hit sound gets plauyed in a random case
        if (BulletHitAddonAudioClips.Length > 0 &&
            UnityEngine.Random.Range(0.0f, 1.0f) <= BulletHitAddonProbability)
        {
            RandomizeNextBulletHitAddonSound();
            BulletHitAddonAudioSource.volume = Random.Range(MinBulletHitAddonVolumeRange, MaxBulletHitAddonVolumeRange);
            BulletHitAddonAudioSource.pitch = Random.Range(MinBulletHitAddonPitchRange, MaxBulletHitAddonPitchRange);
            BulletHitAddonAudioSource.PlayOneShot(BulletHitAddonAudioClips[bulletHitAddOnSoundIndexToPlay]);
        }
    }

    void PlayChaseSound()
    {
        var curTime = Time.time;

        // make sure chase sound is not played while an attack sound is soon to follow
        if (curTime > LastTimeChaseAudioHasBeenPlayed &&
            curTime >= nextAttackSoundPlayTime)
        {
            // With a MinimumAttackSoundGap of 1, this zombie's next chase sound comes 2 to 4 s
            // later. Both timers advance even if the shared attack gap in PlayAttackSound then
            // skips the sound.
            nextAttackSoundPlayTime = curTime + UnityEngine.Random.Range(MinimumAttackSoundGap * 2, MinimumAttackSoundGap * 4);

            RandomizeNextAttackSound();
            PlayAttackSound();
            LastTimeChaseAudioHasBeenPlayed = curTime;
        }
    }

    public void PlayBrickThrowSound()
    {
        // The index fields are passed by ref, so the helper can update both this zombie's next
        // index and the shared last index.
        AudioSourceAndClips.PlaySound(BrickThrowAudioSourceAndClips,
            ref brickThrowSoundIndexToPlay,
            ref LastBrickThrowSoundClipIndex);
    }

    public void PlayKnifeThrowSound()
    {
        AudioSourceAndClips.PlaySound(KnifeThrowAudioSourceAndClips,
            ref knifeThrowSoundIndexToPlay,
            ref LastKnifeThrowSoundClipIndex);
    }

    // randomize the next sound to let zombies sound unique (no matter the indexes the use)
    void RandomizeNextBulletHitSound()
    {
        // Rerolls until the index differs from the last one any zombie picked. For example, with 3
        // clips and a last index of 1, it yields 0 or 2. With a single clip, it always uses 0.
        if (BulletHitAudioClips.Length > 1)
        {
            do
            {
                bulletHitSoundIndexToPlay = UnityEngine.Random.Range(0, BulletHitAudioClips.Length);
            }
            while (bulletHitSoundIndexToPlay == LastBulletHitSoundClipIndex);
        }
        else
        {
            bulletHitSoundIndexToPlay = 0;
        }

        // The shared index is recorded when the clip is picked, not when it is played.
        LastBulletHitSoundClipIndex = bulletHitSoundIndexToPlay;
    }

    void RandomizeNextBulletHitAddonSound()
    {
        if (BulletHitAddonAudioClips.Length > 1)
        {
            do
            {
                bulletHitAddOnSoundIndexToPlay = UnityEngine.Random.Range(0, BulletHitAddonAudioClips.Length);
            }
            while (bulletHitAddOnSoundIndexToPlay == LastBulletHitAddonSoundClipIndex);
        }
        else
        {
            bulletHitAddOnSoundIndexToPlay = 0;
        }

        LastBulletHitAddonSoundClipIndex = bulletHitAddOnSoundIndexToPlay;
    }


    void RandomizeNextSpawnSound()
    {
        if (SpawnAudioClips.Length > 1)
        {
            do
            {
                spawnSoundIndexToPlay = UnityEngine.Random.Range(0, SpawnAudioClips.Length);
            }
            while (spawnSoundIndexToPlay == LastSpawnSoundClipIndex);
        }
        else
        {
            spawnSoundIndexToPlay = 0;
        }

        LastSpawnSoundClipIndex = spawnSoundIndexToPlay;
    }

    void RandomizeNextIdleSound()
    {
        // The 0 sentinel becomes the absolute time 0.1, which Time.time has normally passed
        // already, so Update plays the clip on the next frame if the shared 0.5 s gap allows it.
        // Later calls schedule the next sound a random gap from now.
        if (nextIdleSoundPlayTime == 0)
        {
            nextIdleSoundPlayTime = 0.1f;
        }
        else
        {
            nextIdleSoundPlayTime = Time.time + UnityEngine.Random.Range(MinNextIdleSoundTimeGap, MaxNextIdleSoundTimeGap);
        }

        if (IdleAudioClips.Length > 1)
        {
            do
            {
                idleSoundIndexToPlay = UnityEngine.Random.Range(0, IdleAudioClips.Length);
            }
            while (idleSoundIndexToPlay == LastIdleSoundClipIndex);
        }
        else
        {
            idleSoundIndexToPlay = 0;
        }

        LastIdleSoundClipIndex = idleSoundIndexToPlay;
    }

    void RandomizeNextAttackSound()
    {
        if (AttackAudioClips.Length > 1)
        {
            do
            {
                attackSoundIndexToPlay = UnityEngine.Random.Range(0, AttackAudioClips.Length);
            }
            while (attackSoundIndexToPlay == LastAttackSoundClipIndex);
        }
        else
        {
            attackSoundIndexToPlay = 0;
        }

        LastAttackSoundClipIndex = attackSoundIndexToPlay;
    }

    public void PlayAttackSound()
    {
        // The gap is measured against the last attack sound of any zombie, so one zombie's attack
        // can silence another's for MinimumAttackSoundGap seconds.
        if (attackStateReady && Time.time > LastTimeAttackAudioHasBeenPlayed + MinimumAttackSoundGap)
        {
            RandomizeNextAttackSound();
            AttackAudioSource.pitch = Random.Range(MinAttackPitchRange, MaxAttackPitchRange);
            AttackAudioSource.PlayOneShot(AttackAudioClips[attackSoundIndexToPlay]);
            LastTimeAttackAudioHasBeenPlayed = Time.time;
        }
    }

    private void PlaySpawnSoundClip()
    {
        // The spawn gap is shared by all zombies, like the attack gap.
        if (Time.time > LastTimeSpawnAudioHasBeenPlayed + MinimumSpawnSoundGap)
        {
            RandomizeNextSpawnSound();
            SpawnAudioSource.volume = Random.Range(MinSpawnVolumeRange, MaxSpawnVolumeRange);
            SpawnAudioSource.pitch = Random.Range(MinSpawnPitchRange, MaxSpawnPitchRange);
            SpawnAudioSource.PlayOneShot(SpawnAudioClips[spawnSoundIndexToPlay]);
            LastTimeSpawnAudioHasBeenPlayed = Time.time;
        }
    }

    public void reset()
    {
        // Going back to the 0 sentinel makes the next idle sound play almost at once.
        // lastPlayerInRange is left as it was, so the next range event is compared with the value
        // from before the reset.
        nextIdleSoundPlayTime = 0;
        idleSoundIndexToPlay = 0;
        playerInRange = false;
    }
}
