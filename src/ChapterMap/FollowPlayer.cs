/*
 * Keeps this object height units above the level's player, looking the player up until one exists.
 */
using UnityEngine;

public class FollowPlayer : MonoBehaviour
{
	public float height;

	private GameObject _player;

	void Start()
	{
	}

	void Update()
	{
		if (_player == null)
		{
			_player = LevelController.Instance.player;
		}
		else
		{
			transform.position = _player.transform.position + Vector3.up * height;
		}
	}
}
