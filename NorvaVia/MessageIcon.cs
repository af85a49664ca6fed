/*
 * Names the three icon kinds a message can carry.
 */
namespace Solnoto {
    public enum MessageIcon {
        Error,
        Information,
        Warning
    }
}
