/*
 * A plain record of a room id and two chunk integers.
 */
using UnityEngine;

namespace Game.Chat
{
    public class MessageAddress
    {

        public string room_id;
        public int chunk;
        public int chunk_ident;
    }
}
