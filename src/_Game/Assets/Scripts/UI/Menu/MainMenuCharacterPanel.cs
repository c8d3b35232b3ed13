/*
 * Plays the skill selection show and hide animation states, which need Start to have run first.
 */
using UnityEngine;

public class MainMenuCharacterPanel : MonoBehaviour
{
	private Animator animator;

	private void Start()
	{
		animator = GetComponent<Animator>();
		animator.enabled = true;
	}

	public void showSkills()
	{
		animator.Play("show_skill_selection");
	}
	
	public void hideSkills(){
		animator.Play ("hide_skill_selection");
	}
}
