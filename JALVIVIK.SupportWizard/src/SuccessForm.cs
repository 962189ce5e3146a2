/*
 * Last wizard page, shown once the save dialog has closed.
 */
namespace JALVIVIK.SupportWizard
{
    public partial class SuccessForm : Form
    {
        public SuccessForm()
        {
            InitializeComponent();
        }
    }
}
