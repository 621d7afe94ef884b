/*
 * Static helpers for waiting, sprites, delayed calls, layers, child lookup, strings and colour.
 * Second-based waits are scaled to milliseconds and end in Task.Delay. Frame waits chain
 * Task.Yield calls. Delayed calls run as coroutines on a MonoBehaviour the caller supplies. Layer
 * setters resolve names through LayerMask.NameToLayer and skip any result outside 0 to 31.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using JetBrains.Annotations;
using UnityEngine;

namespace IxvoRo.UnityExtensions
{
    public static class UnityExtension
    {
        /// <summary>
        /// Serves as the seconds-to-milliseconds factor: WaitSecondsAsync(2) waits 2000 ms.
        /// </summary>
        public const int MaxIteration = 1000;

        public static async Task WaitSecondsAsync(int secondsToWait)
        {
            await WaitAsync(secondsToWait * MaxIteration);
        }

        public static async Task WaitSecondsAsync(float secondsToWait)
        {
            // Convert.ToInt32 rounds halves to even, so a product of 2.5 ms becomes 2 and 3.5 ms
            // becomes 4.
            await WaitAsync(Convert.ToInt32(secondsToWait * MaxIteration));
        }

        public static async Task WaitAsync(int waitAsMS)
        {
            // Task.Delay treats -1 as an endless wait and throws ArgumentOutOfRangeException for
            // any other negative value.
            await Task.Delay(waitAsMS);
        }

        public static async Task WaitForEndFrameAsync()
        {
            var awaiter = new WaitForEndOfFrameTask();
            // Each pass yields once and polls keepWaiting again, which completes the task as soon
            // as the frame counts as rendered; the final await then returns at once.
            while (awaiter.keepWaiting)
            {
                await WaitForNextFrameAsync();
            }

            await awaiter.WaitForEndOfFrame();
        }

        public static async Task WaitFramesAsync(int frameCount)
        {
            // A count of zero or less returns without yielding.
            for (var i = 0; i < frameCount; i++)
            {
                await WaitForNextFrameAsync();
            }
        }

        public static async Task WaitForNextFrameAsync()
        {
            await Task.Yield();
        }

        public static Sprite ConvertToSprite(this Texture2D texture, float pixelsPerUnit = 100.0f)
        {
            // The rect spans the whole texture and the pivot sits at its centre. At the default
            // 100 pixels per unit, a 256×128 texture measures 2.56×1.28 world units.
            var rect = new Rect(0, 0, texture.width, texture.height);
            var pivot = new Vector2(0.5f, 0.5f);
            return Sprite.Create(texture, rect, pivot, pixelsPerUnit);
        }

        /// <summary>
        /// The task completes when keepWaiting is polled after the frame has been rendered;
        /// WaitForEndFrameAsync polls it once a frame.
        /// </summary>
        private class WaitForEndOfFrameTask : CustomYieldInstruction
        {
            private TaskCompletionSource<bool> _tcs;

            public WaitForEndOfFrameTask()
            {
                _tcs = new TaskCompletionSource<bool>();
            }

            public override bool keepWaiting
            {
                get
                {
                    if (_tcs.Task.IsCompleted)
                    {
                        return false;
                    }

                    if (Time.frameCount != Time.renderedFrameCount)
                    {
                        _tcs.TrySetResult(true);
                        return false;
                    }

                    return true;
                }
            }

            public Task WaitForEndOfFrame()
            {
                return _tcs.Task;
            }
        }


        public static void DelayedCall(MonoBehaviour monoBehaviour, Action action, float delay)
        {
            // The coroutine runs on monoBehaviour, so destroying it or deactivating its GameObject
            // before the delay ends drops the action.
            monoBehaviour.StartCoroutine(DelayedAction(action, delay));
        }

        static IEnumerator DelayedAction(Action action, float delay)
        {
            // WaitForSeconds uses scaled time, so while Time.timeScale is 0 the action does not
            // run.
            yield return new WaitForSeconds(delay);
            action.Invoke();
        }

        public static void DelayedCall<T>(MonoBehaviour monoBehaviour, Action<T> action, float delay, T arg)
        {
            monoBehaviour.StartCoroutine(DelayedAction(action, delay, arg));
        }

        static IEnumerator DelayedAction<T>(Action<T> action, float delay, T arg)
        {
            yield return new WaitForSeconds(delay);
            action.Invoke(arg);
        }

        public static void SetLayerRecursively(this GameObject obj, int layer, bool includeInactive)
        {
            obj.layer = layer;
            for (int i = 0; i < obj.transform.childCount; i++)
            {
                SetLayerRecursively(obj.transform.GetChild(i).gameObject, layer, includeInactive);
            }
        }

        public static void SetLayerByString(this GameObject obj, string layer = "Default")
        {
            // NameToLayer returns -1 for an unknown name. The log still prints that -1 before the
            // range check turns the call into a no-op.
            var layerNumber = LayerMask.NameToLayer(layer);
            Debug.Log($"{obj.name} is change layer to {layer}=={layerNumber}");
            if (layerNumber > 31 || layerNumber < 0)
            {
                return;
            }

            obj.layer = layerNumber;
        }

        public static void SetLayerRecursivelyByString(this GameObject obj, string layer = "Default", bool includeInactive = false)
        {
            var layerNumber = LayerMask.NameToLayer(layer);
            Debug.Log($"{obj.name} is change layer to {layer}=={layerNumber}");
            if (layerNumber > 31 || layerNumber < 0)
            {
                return;
            }

            SetLayerRecursively(obj, layerNumber, true);
        }

        public static void SetLayerRecursively(this GameObject obj, string layer, bool includeInactive)
        {
            var layerNumber = LayerMask.NameToLayer(layer);
            if (layerNumber > 31 || layerNumber < 0)
            {
                return;
            }

            SetLayerRecursively(obj, layerNumber, includeInactive);
        }

        [CanBeNull]
        public static Transform FindChildByName([NotNull] this GameObject obj, string name, bool includeInactive)
        {
            // Checks obj itself before its children, depth first, and the first match wins. With
            // includeInactive false, only objects active in the hierarchy match, so nothing under
            // an inactive parent is found.
            if (obj.name == name && (obj.activeInHierarchy | includeInactive))
            {
                return obj.transform;
            }

            for (var i = 0; i < obj.transform.childCount; i++)
            {
                var result = FindChildByName(obj.transform.GetChild(i).gameObject, name, includeInactive);
                if (result)
                {
                    return result;
                }
            }

            return null;
        }

        [NotNull]
        public static string ToUpperCamelCase([CanBeNull] this string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return "";
            }

            // Splits only on spaces and drops empty parts: "hello  WORLD foo" becomes
            // "HelloWorldFoo". Tabs stay inside words, and the case changes follow the current
            // culture.
            var words = input.Split(' ', StringSplitOptions.RemoveEmptyEntries);

            for (var i = 0; i < words.Length; i++)
            {
                words[i] = words[i].Substring(0, 1).ToUpper() + words[i].Substring(1).ToLower();
            }

            return string.Join("", words);
        }

        public static double GetLuminance(this Color color)
        {
            // A weighted sum of the channels as stored, with alpha ignored: white gives 1.0 and
            // pure green gives 0.7152.
            return 0.2126 * color.r + 0.7152 * color.g + 0.0722 * color.b;
        }
    }
}
