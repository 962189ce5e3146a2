/*
 * Lists five step values: Welcome, Steup, Request, Error and Success.
 */
namespace JALVIVIK.SCEP.Models
{
    public enum ScepStep
    {
        Welcome,
        Steup,
        Request,
        Error,
        Success
    }
}
