/*
 * Extension methods on NativeResult: a success test and a mapping from each code to a fixed text
 * label.
 */
namespace Solnoto.SmartCard
{
    public static class NativeResultMethods
    {
        /// <summary>
        /// Only NativeResult.Success counts as success; every other value, including unlisted ones,
        /// is treated as a failure by callers such as SmartCardCore.
        /// </summary>
        public static bool Success(this NativeResult e)
        {
            return e == NativeResult.Success;
        }

        /// <summary>
        /// Returns a label for each known code, so NativeResultException messages and ResultMessage
        /// read the same for a given result.
        /// </summary>
        public static string Message(this NativeResult e)
        {
            switch (e)
            {
                case NativeResult.Success:
                    return "Success";
                case NativeResult.UnknownError:
                    return "UnknownError";
                case NativeResult.UserCanceled:
                    return "UserCanceled";
                case NativeResult.MemoryAllocationError:
                    return "MemoryAllocationError";
                case NativeResult.IdentityNotFound:
                    return "IdentityNotFound";
                case NativeResult.KeyNotFound:
                    return "KeyNotFound";
                case NativeResult.AlgorithmNotSupported:
                    return "AlgorithmNotSupported";
                case NativeResult.InvalidHash:
                    return "InvalidHash";
                case NativeResult.ParsingError:
                    return "ParsingError";
                case NativeResult.UnknownCommand:
                    return "UnknownCommand";
                case NativeResult.InvalidParameter:
                    return "InvalidParameter";
                // Values outside the listed cases report "UnknownError", the same label as
                // NativeResult.UnknownError, so the two cannot be told apart from the text alone.
                default:
                    return "UnknownError";
            }
        }
    }
}
