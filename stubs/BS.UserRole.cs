// Stand-in for BS.UserRole, the sign-in and role server's client: users and roles are kept in memory for the run, nothing is dialled.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Context;
using GameNetClient;

namespace BS.UserRole
{
    public interface IUCUserLoginLifeCycle
    {
        void OnLoadUCInfo();
    }

    public interface IUserLoginLifeCycle
    {
        void OnUserLogin(bool flag);
        void OnLoadAllRoleInfo(bool flag);
        void OnAddRole(RoleInfo info);
        void OnCheckInviteCode(bool flag);
    }

    /// <summary>
    /// Values are kept by property name; a wrapper with a proxy reads and writes the proxy's.
    /// </summary>
    public abstract class ProxyInfo<T> where T : ProxyInfo<T>
    {
        protected T _proxy;
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        protected TValue Get<TValue>([CallerMemberName] string key = null)
        {
            if (_proxy != null)
            {
                return _proxy.Get<TValue>(key);
            }
            return _values.TryGetValue(key, out object value) ? (TValue)value : default(TValue);
        }

        protected void Set(object value, [CallerMemberName] string key = null)
        {
            if (_proxy != null)
            {
                _proxy.Set(value, key);
            }
            else
            {
                _values[key] = value;
            }
        }
    }

    public class UCUserInfo : ProxyInfo<UCUserInfo>
    {
        public string UserId { get => Get<string>(); set => Set(value); }
        public string UserName { get => Get<string>(); set => Set(value); }
        public string NickName { get => Get<string>(); set => Set(value); }
        public string AccessToken { get => Get<string>(); set => Set(value); }
        public string RefreshToken { get => Get<string>(); set => Set(value); }
        public string MacKey { get => Get<string>(); set => Set(value); }
        public string UCHost { get => Get<string>(); set => Set(value); }
        public string AccessType { get => Get<string>(); set => Set(value); }
        public int UCEnvType { get => Get<int>(); set => Set(value); }
    }

    public class UserInfo : ProxyInfo<UserInfo>
    {
        public long UserID { get => Get<long>(); set => Set(value); }
        public string NickName { get => Get<string>(); set => Set(value); }
    }

    public class RoleInfo
    {
        public long RoleID;
        public string RoleName;
    }

    public class RolePartialInfo
    {
        public long roleID;
        public string roleName;
    }

    public class RoleProvider
    {
        private readonly Dictionary<long, Action<RolePartialInfo>> _subscriptions = new Dictionary<long, Action<RolePartialInfo>>();

        public void SubscribeUpdateInfo(long roleId, Action<RolePartialInfo> callback)
        {
            _subscriptions[roleId] = callback;
        }
    }

    public static class UserRoleFactory
    {
        public static void GetUcTime(Action<string> callback)
        {
            callback?.Invoke(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        }

        public static DefaultUserRoleServcie Create(string tenantId, string appId, string httpServer, int httpPort,
            string mqttServer, int mqttPort, string mqttUser, string mqttPwd)
        {
            return new DefaultUserRoleServcie();
        }
    }

    public class DefaultUserRoleServcie
    {
        private const string NameTaken = "角色名已被使用";
        private static readonly Dictionary<string, List<RoleInfo>> _roles = new Dictionary<string, List<RoleInfo>>();
        private static long _lastRoleId = DateTime.Now.Ticks % 1000000;

        private IUserLoginLifeCycle _cycle;
        private UCUserInfo _ucInfo;
        private UserInfo _userInfo;
        private NDGameClient _net;

        public RoleProvider RoleProvider { get; } = new RoleProvider();

        internal static bool HoldsRole(long roleId)
        {
            return _roles.Values.Any(roles => roles.Any(r => r.RoleID == roleId));
        }

        private static bool IsTaken(string name)
        {
            return _roles.Values.Any(roles => roles.Any(r => r.RoleName == name));
        }

        private static List<RoleInfo> RolesOf(string userId)
        {
            if (!_roles.TryGetValue(userId, out List<RoleInfo> roles))
            {
                roles = _roles[userId] = new List<RoleInfo>();
            }
            return roles;
        }

        /// <summary>
        /// Signs in the user whom the UC login module put in the bundle; with no access token there is
        /// no UC info and the user login fails.
        /// </summary>
        public void ManulLogin(IUserLoginLifeCycle cycle)
        {
            _cycle = cycle;
            Bundle bundle = ApplicationContext.Instance.GetBundle();
            string token = bundle.GetValue("UserInfo.AccessToken")?.ToString();
            _ucInfo = null;
            _userInfo = null;
            if (!string.IsNullOrEmpty(token))
            {
                _ucInfo = new UCUserInfo
                {
                    UserId = bundle.GetValue("UserInfo.UserId")?.ToString(),
                    NickName = bundle.GetValue("UserInfo.NickName")?.ToString(),
                    AccessToken = token,
                    MacKey = bundle.GetValue("UserInfo.MacKey")?.ToString(),
                };
                _net = new NDGameClient();
                if (long.TryParse(_ucInfo.UserId, out long userId))
                {
                    _userInfo = new UserInfo { UserID = userId, NickName = _ucInfo.NickName };
                }
            }
            (cycle as IUCUserLoginLifeCycle)?.OnLoadUCInfo();
            cycle.OnUserLogin(_userInfo != null);
            cycle.OnLoadAllRoleInfo(_userInfo != null);
        }

        public UCUserInfo GetUCInfo()
        {
            return _ucInfo;
        }

        public INDGameClient GetNet()
        {
            return _net;
        }

        public UserInfo GetUserInfo()
        {
            return _userInfo;
        }

        public RoleInfo GetFirstRole()
        {
            return _ucInfo == null ? null : RolesOf(_ucInfo.UserId).FirstOrDefault();
        }

        public void CreateRole(string name, uint sex, string uid, Action<string, RoleInfo> callback)
        {
            if (IsTaken(name))
            {
                callback?.Invoke(NameTaken, null);
                return;
            }
            RoleInfo role = new RoleInfo { RoleID = ++_lastRoleId, RoleName = name };
            RolesOf(uid).Add(role);
            callback?.Invoke(null, role);
            _cycle?.OnAddRole(role);
        }

        public void DetectDupName(string name, Action<string> callback)
        {
            callback?.Invoke(IsTaken(name) ? NameTaken : string.Empty);
        }

        /// <summary>
        /// Offers a few names that no role has yet.
        /// </summary>
        public void LoadRNames(uint sex, Action<List<string>> callback)
        {
            string[] surnames = { "李", "王", "张", "刘", "陈", "杨" };
            string[] givenNames = sex == 2 ? new[] { "雨桐", "思琪", "欣怡" } : new[] { "子轩", "浩然", "宇航" };
            List<string> names = surnames.SelectMany(s => givenNames.Select(g => s + g)).Where(n => !IsTaken(n)).Take(5).ToList();
            callback?.Invoke(names);
        }

        public void UpdateRoleInfo(long roleId, RolePartialInfo info)
        {
            RoleInfo role = _roles.Values.SelectMany(r => r).FirstOrDefault(r => r.RoleID == roleId);
            if (role != null && !string.IsNullOrEmpty(info.roleName))
            {
                role.RoleName = info.roleName;
            }
        }

        public void CheckInviteCode(string code, Action<string> callback)
        {
            bool valid = !string.IsNullOrEmpty(code);
            callback?.Invoke(valid ? string.Empty : "邀请码无效");
            _cycle?.OnCheckInviteCode(valid);
        }

        public void OnUserLogin(bool flag)
        {
            _cycle?.OnUserLogin(flag && _userInfo != null);
        }
    }
}
