// Stand-in for Unity Standard Assets' ThirdPersonCharacter (as the game changed it): Move walks (through its Rigidbody's velocity when it has a non-kinematic one) and turns its transform, Stop halts it.
using UnityEngine;

namespace UnityStandardAssets.Characters.ThirdPerson
{
	public class ThirdPersonCharacter : MonoBehaviour
	{
		public float m_MoveSpeed = 5f;
		public bool IsAiOn;
		public Animator m_Animator;

		void Awake() { m_Animator = GetComponent<Animator>(); }

		public void Move(Vector3 move, float speedModifier)
		{
			Vector3 velocity = move * m_MoveSpeed * speedModifier;
			var body = GetComponent<Rigidbody>();
			if (body == null || body.isKinematic) transform.position += velocity * Time.deltaTime;
			if (move != Vector3.zero) transform.rotation = Quaternion.LookRotation(move);
			if (body != null) body.velocity = new Vector3(velocity.x, body.velocity.y, velocity.z);
			if (m_Animator != null) m_Animator.SetFloat("Forward", move.magnitude * speedModifier);
		}

		public void Stop() { Move(Vector3.zero, 0f); }
	}
}
