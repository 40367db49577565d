/*
 * Contract for handling a VHttpRequest and returning the reply as a string.
 */
namespace ZALVARO
{
    public interface IHttpRequest
    {
        string Handle(VHttpRequest req);
    }
}
