/*
 * Base form created without the system menu style, so its title bar shows no close button.
 */
using System.Windows.Forms;

namespace UniversalTombLauncher.Forms.Bases
{
    public class FormNoCloseButton : Form
    {
        private const int WS_SYSMENU = 0x00080000;

        protected override CreateParams CreateParams
        {
            get
            {
                var createParams = base.CreateParams;
                // Win32 also hides minimize and maximize boxes without this bit.
                createParams.Style &= ~WS_SYSMENU;
                return createParams;
            }
        }

        public FormNoCloseButton()
        {
        }
    }
}
