using System.Runtime.CompilerServices;

namespace TELSAZO.Pack.Data
{
    /// <summary>
    /// A work item of the idle-time update queue: an object (or null) and what to do with it.
    /// Two items are equal when they name the same object instance and the same action.
    /// </summary>
    public class ObjectQueueAction
    {
        public enum QueueAction
        {
            Add,
            Replace,
            Update,
            UpdatePack,
            Delete,
            UpdateTOC
        }

        public ObjectQueueAction(object obj, QueueAction action)
        {
            Object = obj;
            Action = action;
        }

        public object Object { get; }

        public QueueAction Action { get; }

        public override bool Equals(object obj)
        {
            return obj is ObjectQueueAction other && ReferenceEquals(Object, other.Object) && Action == other.Action;
        }

        public override int GetHashCode()
        {
            return (Object == null ? 0 : RuntimeHelpers.GetHashCode(Object)) * 31 + (int)Action;
        }
    }
}
