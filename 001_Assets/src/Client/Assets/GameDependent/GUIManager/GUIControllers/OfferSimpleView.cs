/*
 * Holds what an offer window needs for one buyable item: current and pre-discount prices plus
 * purchase and click callbacks.
 */
using System;
using Game.Offers;
using Game.Stat;
using Game.Store;
using Data.GameObjects;
using Core;
using Game;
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
