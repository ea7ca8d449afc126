/*
 * Presents a resident, full-screen selection window whose three buttons switch the game to the
 * public stage, the year-data part or the personal space through GameProcessor's parts manager.
 * The constructor fills the package fields and then calls Init, which registers the package.
 * InitWidget binds children n4, n5 and n6 to those buttons and hides the year-data button unless
 * LoginPlugin.IsOrg is true. The lifecycle overrides have empty bodies.
 */
using NdGui;
using LoginPlugin;
namespace GameProcess.View
{
    [Window("DlgSelect")]
    public class DlgSelect : WindowBase<GComponent>
    {
        private GButton publicBtn;
        private GButton dataBtn;
        private GButton personBtn;
        public override void Init()
        {
            UIPackage.AddPackage(mPackagePath);
        }
        public DlgSelect()
        {
            mPackageName = "LearningSpace_Login";
            mPackagePath = "learningspace_login/learningspace_login";
            mComponentName = "DlgSelect";
            IsSingle = true;
            mResident = true;
            IsTakeScreenShade = true;
            mFillType = NdGui.FillType.Full;
            // Init reads mPackagePath, so the path has to be assigned before this call.
            this.Init();
        }

        protected override void InitWidget()
        {
            this.publicBtn = (ui.GetChild("n4") as GButton);
            this.dataBtn = (ui.GetChild("n5") as GButton);
            this.personBtn = (ui.GetChild("n6") as GButton);
            // Only the visibility changes here; the click handler below is still attached to the
            // hidden button.
            if (!LoginPlugin.LoginPlugin.IsOrg) {
                dataBtn.visible = false;
            }
            publicBtn.onClick.Set(new EventCallback0(() =>
            {
                // Each handler passes null as the second argument of ChangeGamePart and passes one
                // of the Const part names as the first.
                GameProcessor.Instance.PartsMgr.ChangeGamePart(Const.GamePart_PublicStage, null);
            })) ;
            dataBtn.onClick.Set(new EventCallback0(() =>
            {
                GameProcessor.Instance.PartsMgr.ChangeGamePart(Const.GamePart_YearData, null);
            }));
            personBtn.onClick.Set(new EventCallback0(() =>
            {
                GameProcessor.Instance.PartsMgr.ChangeGamePart(Const.GamePart_PersonalSpace, null);
            }));
        }


        public override void Realse()
        {

        }
        protected override void RealseWidget()
        {
        }

        protected override void OnAddListener()
        {
        }

        protected override void OnRemoveListener()
        {
        }
        public override void OnEnable()
        {
        }

        public override void OnDisable()
        {
        }

        public override void OnHide()
        {
        }

        public override void OnShow()
        {

        }
    }
}
