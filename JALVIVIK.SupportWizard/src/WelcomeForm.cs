/*
 * First wizard page; its labels take their text from form resources.
 */
namespace JALVIVIK.SupportWizard
{
    public partial class WelcomeForm : Form
    {
        public WelcomeForm()
        {
            InitializeComponent();
        }

    }
}
