#region Using Directives

using System;
using System.Windows.Forms;

#endregion

namespace JALVIVIK.VPN.Client.UserInterface;

/// <summary>
/// Extension methods that move work onto the thread that owns a control, so background tasks can
/// update the UI without cross-thread access errors.
/// </summary>
public static class Extensions
{
    /// <summary>
    /// A generic utility method to safely invoke a delegate. It is especially useful to create desktop applications that are
    /// multithreading aware. The component upon which this extension is called must have been created on the desktop
    /// application/UI thread. This method is usually called when an asynchronous task has to update the UI.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="uiElement">
    /// The UI component upon which the desired action will be invoked via its underlying
    /// Invoke().
    /// </param>
    /// <param name="action">Generally an anonymous function that consists of the action to be performed.</param>
    public static void SafeInvoke<T>(this T uiElement, Action<T> action)
        where T : Control
    {
        if (uiElement == null)
        {
            throw new ArgumentNullException(nameof(uiElement));
        }

        if (uiElement.InvokeRequired)
        {
            // BeginInvoke queues the action and returns at once, so the caller never waits and
            // exceptions thrown by the action surface on the UI thread, not here.
            uiElement.BeginInvoke((MethodInvoker)(() => action(uiElement)));
        }
        else
        {
            // Only reached on the owning thread; running the action on a disposed control would
            // fail less clearly than this exception.
            if (uiElement.IsDisposed)
            {
                // This is only to be expected since further modifications to a control should no longer be required at this point.
                // As a result, it may be ignored. It is only raised here for debugging purposes.
                throw new ObjectDisposedException("Control is already disposed.");
            }

            action(uiElement);
        }
    }

    public static void SafeInvoke(this Control uiElement, Action action)
    {
        if (uiElement == null)
        {
            throw new ArgumentNullException(nameof(uiElement));
        }

        // Without a handle, InvokeRequired is false and BeginInvoke would throw, so a control
        // whose handle is not yet created runs the action directly on the calling thread.
        if (uiElement.IsHandleCreated && uiElement.InvokeRequired)
        {
            // Re-enters this method on the UI thread so the disposed check runs there, just before
            // the action executes.
            uiElement.BeginInvoke(new Action(() => SafeInvoke(uiElement, action)));
        }
        else
        {
            if (uiElement.IsDisposed)
            {
                // This is only to be expected since further modifications to a control should no longer be required at this point.
                // As a result, it may be ignored. It is only raised here for debugging purposes.
                throw new ObjectDisposedException("Control is already disposed.");
            }

            action();
        }
    }
}
