// Stand-in for LoginPlugin, the app's login plugin: whether the signed-in user belongs to an organisation.
namespace LoginPlugin
{
    public static class LoginPlugin
    {
        public static bool IsOrg { get; set; }
    }
}
