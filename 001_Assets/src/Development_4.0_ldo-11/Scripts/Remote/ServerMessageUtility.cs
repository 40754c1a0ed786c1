/*
 * Extension helpers that pick the command name and the user state out of server event dictionaries
 * made of a name entry and a users dictionary. getUserFromEvents returns the user of the first
 * event with a given command, getUserMergedFromEvents merges the users of all events into one new
 * dictionary in list order, and rewardFromUser turns a user state into a RecompenseHelper.
 */
using System.Collections.Generic;
using System.Linq;
using Common;
using Core;
using Game.Auxiliary;
using Game.Mission;
using UnityEngine;

namespace Server
{
    public static class ServerMessageUtility
    {
        private const string UsersKey = "users";

        public static string getCommandFromEvent(this Dictionary<string, object> serverMessage)
        {
            // A null message or one without a name gives null; a name that is not a string throws
            // InvalidCastException.
            if (serverMessage == null || !serverMessage.ContainsKey("name"))
            {
                return null;
            }

            string commandName = (string) serverMessage["name"];
            return commandName;
        }

        public static Dictionary<string, object> getUserFromEvent(this Dictionary<string, object> serverMessage)
        {
            // Only the value of the first users entry is returned. With several users, which one
            // that is depends on dictionary enumeration order, and a value that is not a
            // dictionary gives null.
            var usersDict = serverMessage.firstByPath<Dictionary<string, object>>(UsersKey);
            if (usersDict == null || usersDict.Count == 0)
            {
                return null;
            }

            return usersDict.First().Value as Dictionary<string, object>;
        }


        public static Dictionary<string, object> getUserMergedFromEvents(List<object> eventsList)
        {
            // Each event's user is merged into the same accumulator in list order. Events whose
            // user cannot be read pass null to mergeDictionary.
            var serverUser = new Dictionary<string, object>();
            foreach (var anEvent in eventsList)
            {
                var userFromEvent = getUserFromEvent(anEvent as Dictionary<string, object>);
                MergeObject.mergeDictionary(serverUser, userFromEvent, MergeObject.MergeCommand.Merge, null);
            }
            return serverUser;
        }


        public static Dictionary<string, object> getUserFromEvents(this List<object> eventsList, string commandName)
        {
            if (eventsList == null)
            {
                return null;
            }

            // The first matching event wins and entries that are not dictionaries are skipped. A
            // match that has no users returns null without searching further.
            foreach (object raw_event in eventsList)
            {
                var eventData = raw_event as Dictionary<string, object>;
                if (eventData == null)
                {
                    continue;
                }

                string command = eventData.getCommandFromEvent();
                if (command == commandName)
                {
                    return eventData.getUserFromEvent();
                }
            }
            return null;
        }

        public static RecompenseHelper rewardFromUser(this Dictionary<string, object> userState)
        {
            // A null state gives null instead of reaching the parser.
            if (userState == null)
            {
                return null;
            }
            return new Game.Auxiliary.RecompenseParser().parse(userState);
        }
    }
}
