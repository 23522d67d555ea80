/*
 * Stand-in for the game's own enemy types, in the global namespace where the game keeps them:
 * the root marker, the rigidbody the ghost follows, the Enemy component holding the state, and
 * the two enemy classes that TargetEnemy can name, each with an Awake of its own to patch.
 */
using UnityEngine;

public class EnemyParent : MonoBehaviour { }

public class EnemyRigidbody : MonoBehaviour { }

public enum EnemyState { Roaming, ChaseBegin, Chase, ChaseSlow, ChaseEnd, Investigate, Sneak, Stunned, LookUnder }

public class Enemy : MonoBehaviour
{
    public EnemyState CurrentState;
}

public class EnemyHeadController : MonoBehaviour
{
    private void Awake() { }
}

public class EnemyDuck : MonoBehaviour
{
    private void Awake() { }
}
