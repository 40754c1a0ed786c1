/*
 * Bit flags for a GUI mode; the combined values below are built from them with bitwise or, and,
 * and not.
 */
namespace GameGUI {
    public enum UIMode {
        // no bits: nothing added when or-ed with other flags
        none = 0,
        /// <summary>
        /// None is a real bit, 1, unlike none at 0, so or-ing None into a mode does set a bit.
        /// </summary>
        None = 1,

        Blur = 2,
        Pause = 4,
        Background = 8,
        CameraOff = 16,
        
        Ship = 32,
        /// <summary>
        /// Labels shares 32 with Ship, so the two are one flag and cannot be told apart at run
        /// time.
        /// </summary>
        Labels = 32,

        //Top
        Top_Experience = 64, 
        Top_ToGlobalMap = 128, 
        Top_Currency = 256,
        Bottom_Transition = 512,
        Offers = 1024,
        Global_Buttons = 2048,

        //Battle
        ShipBattle_Panel = 4096,

        /// <summary>
        /// Not_Pause_On_Screen (8192) and the Dialog, NOT_ESCAPE and MINIMIZE bits are left out of
        /// All below, which adds up to 33546208.
        /// </summary>
        Not_Pause_On_Screen = 8192,

        SideMenu = 16384,
        ChatButton = 32768,
        TopPanel = 65536,
        TopLeftPanel = 131072,
        CrownButton = 262144,
        RaidsButton = 524288,
        ClanButton = 1048576,
        SoundButtons = 2097152,
        MusicButtons = 4194304,
        ExitButton = 8388608,
        DebugButton = 16777216,

        Dialog = 33554432,
        NOT_ESCAPE = 67108864,
        MINIMIZE = 134217728,

        // all UI-element flags
        All = Ship | Top_Experience | Top_ToGlobalMap | Top_Currency | Bottom_Transition | Offers | Global_Buttons |
            ShipBattle_Panel | SideMenu | ChatButton | TopPanel | TopLeftPanel | CrownButton | RaidsButton |
            ClanButton | SoundButtons | MusicButtons | ExitButton | DebugButton,

        /// <summary>
        /// 32 | 64 | 128 | 256 | 512 gives 992; the tutorial variant below clears 128 and leaves
        /// 864.
        /// </summary>
        Labels_Panels = Ship | Top_Experience | Top_ToGlobalMap | 
            Top_Currency | Bottom_Transition, //992,


        // The "Tutorial" mode is used for tutorial dialogs.
        Labels_Panels_Tutorial = Labels_Panels & ~Top_ToGlobalMap,

        /// <summary>
        /// 8 | 32 gives 40, which also covers Labels because it shares Ship's bit.
        /// </summary>
        Background_Labels = Background | Ship,

        /// <summary>
        /// 2 | 4 | 8 | 16 gives 30.
        /// </summary>
        Blur_Pause_Background_CameraOff = Blur | Pause | Background | CameraOff,
    }
}
