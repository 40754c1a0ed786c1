/*
 * Shows the terms and privacy consent dialog and checks an age entered on a scroll before letting
 * the player continue. Until the checkbox is ticked, the apply button is disabled and shows the
 * inactive sprite. On apply, an age under 16 only shows an error. Otherwise ready is set,
 * onApplyClick is raised and the window closes. Each step sends an init statistics event for the
 * policy-window step.
 */
using System;
using Game.Stat;
using Platform;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI
{
    public class GDPRWindow : GUIDialog
    {
        private const int AgreeAge = 16;

        public ClampedScroll ageScroll;

        public GameObject agreeObject;
        public CheckBox agreeCheck;
        public TMPro.TextMeshProUGUI agreeText;

        public ButtonExtended apply;

        public GUILocalized localized;
        public Sprite buttonSprite;
        public Sprite inactiveButtonSprite;

        public event Action onApplyClick;

        /// <summary>
        /// Becomes true only after an accepted apply, and nothing in the class sets it back to
        /// false.
        /// </summary>
        public bool ready { get { return _ready; } }

        string _termOfUse;
        bool _ready;



        /// <summary>
        /// The apply listener is added once here, so show can be called without adding another
        /// click handler.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            apply.onClick.AddListener(() => onApply());
            StartCoroutine(refreshWindow());
        }

        /// <summary>
        ///该协程在刷新页面时期因为ClampedScroll的问题，手动处理页面更新
        /// </summary>
        System.Collections.IEnumerator refreshWindow()
        {
            // Waits one frame, then turns the object off and on so its components go through
            // OnDisable and OnEnable again.
            yield return null;
            gameObject.SetActive(false);
            gameObject.SetActive(true);
        }

        public void show(bool showAgreeCheck, bool showUseAggrement, bool showPrivacy, string termOfUse)
        {
            showAgreeCheck = true;
            _termOfUse = termOfUse;
            agreeObject.gameObject.SetActive(showAgreeCheck);

            if (showAgreeCheck)
            {
                // The button state is set from the current checkbox value first, then kept in step
                // with it by the onChange handler.
                apply.interactable = agreeCheck.isChecked;
                (apply.targetGraphic as Image).sprite = agreeCheck.isChecked ? buttonSprite : inactiveButtonSprite;

                agreeCheck.onChange += delegate (bool isChecked)
                {
                    apply.interactable = isChecked;
                    (apply.targetGraphic as Image).sprite = isChecked ? buttonSprite : inactiveButtonSprite;

                    if (isChecked)
                    {
                        InitStatHelper.sendEvent(InitStatHelper.InitStep.run_step_client_policy_window,
                            "reason/td", "checkbox_set");
                    }
                };
            }
            else
            {
                apply.interactable = true;
                (apply.targetGraphic as Image).sprite = buttonSprite;
            }

            show();
            InitStatHelper.sendEvent(InitStatHelper.InitStep.run_step_client_policy_window,
                "reason/td", "window_showed");
        }

        void onApply()
        {

            // The scroll index is zero-based, so index 0 means age 1. For example, index 14 gives
            // 15, which is below 16 and is rejected.
            int age = ageScroll.currentId + 1;
            if (age < AgreeAge)
            {
                InitStatHelper.sendEvent(InitStatHelper.InitStep.run_step_client_policy_window,
                    "reason/td", "accept_button_pressed",
                    "age_entered/ui16", age);

                MessageBoxWindow.showError("dialog/message/warning/terms_of_service/age_too_young");
                return;
            }

            // ready is set before the event is raised, so handlers already see it as true.
            _ready = true;
            if (onApplyClick != null) onApplyClick();
            InitStatHelper.sendEvent(InitStatHelper.InitStep.run_step_client_policy_window,
                    "reason/td", "accept_button_pressed",
                    "age_entered/ui16", age);


            close(true, true);
        }
    }
}
