/*
 * CallDelayed runs an action after a delay in seconds, through a coroutine on one hidden runner
 * object that the first call creates.
 */
using System;
using System.Collections;
using UnityEngine;

namespace BraroNia.Services.Accounts.MEC
{
    /// <summary>
    /// Runs delayed calls on the engine's coroutines.
    /// </summary>
    public class Timing : MonoBehaviour
    {
        /// <summary>
        /// Lazy makes the runner exactly once, even when threads race.
        /// </summary>
        private static readonly Lazy<Timing> Runner = new Lazy<Timing>(() => new GameObject("Timing").AddComponent<Timing>());

        public static void CallDelayed(float delay, Action action)
        {
            Runner.Value.StartCoroutine(Delayed(delay, action));
        }

        private static IEnumerator Delayed(float delay, Action action)
        {
            yield return new WaitForSeconds(delay);
            action();
        }
    }
}
