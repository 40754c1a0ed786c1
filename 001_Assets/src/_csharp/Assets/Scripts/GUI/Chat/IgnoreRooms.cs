/*
 * Serializable container holding a list of room name strings.
 */
using System;
using System.Collections.Generic;

namespace GameGUI.Chat
{
    [Serializable]
    public class IgnoreRooms
    {
        public List<string> rooms = new List<string>();
    }
}
