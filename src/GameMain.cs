/*
 * Unity lifecycle hooks: Start initialises GameProcessor, every Update passes the frame's delta
 * time to WindowManager, and destroying the object quits GameProcessor.
 */
using GameProcess.View;
using UnityEngine;

namespace GameProcess
{
    /// <summary>
    /// 模块入口，由Unity调用
    /// </summary>
    public class GameMain : MonoBehaviour
    {
        private void Start()
        {
            GameProcessor.Instance.Init();
        }

        private void Update()
        {
            WindowManager.Instance.Update(Time.deltaTime);
        }

        private void OnDestroy()
        {
            GameProcessor.Instance.Quit();
        }
    }
}
