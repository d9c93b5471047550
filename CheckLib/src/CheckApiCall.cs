namespace CheckLib;

public class CheckApiCall
{
    public static NLog.Logger? Logger { get; set; }

    /// <summary>
    /// Never throws. func may set Error on the passed response itself, and any exception becomes
    /// the Exception error and is logged.
    /// </summary>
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
            // A new error per response, so the shared Exception entry keeps its empty message.
            response.Error = new CheckError(CheckErrorMessage.Exception.ErrorCode, ex.Message);
            Logger?.Error(ex);
        }

        return response;
    }
}
