/*
 * Progress page of the wizard, whose status labels the wizard's log collection updates while it
 * runs.
 */
namespace JALVIVIK.SupportWizard
{
    public partial class LoadingForm : Form
    {
        public LoadingForm()
        {
            InitializeComponent();
        }
    }
}
