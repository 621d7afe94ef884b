/*
 * Small shared declarations: a collision-share flag, processing choices, the string Key that
 * scroll content is looked up by, and named execution-order values from -1000 to 1000.
 */
namespace IxvoRo.UnityExtensions
{
    public interface ICollisionShare
    {
        public bool IsConnectedEvents { get; }
    }

    public enum ExecuteProcessingType
    {
        MainThread,
        WorkerThread,
        Job,
        Async
    }

    public interface IKey
    {
        string Key { get; }
    }

    public enum PredefineExecutionOrder : short
    {
        Merciless = -1000,
        VeryImportant = -100,
        Important = -10,
        Default = 0,
        LowImportant = 10,
        VeryLowImportant = 100,
        Trash = 1000,
    }
}
