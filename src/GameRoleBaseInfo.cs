/*
 * Adapts a RoleInfo to IRoleBaseInfo, reading roleID from the wrapped RoleID on each access; a
 * null RoleInfo makes that getter throw.
 */
using BS.PubStruct.Role.Model;
using BS.UserRole;

namespace Surmmary.GameLogin.Model
{
    public class GameRoleBaseInfo : IRoleBaseInfo
    {
        private RoleInfo _proxy;

        public GameRoleBaseInfo(RoleInfo info)
        {
            _proxy = info;
        }

        public long roleID
        {
            get => _proxy.RoleID;
        }
    }
}
