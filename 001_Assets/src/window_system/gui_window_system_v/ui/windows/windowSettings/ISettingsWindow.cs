/*
 * Declares the settings dialog. Toggles, buttons and dropdowns are each shown from a
 * SettingsItem.Parameters, alongside a footer and setUserAgrVisible with a bool. onApply reports
 * apply.
 */
using System;

namespace GameGUI.Windows
{
    public interface ISettingsWindow : IGUIDialog
    {
         event Action onApply;
         void showToggle(SettingsItem.Parameters parameters);
         void showButton(SettingsItem.Parameters parameters);
         void showDropdown(SettingsItem.Parameters parameters);
         void showFooter();
         void setUserAgrVisible(bool visible);
    }
}
