/*
 * Categorizes simple messages by kind, with Undefined as the default zero value.
 */
namespace TorroVik.ViewModel
{
    public enum SimpleMsgType
    {
        Undefined,
        Error,
        Warning,
        Info,
        Success
    }
}
