using System;
using Engine.UI.Views;
using Engine.UI.Controls;
using Engine.UI.Binders;
using Engine.UI.Layouts;
using Engine.UI;
using Game.Offers;
using Game.Stat;
using Game.Store;
using Data.GameObjects;
using Core;
using Game;
using Engine.UI.Base;
using GuiControllers.Widgets;
using UnityEngine.Events;
using UnityEngine;

namespace GameGUI
{
    public class OfferItemData
    {
        public string formatedPrice;
        public string beforeDiscountFormatedPrice;
        public Action purchaseAction;
        public UnityAction statAction;
    }
}
