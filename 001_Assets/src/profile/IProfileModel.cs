/*
 * Declares the profile model. get and removeProfileRequest deliver a ProfileDetailed through a
 * callback. setNickname and setAvatar take a success callback and a separate error callback with a
 * string. Two setters send profile and push settings.
 */
using System;
using System.Collections.Generic;
using Data.GameObjects;
using Game;

namespace GameGUI.Windows.Profile
{
    public interface IProfileModel : IServerModel
    {
        event Action onProfileUpdated;
        Dictionary<string, List<AvatarWrapper>> avatars {get;}
        void get(string userId, Action<ProfileDetailed> onReady);
        void removeProfileRequest(string userId, Action<ProfileDetailed> onReady);
        void setNickname(string name, Action onDone, Action<string> onError);
        void setAvatar(string avatarImage, Action onDone, Action<string> onError);
        void setProfileSettings(bool profileVisible, bool searchLocked, bool showClanTag, bool showVIP, string locale);
        void setPushSettings(bool nightBlock, bool disable);
        
        /// <summary>
        /// Converts between avatar ids and image ids, both strings, in either direction.
        /// </summary>
        string avatarIdToImageId(string avatarId);
        string imageIdToAvatarId(string imageId);
    }
}
