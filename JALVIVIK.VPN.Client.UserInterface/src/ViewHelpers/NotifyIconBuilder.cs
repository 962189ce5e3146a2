/*
 * Wires the tray icon to the main window. It sets the tray tooltip and an Exit-only context menu.
 * Double-clicking the icon restores the window, and Exit goes through the window's own closing
 * handler.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace JALVIVIK.VPN.Client.UserInterface.ViewHelpers
{
    class NotifyIconBuilder
    {
        private MainWindow _MainWindow = null; 

        public NotifyIconBuilder(MainWindow mainWindow)
        {
            _MainWindow = mainWindow;
        }

    //Tray controls
        public void SetupNotifyIcon(NotifyIcon notifyIcon, IContainer components, ContextMenuStrip contextMenuStrip)
        {
            notifyIcon.Visible = false;
            notifyIcon.Visible = true;
            notifyIcon.ContextMenuStrip = contextMenuStrip;
            notifyIcon.Text = "Big LinX VPN Client - (Not Connected)";
            notifyIcon.DoubleClick +=
               new EventHandler(NotifyIcon_DoubleClick);
            notifyIcon.ContextMenuStrip = new ContextMenuStrip();
            ContextMenuStrip iconMenu = new ContextMenuStrip();
            // The menu assigned last is the one shown; it holds only Exit, at index 0, which the
            // next line relies on to attach the handler.
            iconMenu.Items.Add("Exit");
            iconMenu.Items[0].Click += new System.EventHandler(MenuExit_Click);
            notifyIcon.ContextMenuStrip = iconMenu;
        }
        void MenuExit_Click(Object sender, EventArgs e)
        {
            // Passes UserClosing with Cancel false, so the window's handler runs as if the user
            // closed it; any Cancel it sets is not read here.
            FormClosingEventArgs FormCloseArgs = new FormClosingEventArgs(CloseReason.UserClosing, false);
            _MainWindow.MainWindow_FormClosing(sender, FormCloseArgs);
        }
        void NotifyIcon_DoubleClick(Object sender, EventArgs e)
        {
            //Show the form when the user double clicks on the notify icon.

            _MainWindow.Show();
            //Set the WindowState to normal if the form is minimized.
            _MainWindow.WindowState = FormWindowState.Normal;
        }
    }
}
