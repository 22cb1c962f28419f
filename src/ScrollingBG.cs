/*
 * Slides the object left at _scrollSpeed units per second and jumps it back to x = 50 once x
 * reaches -100.
 */
using Framework;
using UnityEngine;

public class ScrollingBG : MonoBehaviour
{
    [SerializeField] private float _scrollSpeed;

    private void Update()
    {
        transform.position -= Vector3.right * _scrollSpeed * Time.deltaTime;

        if (transform.position.x <= -100)
        {
            transform.position = Vector3.zero.WithX(50f);
        }
    }
}
