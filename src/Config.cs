/*
 * Holds a node identifier stored as a single byte.
 */
namespace Garretor.Distributed.ID
{
    public class Config
    {

        public byte NodeId { get; set; }
    }
}
