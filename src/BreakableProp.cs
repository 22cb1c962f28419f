/*
 * Shatters a prop into prepared pieces. Every child of the gib parent is detached and shown. If a
 * piece has a Rigidbody, it is made dynamic and thrown by an upward push, an explosion from a
 * jittered point and a random spin. The intact prop is then hidden.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using Framework;

public class BreakableProp : MonoBehaviour
{
    [SerializeField] float _pieceShatterRadius = 0.4f;
    [SerializeField] float _pieceShatterVelocityM = 0.5f;
    [SerializeField] float _pieceShatterExtraRandomExplosionForce = 0.1f;
    [SerializeField] float _angularVelocity = 12f;
    [SerializeField] Transform _gibParent;
    [SerializeField] Transform _gibExplodePosition;
    [SerializeField] float _blastPointVariance;

    public void Break()
    {
        // Listed first: each unparenting shifts the child list, which would skip the next gib.
        foreach (Transform gib in _gibParent.Cast<Transform>().ToList())
        {
            gib.SetParent(null);
            gib.gameObject.SetActive(true);

            // grab rigidbody for each
            Rigidbody rb = gib.GetComponent<Rigidbody>();
            if (rb != null)
            {
                rb.isKinematic = false;
                // Upward velocity is half the multiplier, so the defaults give 0.5 × 0.5 = 0.25
                // m/s.
                rb.AddForce(Vector3.up * 0.5f * _pieceShatterVelocityM, ForceMode.VelocityChange);                          
                // Strength ranges from 0.3 to 1.3 times the extra force, which is 0.03 to 0.13
                // with the default 0.1. The blast point is only jittered when the variance is
                // positive.
                rb.AddExplosionForce(
                    (0.3f + UnityEngine.Random.value) * _pieceShatterExtraRandomExplosionForce, 
                    _gibExplodePosition.position + (_blastPointVariance > 0f ? _blastPointVariance * UnityEngine.Random.onUnitSphere : Vector3.zero), 
                    _pieceShatterRadius, 0.5f, ForceMode.VelocityChange
                );
                rb.angularVelocity += UnityEngine.Random.onUnitSphere * _angularVelocity;
            }
        }
        // The gibs were unparented above, so hiding this object leaves them active.
        gameObject.SetActive(false);
    }
}
