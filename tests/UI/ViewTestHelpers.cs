using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using Xunit;

namespace Tests.UI;

/// <summary>
/// Drives the views as a user does: controls found by their designer names, clicks raised through
/// the controls' own OnClick/OnLinkClicked, modal dialogs answered from the message loop.
/// </summary>
internal static class ViewTestHelpers
{
    /// <summary>
    /// Mono's WindowsFormsSynchronizationContext posts every await continuation to one control,
    /// made by whichever thread first used Windows Forms; xunit may run a later test class on
    /// another thread, whose message loop would then never see them. Makes that control on this
    /// thread when it stands on another one.
    /// </summary>
    public static void ClaimWinFormsThread()
    {
        var field = typeof(WindowsFormsSynchronizationContext).GetField("invoke_control", BindingFlags.NonPublic | BindingFlags.Static);
        if (field?.GetValue(null) is Control control && control.InvokeRequired)
        {
            var own = new Control();
            own.CreateControl();
            field.SetValue(null, own);
        }
    }

    public static T Find<T>(Control parent, string name) where T : Control
    {
        return (T)parent.Controls.Find(name, true).Single();
    }

    public static void Click(Control control)
    {
        control.GetType().GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(EventArgs) }, null)
            .Invoke(control, new object[] { EventArgs.Empty });
    }

    public static void ClickLink(LinkLabel link)
    {
        typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
    }

    /// <summary>
    /// Runs open, which shows a T modally, and hands that T to answer once it is visible. A T
    /// that answer leaves open is closed after two seconds and fails the test.
    /// </summary>
    public static void AnswerModal<T>(Action open, Action<T> answer) where T : Form
    {
        Exception error = null;
        T seen = null;
        var ticksAfter = 0;
        using var timer = new System.Windows.Forms.Timer { Interval = 50 };
        timer.Tick += (s, e) =>
        {
            if (seen != null)
            {
                if (!seen.Visible)
                {
                    timer.Stop();
                }
                else if (++ticksAfter == 40)
                {
                    error ??= new Exception(typeof(T).Name + " stayed open");
                    seen.Close();
                }
                return;
            }
            seen = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
            if (seen == null)
            {
                return;
            }
            try
            {
                answer(seen);
            }
            catch (Exception ex)
            {
                error = ex;
                seen.Close();
            }
        };
        timer.Start();
        open();
        if (error != null)
        {
            ExceptionDispatchInfo.Capture(error).Throw();
        }
        Assert.True(seen != null, typeof(T).Name + " was not shown");
    }
}
