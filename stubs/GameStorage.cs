// Stand-in for GameStorage, the app's storage plugin: it keeps and logs what it is initialised with.
using GameNetClient;
using UnityEngine;

namespace LearningSpace.Store
{
    public class InitData
    {
        public INDGameClient netClient;
        public string appId;
        public long roleId;
    }
}

namespace GameStorage
{
    public class GameStoragePlugin
    {
        public LearningSpace.Store.InitData Data { get; private set; }

        public void Initialize(LearningSpace.Store.InitData data)
        {
            Data = data;
            Debug.Log("GameStorage initialize: app " + data.appId + ", role " + data.roleId);
        }

        public void Quit()
        {
            Data = null;
        }
    }
}
