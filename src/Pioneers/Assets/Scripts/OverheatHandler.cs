using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Handle overheat
/// </summary>
public class OverheatHandler : MonoBehaviour
{
    /// <summary>
    /// Overheat settings
    /// </summary>
    [Header("Overheat settings")]
    /// <summary>
    /// Path to weapon overheat effect
    /// </summary>
    [Tooltip("Path to weapon overheat effect")]
    public string OverheatEffectPath;

    /// <summary>
    /// Indicator for weapon cooling down (Must be filled image)
    /// </summary>
    [Tooltip("Must be filled image")]
    public Image CoolingIndicator;

    /// <summary>
    /// Image effect for overheat state
    /// </summary>
    [Tooltip("Image effect for overheat state")]
    public Image OverheatIndicator;

    /// <summary>
    /// Cooling indicator base
    /// </summary>
    public GameObject CoolingIndicatorBase;

    /// <summary>
    /// The overheat effect
    /// </summary>
    private GameObject overheatEffect;
    /// <summary>
    /// Weapon specs
    /// </summary>
    private WeaponSpecs weaponSpecs;
    /// <summary>
    /// Flag for weapon overheat
    /// </summary>
    private bool isOverheat = false;
    /// <summary>
    /// Is overheat message sent flag
    /// </summary>
    private bool sentOverheatMessage = false;
    /// <summary>
    /// Flag for overheat effect play
    /// </summary>
    private bool _isOverheatEffectSpawned = false;
    /// <summary>
    /// Flag is weapon cooling
    /// </summary>
    private bool isCooling = false;
    /// <summary>
    /// Weapon temperature
    /// </summary>
    private float weaponTemperature;
    /// <summary>
    /// Weapon overheated temperature
    /// </summary>
    private float overheatWeaponTemperature;
    /// <summary>
    /// Pause before cooling weapon
    /// </summary>
    private float coolingPause;
    /// <summary>
    /// Pause time for overheat mode
    /// </summary>
    private float overheatPause;
    /// <summary>
    /// Overheat invoke timestamp (for calculations - overheat time)
    /// </summary>
    private float overheatTimeStamp;
    /// <summary>
    /// Cooling down process timestamp
    /// </summary>
    private float coolingTimeStamp;
    /// <summary>
    /// Overheat time
    /// </summary>
    private float overheatTime = 10.0f;
    /// <summary>
    /// Overheat timestamp for calculation of the bullet speed process
    /// </summary>
    private float overheatLastBulletTime = -1;
    /// <summary>
    /// Cooling time
    /// </summary>
    private float coolingTime;
    /// <summary>
    /// Timestamp for last cooling interval invocation
    /// </summary>
    private float previousCoolingTimeStamp = -1;
    /// <summary>
    /// Player gun game object
    /// </summary>
    private GameObject _playerGun;

    /// <summary>
    /// Gets a value indicating whether this instance is weapon overheat.
    /// </summary>
    /// <value><c>true</c> if this instance is weapon overheat; otherwise, <c>false</c>.</value>
    public bool IsOverheat
    {
        get
        {
            return isOverheat;
        }
        set
        {
            isOverheat = value;
        }
    }

    /// <summary>
    /// Gets a value indicating whether the overheat message was sent.
    /// </summary>
    /// <value><c>true</c> if the overheat message was sent; otherwise, <c>false</c>.</value>
    public bool SentOverheatMessage
    {
        get
        {
            return sentOverheatMessage;
        }
        set
        {
            sentOverheatMessage = value;
        }
    }

    /// <summary>
    /// Gets a value indicating whether the weapon not overheat and cooling down.
    /// </summary>
    /// <value><c>true</c> if weapon cooling; otherwise, <c>false</c>.</value>
    public bool IsCooling
    {
        get
        {
            return isCooling;
        }
    }

    /// <summary>
    /// Gets weapon temperature.
    /// </summary>
    /// <value>The weapon temperature.</value>
    public float WeaponTemperature
    {
        get
        {
            return weaponTemperature;
        }
    }

    /// <summary>
    /// Gets the overheat weapon temperature.
    /// </summary>
    /// <value>The overheat weapon temperature.</value>
    public float OverheatWeaponTemperature
    {
        get
        {
            return overheatWeaponTemperature;
        }
    }

    /// <summary>
    /// Gets the cooling pause.
    /// </summary>
    /// <value>The cooling pause.</value>
    public float CoolingPause
    {
        get
        {
            return coolingPause;
        }
    }

