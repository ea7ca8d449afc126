/*
 * Full-screen loading window with a progress bar. Callers move the bar with SetProgress, and it
 * can also advance by itself on each Update up to a cap.
 */
using NdGui;
using UnityEngine;

namespace GameProcess.View
{
    [Window("DlgSubSceneLoadingWindow")]
    public class DlgCommonSceneLoadingWindow : WindowBase<GComponent>
    {
        public const string Name = "DlgSubSceneLoadingWindow";

        public DlgCommonSceneLoadingWindow()
        {
            // Defaults: a cap of 99 and a step of 2 per Update, with auto-advance off until
            // SetProgress turns it on.
            _autoMaxValue = 99f;
            _autoSpeedValue = 2f;
            _autoAdd = false;

            mPackageName = "Loading";
            mPackagePath = "Loading/Loading";
            mComponentName = "DlgPsLoading";
            IsSingle = true;
            mResident = false;
            mFillType = (int)NdGui.WindowType.EN_WINDOW_TYPE_FULLSCREEN;
            Init();
        }

        public override void Init()
        {
            NdGui.UIPackage.AddPackage(mPackagePath);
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
        }

        public override void Realse()
        {
        }

        private GProgressBar _runBar;

        private float _autoMaxValue;
        private float _autoSpeedValue;
        private bool _autoAdd;

        protected override void InitWidget()
        {
            // Update and SetProgress both use _runBar, so this must run before either of them.
            _runBar = ui.GetChild("pgb_top").asProgress;
            _runBar.value = 0;

            Controller controller = ui.GetController("title");
            // Selects page 1 of the "title" controller.
            controller.selectedIndex = 1;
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

        public override void Update(float time)
        {
            base.Update(time);

            double value = _runBar.value;
            // The step is added once per call regardless of time, so the speed depends on frame
            // rate. Example: at 95 with step 2 and cap 99, the bar reads 97, then 99, then stays
            // at 99.
            if (_autoAdd)
            {
                value += _autoSpeedValue;
            }
            // The cap also applies while auto-advance is off, so a value above it is pulled down.
            if (value >= _autoMaxValue)
            {
                value = _autoMaxValue;
            }

            _runBar.value = value;
        }

        public void SetProgress(float now, float max, bool autoAdd)
        {
            // max is limited to the bar's own max and to zero or more, and now is kept between 0
            // and max. Example: SetProgress(150, 120, true) on a bar with max 100 sets both the
            // cap and the value to 100.
            if (max > _runBar.max)
            {
                max = (float)_runBar.max;
            }

            if (now < 0)
            {
                now = 0f;
            }

            if (max < 0)
            {
                max = 0f;
            }

            if (now > max)
            {
                now = max;
            }

            _autoAdd = autoAdd;

            _autoMaxValue = max;

            _runBar.value = now;
        }
    }
}
