/*
 * Moves a projectile in a straight line, then after SwitchTime seconds of fixed updates disables
 * its LinearMovementHandler once. It then configures a HomingMovementHandler, adding one if
 * needed, toward TargetToSwitchTo. When the homing script ends, this component destroys itself.
 * Its OnDisable then re-enables the linear handler.
 */
using UnityEngine;

public class SwitchFromLinearToHomingMovementHandlerAfterTime: MonoBehaviour
{
    public float SwitchTime = -1f;
    public GameObject TargetToSwitchTo;
    public float BulletsSpeedToSet;
    public float AngularSpeedToSet;
    public float MaxHomingAngleToSet;
    
    private float ElapsedTime;
    private bool Switched;
    
    private LinearMovementHandler LMH;
    
    void Start()
    {
        ElapsedTime = 0.0f;
        Switched = false;
    }

    void FixedUpdate()
    {
        // A SwitchTime of zero or less, including the default of -1, turns the switch off.
        if (SwitchTime <= 0.0f)
            return;
        // Counting fixedDeltaTime ties the delay to physics steps rather than frames.
        ElapsedTime = ElapsedTime + Time.fixedDeltaTime;
        if (ElapsedTime >= SwitchTime && Switched == false)
        {
            Switched = true;
            LMH = GetComponent<LinearMovementHandler>();
            if (LMH != null)
            {
                LMH.enabled = false;
            }
            var HMH = gameObject.GetComponent<HomingMovementHandler>();
            if (HMH == null)
                HMH = gameObject.AddComponent<HomingMovementHandler>();
            if (HMH)
            {
                HMH.setTarget(TargetToSwitchTo);
                HMH.speed = BulletsSpeedToSet;
                HMH.AngularSpeed = AngularSpeedToSet;
                HMH.MaxHomingAngle = MaxHomingAngleToSet;
                HMH.DestroyScriptOnEnd = true;
                // The homing script destroys itself at the end, and this handler then destroys
                // this component too.
                HMH.OnDestroyScriptOnEndAction += OnHomingMovementDestroyAction;
            }
        }
    }

    private void OnDisable()
    {
        // LMH is only set once the switch has happened, so disabling earlier leaves the linear
        // handler alone.
        if (LMH != null)
        {
            LMH.enabled = true;
        }
    }

    void OnHomingMovementDestroyAction()
    {
        Destroy(this);
    }
}
