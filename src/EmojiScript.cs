/*
 * Makes a spawned emoji drift upward in world space at speed units per second and destroys it
 * after six real-time seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EmojiScript : MonoBehaviour
{
    public float speed = 0.5f;

    void Start()
    {
        StartCoroutine(DestroyWithDelay());
    }

    void Update()
    {
        transform.Translate(Vector3.up * Time.deltaTime * speed, Space.World);
    }

    IEnumerator DestroyWithDelay()
    {
        yield return new WaitForSecondsRealtime(6);
        Destroy(this.gameObject);
    }
}
