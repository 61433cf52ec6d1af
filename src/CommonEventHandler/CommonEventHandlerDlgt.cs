/*
 * Declares a callback that receives an event's type and its arguments as an untyped array.
 */
namespace CommonEventHandler
{
    public delegate void CommonEventHandlerDlgt(System.Type EventType, object[] args);
}
