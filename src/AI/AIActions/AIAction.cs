using UnityEngine;
using UnityEngine.AI;

// Base class for AI's actions
public abstract class AIAction: MonoBehaviour
{
    // Checks if action should be performed right now
    public abstract float EvaluateAction();
    // Perform current action. Called after EvaluateAction and if this action should be performed now. 
    public abstract void ExecuteAction();
    // Called when this action is no longer being performed. Can be overrided in child classes
    public virtual void StopAction() {}
    // Triggered on awake. Can be overrided in child classes
    protected virtual void InitAction() {}

    // Stored for quick access
    protected AIController _aiController;
    protected Animator _animator;
    protected AIAttackHandler _attackHandler;
    protected NavMeshAgent _navMeshAgent;

    /// <summary>
    /// Components are cached before InitAction runs, so overrides can already use them.
    /// GetComponent yields null for a missing component, and derived actions use these fields
    /// unchecked.
    /// </summary>
    void Awake()
    {
        _aiController = GetComponent<AIController>();
        // The Animator may sit on a child such as a model; the other components must be on this
        // object.
        _animator = GetComponentInChildren<Animator>();
        _attackHandler = GetComponent<AIAttackHandler>();
        _navMeshAgent = GetComponent<NavMeshAgent>();

        InitAction();
    }
}
