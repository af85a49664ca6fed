namespace NorvaVia.Abstractions
{
    /// <summary>
    /// Defines an object that can be started and stopped, intended to be used
    /// on a service that maintains one or more long-running threads.
    /// </summary>
    public interface IService
    {
        void Start();
        void Stop();
    }
}
