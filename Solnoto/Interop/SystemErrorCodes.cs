namespace Solnoto.Interop
{
    // Return value when the Assoc function doesn't find an entry (default browser isn't set on Windows)
    public static class SystemErrorCodes
    {
        public static readonly int ErrorNoAssociation = -2147023741;
    }
}
