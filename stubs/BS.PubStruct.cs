// Stand-in for BS.PubStruct, the app's shared data contracts: the interfaces and data types that this module exchanges.
using System;

namespace BS.PubStruct.App.Model
{
    public interface IAppInfo
    {
        string tenantID { get; }
        string appID { get; }
    }
}

namespace BS.PubStruct.Login.Model
{
    public interface IUCUserInfo
    {
        string UserId { get; }
        string UserName { get; }
        string NickName { get; }
        string AccessToken { get; }
        string RefreshToken { get; }
        string MacKey { get; }
        string UCHost { get; }
        string AccessType { get; }
        int UCEnvType { get; }
    }
}

namespace BS.PubStruct.Role.Model
{
    public interface IRoleBaseInfo
    {
        long roleID { get; }
    }
}

namespace BS.PubStruct.Common
{
    public class CommonTipUIData
    {
        public string ContentStr;
        public string LeftBtnStr;
        public string RightBtnStr;
        public Action LeftBtnCb;
        public Action RightBtnCb;
    }
}

namespace BS.PubStruct.Model.Scence
{
    public enum CHANGESCENETYPE
    {
        PUBLIC_AREA,
    }

    public class ChangeSceneData
    {
        public CHANGESCENETYPE ChangeSceneType;
    }
}
