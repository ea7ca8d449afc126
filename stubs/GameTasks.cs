// Stand-in for GameTasks, the app's tasks plugin: it keeps and logs what it is initialised with.
using GameNetClient;
using UnityEngine;

namespace GameTasks
{
    public class InitData
    {
        public INDGameClient gameNet;
        public string appId;
        public string tenantId;
        public long roleId;
    }

    public class GameTasksPlugin
    {
        public InitData Data { get; private set; }

        public void Initialize(InitData data)
        {
            Data = data;
            Debug.Log("GameTasks initialize: app " + data.appId + ", tenant " + data.tenantId + ", role " + data.roleId);
        }

        public void Quit()
        {
            Data = null;
        }
    }
}
