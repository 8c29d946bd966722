/*
 * Names the two account login states: logged out is 0 and logged in is 1.
 */
namespace RaldeTro.Common
{
    public enum AccountStatus
    {
        LOGIN_OUT = 0,
        LOGIN_IN = 1
    }
}
