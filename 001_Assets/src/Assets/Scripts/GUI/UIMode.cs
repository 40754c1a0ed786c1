namespace GameGUI {
    public enum UIMode {
        None = 1,

        Blur = 2,
        Pause = 4,
        Background = 8,
        CameraOff = 16,
        
        Ship = 32,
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

        Not_Pause_On_Screen = 8192,

        Labels_Panels = Ship | Top_Experience | Top_ToGlobalMap | 
            Top_Currency | Bottom_Transition, //992,


        // The "Tutorial" mode is used for tutorial dialogs.
        Labels_Panels_Tutorial = Labels_Panels & ~Top_ToGlobalMap,

        Background_Labels = Background | Ship,

        Blur_Pause_Background_CameraOff = Blur | Pause | Background | CameraOff,
    }
}