    // Update is called once per frame
    /// <summary>
    /// Raises the update event.
    /// </summary>
    void Update()
    {
        if (this.isCooling)
        {
            // Cooling steps run at most every 0.1 s. Each step measures its own elapsed time, so
            // the temperature drop follows real time, not frame count.
            if ((Time.time - this.coolingTimeStamp) >= 0.1f)
            { 
                this.WeaponCoolingProcess();
            }
        }

        // While overheated and not yet cooling, overheatPause drops by one each second. Other
        // frames call weaponOverheated, which starts cooling once the pause is below zero. With
        // overheatPause 3, four decrements reach -1, and the first can fire at once if the stamp
        // is old. After cooling starts, this branch calls weaponOverheated every frame until
        // cooling clears isOverheat.
        if (this.isOverheat)
        {
            // Check overheat
            if (((Time.time - this.overheatTimeStamp) >= 1.0f) && (!this.isCooling))
            {
                this.overheatTimeStamp = Time.time;
                this.overheatPause--;
            }
            else
            {
                // Overheat state
                this.weaponOverheated();
            }
        }
    }

    /// <summary>
    /// Inits weapon temperature handling
    /// </summary>
    public void Initialization(WeaponSpecs specs)
    {
        // Set weapon specs
        this.weaponSpecs = specs;

        // Reset status
        this.isOverheat = false;
        // Clear state left by a previous weapon so the new one starts cold and can show its own
        // warning and effect.
        this._isOverheatEffectSpawned = false;
        this.sentOverheatMessage = false;
        this.isCooling = false;

        // Reset indicators
        if (this.CoolingIndicatorBase)
        {
            this.CoolingIndicatorBase.SetActive(true);
        }

        // Init temperature
        this.weaponTemperature = 0.0f;
        // Temperatures are percentages. The cooling fill is temperature divided by this value, and
        // heat and cool rates are scaled by 100.
        this.overheatWeaponTemperature = 100.0f;
        this.overheatTime = this.weaponSpecs.overheatTime;
        // The spec value is kept so weaponOverheated can restore the full pause after each
        // overheat.
        this.overheatPause = this.weaponSpecs.overheatPause;
        this.coolingPause = this.weaponSpecs.pauseBeforeCooling;
        this.coolingTime = this.weaponSpecs.coolingTime;

        // weaponOverheated spawns the effect only when this search found an object.
        this._playerGun = Utils.findGameObjectWithTagRecursively(transform, "Weapon");
    }

    /// <summary>
    /// Cools the weapon entirely.
    /// </summary>
    public void CoolEntirely()
    {
        // WeaponReady also clears isCooling and the sent-message flag, destroys the effect and
        // empties the cooling fill.
        this.weaponTemperature = 0.0f;
        this.isOverheat = false;

        // Hide indicator
        if (this.OverheatIndicator)
        {
            this.OverheatIndicator.gameObject.SetActive(false);
        }

        this._isOverheatEffectSpawned = false;
        this.WeaponReady();
    }

    /// <summary>
    /// Handles weapon overheated
    /// </summary>
    private void weaponOverheated()
    {
        // Check already overheat
        if (this.OverheatIndicator)
        {
            // Show overheat alert
            this.OverheatIndicator.gameObject.SetActive(true);

            // Spawn overheat effect
            if ((!this._isOverheatEffectSpawned) && (this._playerGun != null))
            {
                // The effect is parented to the gun so it follows it. _isOverheatEffectSpawned
                // keeps it to one instance per overheat, and is cleared when cooling ends or on
                // CoolEntirely.
                this.overheatEffect = Instantiate(Resources.Load(this.OverheatEffectPath), this._playerGun.transform) as GameObject;
                this.overheatEffect.transform.localPosition = new Vector3(0.0f, 0.0f, 3.0f);
                this.overheatEffect.transform.localRotation = Quaternion.Euler(new Vector3(90.0f, 0.0f, 0.0f));
                this._isOverheatEffectSpawned = true;
            }
        }

        // Set global overheat
        this.isOverheat = true;

        // Check cooling start
        if ((!this.isCooling) && (this.overheatPause < 0))
        {
            // Hide indicator
            if (this.OverheatIndicator)
            {
                this.OverheatIndicator.gameObject.SetActive(false);
            }

            // Reset overheat pause for next overheat state
            this.overheatPause = this.weaponSpecs.overheatPause;

            // Start cooling process
            this.StartWeaponCoolingProcess();
        }
    }

