/*
 * Declares a one-method contract for passing alarm content along with an address string.
 */
namespace ZALVARO
{
    public interface IUpdateAlarm
    {
        void UpdateAlarm(string addr, string content);
    }
}
