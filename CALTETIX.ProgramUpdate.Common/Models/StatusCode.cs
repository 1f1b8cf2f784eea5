namespace CALTETIX.ProgramUpdate.Common.Models
{
    /// <summary>
    /// The update server's answer to a call: the HTTP status code, or Unnecessary when no call was made.
    /// </summary>
    public enum StatusCode
    {
        Unnecessary = -1,
        OK = 200,
        NoContent = 204,
        NotModified = 304,
        ServiceUnavailable = 503,
    }
}