    /// <summary>
    /// Weapon cooling handling
    /// </summary>
    private void WeaponCoolingProcess()
    {
        // Get current cooling time timestamp
        float startTimeStamp = this.coolingTimeStamp;

        // For next cooling check                    
        this.coolingTimeStamp = Time.time;

        float deltaTime = this.coolingTimeStamp - startTimeStamp;
        // A stamp of -1 means no previous step, so this first step only arms the stamp and cools
        // by 0.
        if (startTimeStamp == -1)
        {
            deltaTime = 0.0f;
        }

        // Cooling process
        if (this.CoolingIndicator)
        {
            // Reduce weapon temperature
            float coolRate = ((deltaTime / this.coolingTime) * 100.0f);
            // The drop is elapsed time as a share of coolingTime. With coolingTime 5 s and 0.1 s
            // steps, each step removes 2, so 100 reaches 0 in 5 s.
            this.weaponTemperature -= coolRate;

            // Set cooling indicator temperature
            this.CoolingIndicator.fillAmount = Mathf.Clamp((this.weaponTemperature / this.overheatWeaponTemperature), 0.0f, 1.0f);
        }
        // At or below zero, clamp to 0 and end cooling. Clearing isOverheat stops Update from
        // calling weaponOverheated.
        if (this.weaponTemperature <= 0.0f)
        {
            // Check overheat
            if (this.isOverheat)
            {
                // Drop overheat flag
                this.isOverheat = false;
            }

            // Hide indicator
            if (this.OverheatIndicator)
            {
                this.OverheatIndicator.gameObject.SetActive(false);
            }

            // Lets the next overheat spawn a fresh effect.
            _isOverheatEffectSpawned = false;

            // Reset weapon temperature
            this.weaponTemperature = 0.0f;

            // Weapon is ready
            this.WeaponReady();
        }
    }

    /// <summary>
    /// Starts the weapon cooling process.
    /// </summary>
    public void StartWeaponCoolingProcess()
    {
        // Check to show cooling indicator
        if (this.CoolingIndicatorBase)
        {
            // The base is shown even when the temperature is already 0 and cooling is not started
            // below.
            this.CoolingIndicatorBase.SetActive(true);
        }

        // Check is weapon should cool
        if (this.weaponTemperature > 0.0f)
        {
            // Cool
            this.isCooling = true;
        }

        // Reset last bullet timestamp
        this.overheatLastBulletTime = -1;
    }

    /// <summary>
    /// Stop weapon cooling process.
    /// </summary>
    public void StopWeaponCoolingProcess()
    {
        // Set switch do shooting mode
        this.isCooling = false;
        // With -1, the next Update runs a cooling step at once (Time.time + 1 is at least 0.1),
        // and that step cools by 0.
        this.coolingTimeStamp = -1;
    }

    /// <summary>
    /// Weapon is ready for shooting
    /// </summary>
    private void WeaponReady()
    {
        // Set flags
        this.isCooling = false;
        // Clearing this lets the overheat warning show again on the next overheat.
        this.sentOverheatMessage = false;

        // Remove overheat effect
        if (this.overheatEffect)
        {
            Destroy(this.overheatEffect);
        }

        // Reset overheat indicator 
        if (this.CoolingIndicator)
        {
            this.CoolingIndicator.fillAmount = 0;
        }
    }

    /// <summary>
    /// Sets the temperature of the weapon.
    /// </summary>
    public void SetNewWeaponTemperature()
    {
        // Setup new temperature
        float lastBulletTimeStamp = this.overheatLastBulletTime;
        // Each shot adds the gap since the previous shot as a share of overheatTime.
        // StartWeaponCoolingProcess resets the stamp to -1, so time spent cooling is not counted
        // as heat.
        this.overheatLastBulletTime = Time.time;

        // Calculate cooling starting temperature 
        float newWeaponTemperature = 0.0f;
        if (lastBulletTimeStamp > 0)
        {
            // With overheatTime 10 and shots 0.2 s apart, each shot adds 2, so about 10 s of
            // steady fire reaches 100.
            newWeaponTemperature = ((this.overheatLastBulletTime - lastBulletTimeStamp) / this.overheatTime) * 100.0f;
        }
        else
        {
            // The first shot after a reset adds only 0.01. This keeps the temperature above 0, so
            // the end-of-fire check and StartWeaponCoolingProcess still start cooling.
            newWeaponTemperature = 0.01f;
        }

        // Up weapon temperature
        this.weaponTemperature += newWeaponTemperature;

        // For next cooling check          
        this.coolingTimeStamp = -1;
    }
}
