/*
 * Declares the profile edit view. Name, change-name price and avatar image are read and written.
 * show takes an avatar map typed like IProfileModel.avatars plus a flag for name editing. Events
 * report the change-name request, name edits and apply.
 */
using System;
using System.Collections.Generic;
using Game.Auxiliary;

namespace GameGUI.Windows.Profile
{
    public interface IProfileEditView : IGUIView
    {
        event Action onShowChangeName;
        event Action onApply;
        event Action<string> onNameEdit;
        string profileName { get; set; }
        RecompenseHelper changeNamePrice { get; set; }
        string profileAvatarImage { get; set; }

        void show(Dictionary<string, List<AvatarWrapper>> avatars, bool editNameAvailable);
    }
}
