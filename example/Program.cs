using System;
using System.Threading;
using Context;
using GameProcess;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Plays Unity's part: puts GameMain in the scene and runs frames, then plays the hand-off of the UC login
    /// module, which signs a new user in before this module runs.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            GameObject main = new GameObject("GameMain");
            main.AddComponent<GameMain>();
            EngineLoop.Step();

            string userId = Random.Shared.Next(100000, 999999).ToString();
            Bundle bundle = ApplicationContext.Instance.GetBundle();
            bundle.PutValue("UserInfo.AccessToken", Guid.NewGuid().ToString("N"));
            bundle.PutValue("UserInfo.MacKey", Guid.NewGuid().ToString("N"));
            bundle.PutValue("UserInfo.UserId", userId);
            bundle.PutValue("UserInfo.NickName", "用户" + userId);
            bundle.PutValue("UserInfo.UserName", "user" + userId);
            bundle.PutValue("UserInfo.Gender", "1");
            MessageHelper.MessageHelper.BroadcastMsg("OnUserInfoUpdate.LoginUCFinished");

            for (int frame = 0; frame < 50; frame++)
            {
                EngineLoop.Step();
                Thread.Sleep(20);
            }
            UnityEngine.Object.Destroy(main);
        }
    }
}
