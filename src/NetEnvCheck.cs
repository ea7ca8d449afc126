/*
 * Sends a two-second HTTP GET to a fixed address and treats any answer without an error as meaning
 * the device is on the inner network.
 */
using System;
using System.Collections;
using BS_GameCommon;
using UnityEngine;
using UnityEngine.Networking;

namespace GameProcess
{
    public static class NetEnvCheck
    {
        /// <summary>
        /// 是否是内网
        /// </summary>
        public static bool IsInnerNet { get; private set; }

        /// <summary>
        /// The result is stored in IsInnerNet before the optional callback runs; until the request
        /// finishes, IsInnerNet keeps its previous value, which starts as false.
        /// </summary>
        public static void CheckIsInner(Action<bool> callback = null)
        {
            CoroutineMgrUtil.Instance.StartCoroutine(CheckIsInnerTask((result) =>
            {
                IsInnerNet = result;
                callback?.Invoke(result);
            }));
        }

        private static IEnumerator CheckIsInnerTask(Action<bool> callback)
        {
            var uri = "http://intranet-probe.example";
            using (UnityWebRequest req = UnityWebRequest.Get(uri))
            {
                req.timeout = 2;
                yield return req.SendWebRequest();
                // Any error, including the timeout, counts as the outer network; HTTP error
                // statuses also set error.
                if (string.IsNullOrEmpty(req.error))
                {
                    Debug.Log("检测到在内网");
                    callback?.Invoke(true);
                }
                else
                {
                    Debug.Log("检测到在外网");
                    callback?.Invoke(false);
                }
            }
        }
    }
}
