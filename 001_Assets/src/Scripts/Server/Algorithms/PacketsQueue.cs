/*
 * Numbers the string packets held in the cyclic queue. nextPacketId is the id the next enqueued
 * packet will get, and the oldest retained id is derived from the current size, so overwriting on
 * a full buffer moves it forward automatically.
 */
namespace Server.Algorithms
{
    public class PacketsQueue : CyclicQueue<string>
    {
        public int nextPacketId { get; protected set; }
        
        /// <summary>
        /// Example: nextPacketId 10 with 3 packets held means ids 7, 8 and 9 are present.
        /// </summary>
        public int lastPacketId { get { return nextPacketId - size; } }

        public PacketsQueue(int maxSize, int nextPacketId) : base(maxSize)
        {
            this.nextPacketId = nextPacketId;
        }

        public void reset(int nextPacketId)
        {
            this.nextPacketId = nextPacketId;
            clean();
        }
        
        public override void enqueue(string item)
        {
            base.enqueue(item);
            nextPacketId++;
        }

        public bool havePacketsFrom(int id)
        {
            return id >= lastPacketId;
        }

        public void cropPacketsUntil(int id)
        {
            // With lastPacketId 7 and id 9, two packets are dequeued. An id at or below
            // lastPacketId gives a count of zero or less and drops nothing.
            int count = id - lastPacketId;
            for (int i = 0; i < count; ++i)
            {
                dequeue();
            }
        }
    }
}
