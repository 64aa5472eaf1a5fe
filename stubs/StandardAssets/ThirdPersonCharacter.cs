// Stand-in for the game's modified Standard Assets ThirdPersonCharacter: runs the body from the virtual axes and jumps on the Jump button.
using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;

namespace UnityStandardAssets.Characters.ThirdPerson
{
    public class ThirdPersonCharacter : MonoBehaviour
    {
        public float m_MoveSpeedMultiplier = 1f;
        public float m_AnimSpeedMultiplier = 1f;
        public float m_JumpPower = 12f;
        public float m_GravityMultiplier = 2f;
        public float m_GroundCheckDistance = 0.1f;
        /// <summary>The speed of the full run animation's root motion, before the move multiplier.</summary>
        public float m_RunSpeed = 10f;
        public bool m_IsGrounded;
        public int MaxNbOfJumps = 3;
        public int localJumpState;
        public bool freezePositionZ;

        Rigidbody m_Rigidbody;
        Animator m_Animator;

        void Start()
        {
            m_Rigidbody = GetComponent<Rigidbody>();
            m_Animator = GetComponent<Animator>();
        }

        public void freezePositionZOnly() => GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionZ;

        public void freezePositionXOnly() => GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionX;

        /// <summary>
        /// Each step: the ground check, then on the ground the speed along the axes (clamped to a full run)
        /// times the move multiplier; a jump while jumps are left; in the air, the asset's extra gravity.
        /// </summary>
        void FixedUpdate()
        {
            if (freezePositionZ) m_Rigidbody.constraints |= RigidbodyConstraints.FreezePositionZ;
            Vector3 move = new Vector3(CrossPlatformInputManager.GetAxis("Horizontal"), 0, CrossPlatformInputManager.GetAxis("Vertical"));
            if (move.magnitude > 1f) move = move.normalized;
            bool jump = CrossPlatformInputManager.GetButtonDown("Jump");

            Vector3 v = m_Rigidbody.velocity;
            float check = v.y > 0.01f ? 0.01f : m_GroundCheckDistance;
            m_IsGrounded = Physics.Raycast(transform.position + Vector3.up * 0.1f, Vector3.down, out _, 0.1f + check, -5, QueryTriggerInteraction.Ignore);
            if (m_IsGrounded) localJumpState = 0;

            if (move.sqrMagnitude > 1e-6f) transform.rotation = Quaternion.LookRotation(move);
            if (m_IsGrounded)
            {
                Vector3 run = move * m_RunSpeed * m_MoveSpeedMultiplier;
                m_Rigidbody.velocity = new Vector3(run.x, v.y, run.z);
            }
            else m_Rigidbody.AddForce(Physics.gravity * m_GravityMultiplier - Physics.gravity, ForceMode.Acceleration);

            if (jump && localJumpState < MaxNbOfJumps)
            {
                localJumpState++;
                m_IsGrounded = false;
                m_Rigidbody.velocity = new Vector3(m_Rigidbody.velocity.x, m_JumpPower, m_Rigidbody.velocity.z);
            }

            if (m_Animator) m_Animator.speed = m_IsGrounded && move.sqrMagnitude > 0 ? m_AnimSpeedMultiplier : 1f;
        }
    }
}
