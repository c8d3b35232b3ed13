// Stand-in for Unity Standard Assets' ThirdPersonCharacter (as the game changed it): Move walks (through its Rigidbody's velocity when it has a non-kinematic one) and turns its transform toward the move a little each frame by its turn speeds, as Unity's does; Stop halts it.
using UnityEngine;

namespace UnityStandardAssets.Characters.ThirdPerson
{
	public class ThirdPersonCharacter : MonoBehaviour
	{
		public float m_MoveSpeed = 5f;
		public float m_MovingTurnSpeed = 360f;
		public float m_StationaryTurnSpeed = 180f;
		public bool IsAiOn;
		public Animator m_Animator;

		void Awake() { m_Animator = GetComponent<Animator>(); }

		public void Move(Vector3 move, float speedModifier)
		{
			Vector3 velocity = move * m_MoveSpeed * speedModifier;
			var body = GetComponent<Rigidbody>();
			if (body == null || body.isKinematic) transform.position += velocity * Time.deltaTime;
			if (move != Vector3.zero)
			{
				// Unity's turn: the angle to the move (radians) times a turn speed between the standing and the moving one, by how far the move is ahead
				Vector3 local = transform.InverseTransformDirection(move);
				float turnAmount = Mathf.Atan2(local.x, local.z);
				transform.Rotate(0f, turnAmount * Mathf.Lerp(m_StationaryTurnSpeed, m_MovingTurnSpeed, local.z) * Time.deltaTime, 0f);
			}
			if (body != null) body.velocity = new Vector3(velocity.x, body.velocity.y, velocity.z);
			if (m_Animator != null) m_Animator.SetFloat("Forward", move.magnitude * speedModifier);
		}

		public void Stop() { Move(Vector3.zero, 0f); }
	}
}
