/*
 * Turns a turret into a repairable wreck when its health runs out, and restores it once the player
 * has held the objective circle long enough. Start wires up the death callback. onDeath switches
 * to the destroyed state, hides the health bar, and shows the progress bar, circle and prompt.
 * While destroyed, Update polls the circle each frame and fills the progress bar only while the
 * circle is activated. Once the bar is full, the turret regains max health and every
 * destroyed-state visual is reverted.
 */
using UnityEngine;
using UnityEngine.UI;

public class HordeTurretHandler : MonoBehaviour
{
    public GameObject destroyedParticlesParent;
    public GameObject progressBase;
    public Image progressFill;
    /// <summary>
    /// Seconds of activated-circle time needed to fill the repair bar from 0 to 1.
    /// </summary>
    public float timeToHeal = 10;

    [Header("Names")] public string DisplayText;
    public string ProgressText;

    private HealthHandler _healthHandler;
    /// <summary>
    /// Cached in Start so the health bar can be detached while the turret is destroyed and
    /// reattached on repair.
    /// </summary>
    private Image _turretHealthbar;
    private ObjectiveCircle _objectiveCircle;
    private IngameTextHandler textHandler;

    private ParticleSystem[] particles;

    private bool _destroyed;

    private void Start()
    {
        _healthHandler = GetComponent<HealthHandler>();
        _turretHealthbar = _healthHandler.healthbar;
        _objectiveCircle = GetComponentInChildren<ObjectiveCircle>();
        SetActiveProgressBar(false);
        SetCircleActive(false);
        textHandler = GetComponent<IngameTextHandler>();
        textHandler.textBase.gameObject.SetActive(false);

        _healthHandler.addOnDeathCallback(new SimpleCallback(onDeath));
        particles = destroyedParticlesParent.GetComponentsInChildren<ParticleSystem>();

        _destroyed = false;
    }

    private void SetCircleActive(bool activateCircle)
    {
        _objectiveCircle.gameObject.SetActive(activateCircle);
    }

    private void Update()
    {
        if (_destroyed)
        {
            checkState();
        }
    }

    private void checkState()
    {
        if (_objectiveCircle.isActivated())
        {
            textHandler.showText(Localizer.text(ProgressText), 0f);
            healTurret(Time.deltaTime / timeToHeal);
        }
        else
        {
            textHandler.showText(Localizer.text(DisplayText), 0f);
        }
    }

    private void healTurret(float healAmount)
    {
        if (progressFill.fillAmount < 1)
        {
            // Grows by deltaTime/timeToHeal each frame. With timeToHeal 10 at 60 fps it adds about
            // 0.0017 per frame, so a full bar takes about 10 seconds. Leaving the circle pauses
            // the fill without resetting it.
            progressFill.fillAmount += Time.deltaTime / timeToHeal;
        }
        else
        {
            // Completion runs on the first frame the fill is already at 1. It restores full health
            // and undoes everything onDeath turned on.
            _healthHandler.setHealth(_healthHandler.getMaxHealth());
            _healthHandler.healthbar = _turretHealthbar;
            setDestroyState(false);

            _objectiveCircle.Shrink(0);
            SetActiveProgressBar(false);
            textHandler.textBase.gameObject.SetActive(false);
            _turretHealthbar.transform.parent.gameObject.SetActive(true);
        }
    }

    private void SetParticlesActive(bool isActive)
    {
        foreach (ParticleSystem particle in particles)
        {
            particle.Play();
            var emmision = particle.emission;
            emmision.enabled = isActive;
        }
    }

    private void setDestroyState(bool destroyed)
    {
        // Particles are restarted in both states; only their emission flag follows the destroyed
        // state.
        SetParticlesActive(destroyed);
        GetComponent<TurretShootingHandler>().enabled = !destroyed;
        GetComponent<TurretAI>().enabled = !destroyed;
        // Turret firing and AI are switched off while destroyed, and the health bar is detached
        // until repair.
        _healthHandler.healthbar = destroyed ? null : _turretHealthbar;
        _healthHandler.addOnDeathCallback(onDeath);

        _destroyed = destroyed;
    }

    private void onDeath()
    {
        setDestroyState(true);

        // Reset so each destruction starts the repair from an empty bar.
        progressFill.fillAmount = 0;
        _turretHealthbar.transform.parent.gameObject.SetActive(false);
        SetActiveProgressBar(true);

        _objectiveCircle.SetEnableCircle(true);
        _objectiveCircle.Shrink(4);
        SetCircleActive(true);

        textHandler.textBase.gameObject.SetActive(true);
    }

    private void SetActiveProgressBar(bool isActive)
    {
        progressBase.SetActive(isActive);
    }
}
