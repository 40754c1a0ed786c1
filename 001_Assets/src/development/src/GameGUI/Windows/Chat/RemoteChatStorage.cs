/*
 * Keeps per-player chat state: the muted rooms, the last viewed message in each room, and the
 * messages this player has reported. Any room id containing "region" is folded into the single key
 * "region", so muting one region room mutes all of them. Viewed positions are (chunk, chunk_ident)
 * pairs that only move forward. They are ordered by chunk first, then by chunk_ident within a
 * chunk. MessageID compares by value, so report lookups match on both numbers.
 */
using System;
using System.Linq;
using System.Timers;
using Data.GameObjects.Chat;
using Data;
using Game;
using Core;
using Platform.Storage;
using System.Collections.Generic;

namespace GameGUI.Windows.Chat
{
    public class RemoteChatStorage
    {
        public const string RegionExcept = "region";

        public string last_channel;
        public int reportCount;
        public long lastReportDate;
        public Dictionary<string, MessageID> viewedRooms;
        public bool isMuteNewChannels;
        public List<string> muteRooms;
        public  Dictionary<string, List<MessageID>> myReports;
        
        /// <summary>
        /// last_channel and isMuteNewChannels keep their default values of null and false.
        /// </summary>
        public RemoteChatStorage()
        {
            muteRooms = new List<string>();
            myReports = new Dictionary<string, List<MessageID>>();
            reportCount = 0;
            lastReportDate = 0;
            viewedRooms = new Dictionary<string, MessageID>();
        }
        
        /// <summary>
        /// Toggles mute: an id already present is removed, otherwise it is added. For example,
        /// "region_en" becomes "region", so a later call for any other region room removes that
        /// same entry.
        /// </summary>
        public void updateMuteRooms(string roomID)
        {
            if (roomID.Contains(RegionExcept))
            {
                roomID = RegionExcept;
            }
            if (muteRooms.Contains(roomID))
            {
                muteRooms.Remove(roomID);
                return;
            }
            
            muteRooms.Add(roomID);
        }
        
        
        public bool isRoomOnMute(string roomID)
        {
            if (roomID.Contains(RegionExcept))
            {
                roomID = RegionExcept;
            }
            return muteRooms.Contains(roomID);
        }
        
        /// <summary>
        /// Stores the new position only when it is later than the stored one. Chunk 3 ident 5
        /// replaces chunk 2 ident 9, and chunk 3 ident 7 then replaces chunk 3 ident 5; an earlier
        /// or equal pair is ignored. A room not seen before is added as given.
        /// </summary>
        public void updateViewedRooms(string roomID, int chunk, int chunk_ident)
        {
            if (viewedRooms.ContainsKey(roomID))
            {
                if (viewedRooms[roomID].chunk < chunk)
                {
                    viewedRooms[roomID].chunk = chunk;
                    viewedRooms[roomID].chunk_ident = chunk_ident;
                }
                else if (viewedRooms[roomID].chunk == chunk && viewedRooms[roomID].chunk_ident < chunk_ident)
                {
                    viewedRooms[roomID].chunk_ident = chunk_ident;
                }
            }
            else
            {
                var m_id = new MessageID { chunk = chunk, chunk_ident = chunk_ident };
                viewedRooms.Add(roomID, m_id);
            }
        }
        
        /// <summary>
        /// Marks a room as empty by storing chunk 1, ident -1. This overwrites any later position,
        /// unlike updateViewedRooms.
        /// </summary>
        public void updateEmptyRooms(string roomID)
        {
            if (viewedRooms.ContainsKey(roomID))
            {
                viewedRooms[roomID].chunk = 1;
                viewedRooms[roomID].chunk_ident = -1;
            }
            else
            {
                var m_id = new MessageID { chunk = 1, chunk_ident = -1 };
                viewedRooms.Add(roomID, m_id);
            }
        }

        /// <summary>
        /// Returns a new object copied from the stored entry, so changing it leaves the storage
        /// untouched. An unknown room gives chunk 0, ident 0.
        /// </summary>
        public MessageID getViewedRooms(string roomID)
        {
            MessageID msg = new MessageID {chunk = 0, chunk_ident = 0};
            if (viewedRooms.ContainsKey(roomID))
            {
                msg.chunk = viewedRooms[roomID].chunk;
                msg.chunk_ident = viewedRooms[roomID].chunk_ident;
            }
            return msg;
        }

        public void deleteViewesRooms(string roomID)
        {
            if (viewedRooms.ContainsKey(roomID))
            {
                viewedRooms.Remove(roomID);
            }
        }

        /// <summary>
        /// Entries with a chunk of 0 or less are skipped, so the zero pair that getViewedRooms
        /// returns for unknown rooms is never stored.
        /// </summary>
        public void updateViewed(Dictionary<string, MessageID> lastSeenMessages)
        {
            foreach (var item in lastSeenMessages)
            {
                if (item.Value.chunk > 0)
                {
                    updateViewedRooms(item.Key, item.Value.chunk, item.Value.chunk_ident);
                }
            }
        }
        
        /// <summary>
        /// Creates the room's list on first use and ignores a report already recorded; the
        /// duplicate check relies on MessageID value equality.
        /// </summary>
        public void addMyReport(string roomID, int chunk, int chunk_ident)
        {
            var report = new MessageID(chunk, chunk_ident);
            if (!myReports.ContainsKey(roomID))
                myReports[roomID] = new List<MessageID>();

            if (!myReports[roomID].Contains(report))
                myReports[roomID].Add(report);
        }

        public bool isMyReport(string roomID, int chunk, int chunk_ident)
        {
            if (!myReports.ContainsKey(roomID))
                return false;

            var report = new MessageID(chunk, chunk_ident);
            return myReports[roomID].Contains(report);
        }
    }
    
    public class MessageID
	{
		public int chunk;
		public int chunk_ident;
		
        public MessageID(){}

        public MessageID(int chunk, int chunk_ident)
        {
            this.chunk = chunk;
            this.chunk_ident = chunk_ident;
        }

        /// <summary>
        /// Any object that is not a MessageID falls back to the base reference equality, which is
        /// false for a null argument.
        /// </summary>
        public override bool Equals(object _obj) 
        {  
            var obj = _obj as MessageID;
            if (obj == null)
            {
                return base.Equals(_obj);
            }
            return chunk== obj.chunk && chunk_ident == obj.chunk_ident; 
        }

		public override int GetHashCode()    
		{  
			// XOR of the two hashes, so equal pairs always hash the same, consistent with Equals.
			return chunk.GetHashCode() ^ chunk_ident.GetHashCode();   
	    }
    }
} // namespace GameGUI.Windows.Chat
