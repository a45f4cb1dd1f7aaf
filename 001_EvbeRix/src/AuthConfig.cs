/*
 * Offers an empty authentication registration step, which Application_Start calls last.
 */
namespace EvbeRix
{
    public static class AuthConfig
    {
        public static void RegisterAuth()
        {
        }
    }
}
