/*
 * Declares a user library holding a settable GOUsers value. Its getUsers overloads take a typed
 * callback with an activity id, a plain callback, or no callback, and each ends in params ids. It
 * also offers request removal, clearing, prepare and online-status lookup.
 */
using System;

using Data.GameObjects;


public interface IUsersLibrary
{
    GOUsers users { get; set; }


    void getUsers(Action<GOUserInfoWrapper> onComplete, string activityId, bool getOnlyOnline, bool strongUpdate = false, params string[] dataId);

    void getUsers(Action onComplete, bool getOnlyOnline, bool strongUpdate = false, params string[] dataId);
    void getUsers(bool getOnlyOnline, bool strongUpdate = false, params string[] dataId);

    void removeRequest(Action<GOUserInfoWrapper> onComplete, params string[] dataId);


    void clear();

    bool prepare();

    ProfileStatus getUserOnlineStatus(string userId);
}
