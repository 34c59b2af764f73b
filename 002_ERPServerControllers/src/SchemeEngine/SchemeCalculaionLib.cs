namespace SchemeEngine
{
    /// <summary>
    /// The scheme calculation library that the scheme routes are handed; they call no member of it yet.
    /// </summary>
    public class SchemeCalculaionLib
    {
    }
}
