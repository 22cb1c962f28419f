/*
 * Base class for AI turn steps. Each asset runs a coroutine step against an EnemyAI and reports
 * whether its item should be used.
 */
using System.Collections;
using UnityEngine;

public abstract class EnemyState : ScriptableObject
{
    public abstract IEnumerator RunStateRoutine(EnemyAI enemyAI);

    public abstract bool ShouldUseItem(EnemyAI enemyAI);
}
