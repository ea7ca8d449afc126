namespace GameProcess
{
    /// <summary>
    /// Game part identifiers passed to the parts manager, and message keys and loading texts shared
    /// across modules. Values must stay unique and match what the receivers compare against.
    /// </summary>
    public static class Const
    {
        /// <summary>
        /// 大厅主场景
        /// </summary>
        public const string GamePart_Empty = "GamePart_Empty";
        /// <summary>
        /// 年鉴场景
        /// </summary>
        public const string GamePart_YearData = "GamePart_YearData";
        /// <summary>
        /// 公共舞台场景
        /// </summary>
        public const string GamePart_PublicStage = "GamePart_PublicStage";
        /// <summary>
        /// 个人空间场景
        /// </summary>
        public const string GamePart_PersonalSpace = "GamePart_PersonalSpace";
        /// <summary>
        /// 会议室
        /// </summary>
        public const string GamePart_MeetingRoom = "GamePart_MeetingRoom";
        /// <summary>
        /// KTV
        /// </summary>
        public const string GamePart_KTVSpace = "GamePart_KTVSpace";
        /// <summary>
        /// 握手体验
        /// </summary>
        public const string GamePart_ShakeHand = "GamePart_ShakeHand";
        /// <summary>
        /// 虚拟展厅
        /// </summary>
        public const string GamePart_VirtualExhibitionHall = "GamePart_VirtualExhibitionHall";
        /// <summary>
        /// 登录部分
        /// </summary>
        public const string GamePart_Login = "GamePart_Login";
        /// <summary>
        /// 重新登陆
        /// </summary>
        public const string GamePart_ReLogin = "GamePart_ReLogin";
        /// <summary>
        /// 基础框架消息
        /// </summary>
        #region
        /// <summary>
        /// 初始化NDFace完成
        /// </summary>
        public const string Msg_InitNDFaceFinish = "InitNDFaceFinish";
        /// <summary>
        /// Its key differs from the constant name in case and prefix; listeners match on the string
        /// value, not the name.
        /// </summary>
        public const string MSG_MainFlow = "Msg_MainFlow";
        #endregion

        /// <summary>
        /// 加载内容
        /// </summary>
        #region
        /// <summary>
        /// 连接服务器
        /// </summary>
        public const string Msg_ServerConnect = "服务器连接中...";


        /// <summary>
        /// 资源更新
        /// </summary>
        public const string Msg_UpdateResource = "资源更新中...";

        /// <summary>
        /// 加载角色
        /// </summary>
        public const string Msg_LoadRole = "角色加载中...";

        /// <summary>
        /// 准备进入场景
        /// </summary>
        public const string Msg_ReadyEnterScene = "准备加载场景...";

        /// <summary>
        /// 允许加载场景
        /// </summary>
        public const string Msg_CanEnterScene = "即将开始加载场景...";

        /// <summary>
        /// 进入场景
        /// </summary>
        public const string Msg_EnterScene = "即将进入场景...";

        /// <summary>
        /// 加载场景
        /// </summary>
        public const string Msg_LoadScene = "场景加载中...";
        #endregion
    }
}
