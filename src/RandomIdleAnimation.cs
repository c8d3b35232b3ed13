/*
 * Each call to ChangeIdleAnimation fires the animator's ChangeAnimation trigger with a chance set
 * by changePercent.
 */
using UnityEngine;

public class RandomIdleAnimation : MonoBehaviour
{				
	[Range(0, 1)]
	[Header("Trigger - ChangeAnimation")]
	public float changePercent;
	
	Animator animator;	
	
	void Start ()
	{
		animator = GetComponent<Animator>();
	}
    
    public void ChangeIdleAnimation()
    {
        if (Random.value <= changePercent)
            animator.SetTrigger("ChangeAnimation");
    }
}
