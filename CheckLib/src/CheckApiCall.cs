/*
 * Runs func with a fresh CheckResponse and stores its result in ReturnValue, so a null func leaves
 * the default. Any exception becomes the Exception error carrying its message and is logged
 * through the optional static Logger.
 */
namespace CheckLib;

public class CheckApiCall
{
    public static NLog.Logger? Logger { get; set; }

    public static CheckResponse<T> Call<T>(Func<CheckResponse<T>, T?> func)
    {
        var response = new CheckResponse<T>();
        try
        {
            if (func != null)
            {
                response.ReturnValue = func.Invoke(response);
            }
        }
        catch (Exception ex)
        {
            response.Error = CheckErrorMessage.Exception;
            response.Error.Message = ex.Message;
            Logger?.Error(ex);
        }

        return response;
    }
}
