/*
 * Configures the chest offer window: it closes after purchase, uses the warning splash with fixed
 * text and anchor, and gives the base window a SafeTimeCounter before base Awake runs.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;

namespace GameGUI
{
    public class OfferChestWindow : OfferWindow
    {
        public override bool closeOnPurchase
        {
            get { return true; }
        }

        protected override SplashColorSet defaultSplashColor { get { return SplashColorSet.Warning; } }

        protected override string defaultSplashText { get { return "<line-height=100%><size=42>ONE-TIME \n OFFER!</size>"; } }

        protected override List<float> defaultSplashAnchor { get { return new List<float> { 84f, 67f }; } }

        protected override void Awake()
        {
            _safeTimer = new SafeTimeCounter(1500);
            base.Awake();
        }
    }
}
