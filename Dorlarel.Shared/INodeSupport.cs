/*
 * A byte node id is written through SetNodeId and read back through NodeId.
 */
namespace Dorlarel.Shared
{
    public interface INodeSupport
    {
        void SetNodeId(byte nodeId);

        byte NodeId { get; }
    }
}
