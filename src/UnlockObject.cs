/*
 * A display model that spins around its local Y axis. Its unlock routine opens the menu cylinder
 * for 2.5 s, then closes it and waits 0.75 s, 3.25 s in all.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;
using MoreMountains.Feedbacks;

public class UnlockObject : MonoBehaviour
{
    [SerializeField] float _rotationSpeed = 30f;

    private void Update()
    {
        transform.Rotate(0f, _rotationSpeed * Time.deltaTime, 0f);
    }

    public IEnumerator UnlockRoutine()
    {
        InWorldMenuScreen.Instance.ShowUnlockObject(true);

        yield return new WaitForSeconds(2.5f);

        InWorldMenuScreen.Instance.ShowUnlockObject(false);

        yield return new WaitForSeconds(0.75f);
    }
}
