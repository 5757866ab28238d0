namespace Lorlara.PowerAssist.Contracts.Data.Error;

/// <summary>
/// The error body the PowerAssist services answer with.
/// </summary>
public class PowerAssistError
{
    public PowerAssistError(int errorCode, string? message, string? details)
    {
        ErrorCode = errorCode;
        Message = message;
        Details = details;
    }

    public int ErrorCode { get; set; }
    public string? Message { get; set; }
    public string? Details { get; set; }
}
