/*
 * Shows a prompt from the "Notification" package with either one center button or a left/right
 * pair of buttons. Callers use the static SetAction overloads, which open the window by name
 * through WindowManager, pick the button layout on the "btn" controller, and store the text and
 * callbacks on the instance. InitUi runs from InitWidget, binds the named children and wires the
 * clicks. Each click handler closes the window first and then runs its stored callback, if there
 * is one; the center button runs the close callback.
 */
using NdGui;
using System;
using UnityEngine;

namespace GameProcess.View
{
    [Window("DlgPopWindow")]
    public class DlgPopWindow : WindowBase<GComponent>
    {
        public GTextField _tip_txt;
        public GButton _left_btn;
        public GButton _right_btn;
        public GButton _close_btn;
        public GButton _center_btn;
        /// <summary>
        /// These callbacks are set only by SetAction and stay until a later SetAction replaces
        /// them; while null, a click only closes the window.
        /// </summary>
        private Action _leftAction;
        private Action _rightAction;
        private Action _closeAction;
        private Controller _btnControl;
        public DlgPopWindow()
        {
            this.mPackageName = "Notification";
            this.mPackagePath = "main/notification";
            if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer)
            {
                this.mComponentName = "DlgmessageNewPc";
            }
            else
            {
                this.mComponentName = "DlgmessageNewPc";
            }
            IsSingle = true;
            mFillType = FillType.Full;
            // The package is registered in the constructor, before any widget is built from it.
            UIPackage.AddPackage(mPackagePath);
        }

        public override void Init()
        {
          
        }

        public override void OnDisable()
        {
            
        }

        public override void OnEnable()
        {
            
        }

        public override void OnHide()
        {
           
        }

        public override void OnShow()
        {
            // Runs on every show, so the prompt is raised above other windows each time it
            // appears.
            base.BringToFront();
        }

        public override void Realse()
        {
            
        }

        protected override void InitWidget()
        {
            InitUi();
        }

        protected override void OnAddListener()
        {
            
        }

        protected override void OnRemoveListener()
        {
            
        }

        protected override void RealseWidget()
        {
            
        }
        private void InitUi()
        {
            ui.GetChild("n9").asGraph.touchable = true;
            _left_btn = ui.GetChild("btn_confirm").asButton;
            _right_btn = ui.GetChild("btn_cancel").asButton;
            _center_btn = ui.GetChild("btn_retry").asButton;
            _tip_txt = ui.GetChild("tf_tips").asTextField;
           // The two-button overload of SetAction uses index 0 and the single-button overload uses
           // index 1; the two-button layout is the default here.
           _btnControl = this.ui.GetController("btn");
            _btnControl.selectedIndex = 0;
            _right_btn.onClick.Add(RightBtnClick);
            _left_btn.onClick.Add(LeftBtnClick);

            // The center button is labelled by the single-button overload and is the only button
            // wired to the close callback.
            _center_btn.onClick.Add(CloseClick);
        }

        /// <summary>
        /// Closing comes before the callback, so anything the callback opens is opened after this
        /// prompt has been closed.
        /// </summary>
        private void RightBtnClick()
        {
            WindowManager.Instance.CloseWindow("DlgPopWindow");
            if (_rightAction != null)
            {
                _rightAction();
            }
        }

        private void LeftBtnClick()
        {
            WindowManager.Instance.CloseWindow("DlgPopWindow");
            if (_leftAction != null)
            {
                _leftAction();
            }
        }

        private void CloseClick()
        {
            WindowManager.Instance.CloseWindow("DlgPopWindow");
            if (_closeAction != null)
            {
                _closeAction();
            }
        }

        /// <summary>
        /// Single-button form: it switches to layout 1 and sets the prompt, the button label and
        /// the close callback, while the left and right callbacks keep their earlier values. It
        /// reads _btnControl and the text fields right away, so it depends on ShowWindow returning
        /// a DlgPopWindow whose widgets are already bound.
        /// </summary>
        public  static void SetAction(string content, string btnContent, Action btnAction = null)
        {
          var window=  WindowManager.Instance.ShowWindow("DlgPopWindow", null) as DlgPopWindow;
            window._btnControl.selectedIndex = 1;
            window._tip_txt.text = content;
            window._closeAction = btnAction;
            window._center_btn.text = btnContent;
   
   
        }

        /// <summary>
        /// Two-button form: it sets layout 0 and replaces all three callbacks, so omitted arguments
        /// clear the earlier ones. closeAction can only run from the center button.
        /// </summary>
        public static void SetAction(string content, string leftBtnContent,string rightBtnContent, Action leftAction=null,Action rightAction=null,Action closeAction=null)
        {
           var window= WindowManager.Instance.ShowWindow("DlgPopWindow", null) as DlgPopWindow;
            window._btnControl.selectedIndex = 0;
            window._tip_txt.text = content;
            window._leftAction = leftAction;
            window._rightAction = rightAction;
            window._closeAction = closeAction;
            window._left_btn.text = leftBtnContent;
            window._right_btn.text = rightBtnContent;
            window._tip_txt.text = content;
        }
    }
}
