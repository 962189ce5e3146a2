using System.Linq;
using System.Windows.Forms;

namespace JALVIVIK.VPN.Client.UserInterface.Views.MenuPages.ProfileWizard.PanelPages.SmartcardViews
{
    /// <summary>
    /// Provides validation methods for SCard PIN dialogs
    /// </summary>
    public static class SCardPINValidator
    {
        /// <summary>
        /// Verifies that the two given pin entries are equal
        /// </summary>
        /// <param name="newFirst">Entry in text box for first new pin</param>
        /// <param name="newSecond">Entry in text box for second new pin</param>
        public static bool NewPinsAreEqual(string newFirst, string newSecond)
        {
            // Ordinal, case-sensitive comparison; two null entries count as equal.
            return newFirst == newSecond;
        }

        public static bool NewPinDiffersFromCurrent(string newPin, string currentPin)
        {
            return newPin != currentPin;
        }
        /// <summary>
        /// Verifies the correct length of the given new pin
        /// </summary>
        public static bool NewPinHasCorrectLength(string newPin)
        {
            int minimumLength = 6;
            int maximumLength = 8;

            // Bounds are inclusive: 6 and 8 characters pass, 5 and 9 fail. A null pin throws here.
            if (newPin.Length < minimumLength || newPin.Length > maximumLength)
                return false;

            return true;
        }

        /// <summary>
        /// Updates the background color of the first panel embedded in the given text box
        /// </summary>
        /// <param name="color">new background color</param>
        /// <param name="txtBox">Text box, color is applied as background of the panel that is embedded and covers the text box</param>
        public static void UpdateColor(System.Drawing.Color color, TextBox txtBox)
        {
            // Every child control must be a Panel and at least one must exist; otherwise the cast
            // or the missing first panel throws.
            txtBox.Controls.Cast<Panel>().FirstOrDefault().BackColor = color;
        }
    }
}
