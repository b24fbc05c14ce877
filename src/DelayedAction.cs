/*
 * Coroutine that waits the given seconds, then calls the callback; start it with StartCoroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DelayedAction
{
    public static IEnumerator Call(float time,Action callback)
    {
        yield return new WaitForSeconds(time);
        callback();
    }
}
