/*
 * Pushes its object across the ground for a set time, then removes itself. While the push lasts,
 * attacks are blocked, the attack target is cleared, and player control, if present, is disabled.
 * Once the time passes, these are restored and the character is stopped.
 */
using UnityEngine;
using UnityStandardAssets.Characters.ThirdPerson;

public class RhinoCollisionMovingPlayer : MonoBehaviour
{
    public float MovementTime = 0.5f;      
    public float MovementSpeed = 5;         
    public Vector3 MovementDirection;        
    private float CurrentTime;               

    private ThirdPersonCharacter _controller;  
    private AttackHandler _attackHandler;      
    private PlayerController PC;

    void Start()
    {
        CurrentTime = 0;                    
        if (_controller == null)
        {
            _controller = GetComponent<ThirdPersonCharacter>();         
        }
        // The direction is scaled by MovementSpeed on x and z, and y is then zeroed so the push
        // stays level. For example, direction (1, 0, 0) at speed 5 for 0.5 s moves 2.5 units.
        MovementDirection.Scale(new Vector3(MovementSpeed, 0, MovementSpeed));
        if (_attackHandler == null)
        {
            _attackHandler = GetComponent<AttackHandler>();

        }
        _attackHandler.preventAttacks = true;
        _attackHandler.setTarget(null);

        PC = GetComponent<PlayerController>();
        if (PC != null)
        {
            PC.disablePlayer(false);
        }

        MovementDirection.y = 0;
    }

    void FixedUpdate()
    {

        // Time advances only while both the controller and the attack handler exist.
        if (_controller != null && _attackHandler != null)                          
            CurrentTime += Time.fixedDeltaTime;                                               
        if (CurrentTime > MovementTime)                                                  
        {
            if(PC != null)
            {
                PC.enablePlayer();
            }
            _controller.Stop();                                                             
            _attackHandler.preventAttacks = false;                                          
            Destroy(this);                                                                  
        }
        else
        {
            // The position is moved directly on each physics step, not through the character
            // controller.
            this.gameObject.transform.position = this.gameObject.transform.position
                                               + MovementDirection * Time.fixedDeltaTime;  
        }
    }
}
