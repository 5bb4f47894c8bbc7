using System.Linq;
using System.Threading.Tasks;
using MenuHandling.DialogBoxes;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

// The dialog boxes that DialogBoxHandler spawns from its prefabs: notifications queued from any thread, and the
// dialogs that ask, answered by their buttons and keys.
public class DialogTests
{
    static GameObject Dialog(string type) => Host.FindPath("Canvas/Dialogs/" + type + "(Clone)");

    /// <summary>
    /// Dialog labels are either a UI Text or a TextMeshPro text, and the UI one is tried first.
    /// </summary>
    static string Text(string path) => Host.FindPath(path).GetComponent<Text>()?.text ?? Host.FindPath(path).GetComponent<TMP_Text>().text;

    [Fact]
    public void NotificationsFromWorkerThreadsShowOneAfterAnotherAndATimeOfZeroGetsTheDefault()
    {
        AppStart.StartApp();
        // Each Task.Run(...).Wait() queues from a pool thread and waits, so both notifications are
        // queued before the first frame.
        Task.Run(() => DialogBoxHandler.AddToNotificationQueue("first", 0.2f)).Wait();
        Task.Run(() => DialogBoxHandler.AddToNotificationQueue("second", 0)).Wait();

        Host.RunFrame();
        Assert.Equal("first", Text("Canvas/Dialogs/Notification(Clone)/Box/Text"));
        // Only one notification box exists at a time; the second waits in the queue.
        Assert.Single(Host.FindPath("Canvas/Dialogs").GetComponentsInChildren<DialogBoxBehavior>());

        // The first shows for 0.2 s, so the second must appear within a second. It is still shown
        // half a second later because a time of zero is not taken as zero.
        Assert.True(Host.RunUntil(() => Dialog("Notification") != null && Text("Canvas/Dialogs/Notification(Clone)/Box/Text") == "second", 1f));
        Host.RunFor(0.5f);
        Assert.Equal("second", Text("Canvas/Dialogs/Notification(Clone)/Box/Text"));
    }

    [Fact]
    public void DialogsAnswerByTheirButtonsEnterAndEscape()
    {
        AppStart.StartApp();
        DialogBoxHandler dialogs = DialogBoxHandler.instance;

        dialogs.SpawnConfirmationDialog("Saved", "The profile is saved.");
        Host.RunFrame();
        Assert.Equal("Saved", Text("Canvas/Dialogs/Confirmation(Clone)/Box/Title"));
        Assert.Equal("OK", Text("Canvas/Dialogs/Confirmation(Clone)/Box/Buttons/Yes/Label"));
        Host.Execute("key Return");
        // Two frames pass before the check, so the key can be handled and the dialog destroyed.
        Host.RunFrames(2);
        Assert.Null(Dialog("Confirmation"));

        int updates = 0;
        dialogs.SpawnUserAskDialog("Update", "Update the firmware?", () => updates++, new LocalizedString("Update"), new LocalizedString("Later"));
        Host.RunFrame();
        Assert.Equal("Later", Text("Canvas/Dialogs/UserAsk(Clone)/Box/Buttons/No/Label"));
        // Escape closes the ask dialog without calling its action. The Return below is the only
        // call, so updates ends at 1.
        Host.Execute("key Escape");
        Host.RunFrames(2);
        Assert.Null(Dialog("UserAsk"));
        dialogs.SpawnUserAskDialog("Update", "Update the firmware?", () => updates++, new LocalizedString("Update"), new LocalizedString("Later"));
        Host.RunFrame();
        Host.Execute("key Return");
        Host.RunFrames(2);
        Assert.Equal(1, updates);
        Assert.Null(Dialog("UserAsk"));

        string name = null;
        dialogs.SpawnTextEnterDialog("Profile name", n => name = n, "Profile 1");
        Host.RunFrame();
        Assert.Equal("Profile 1", Dialog("EnterText").GetComponentsInChildren<TMP_InputField>()[0].text);
        // The console set types into the input field and the Yes button submits it, so the
        // callback gets "Drift" rather than the prefilled name.
        Host.Execute("set Canvas/Dialogs/EnterText(Clone)/Box/InputField Drift");
        Host.Execute("click Canvas/Dialogs/EnterText(Clone)/Box/Buttons/Yes");
        Host.RunFrame();
        Assert.Equal("Drift", name);
        Assert.Null(Dialog("EnterText"));

        string answer = "";
        bool? dontAskAgain = null;
        dialogs.SpawnWarningUserAskDialog(() => answer += "yes", () => answer += "no", state => dontAskAgain = state,
            new LocalizedString("High torque"), new LocalizedString("Warning"), new LocalizedString("Keep clear"), new LocalizedString("Hands on the wheel."));
        Host.RunFrame();
        Assert.Equal("Warning", Text("Canvas/Dialogs/WarningUserAsk(Clone)/Box/SubTitle"));
        Assert.Equal("Hands on the wheel.", Text("Canvas/Dialogs/WarningUserAsk(Clone)/Box/Text"));
        // Ticking the check box sets don't-ask-again, which the state callback receives together
        // with the Yes answer.
        Host.Execute("click Canvas/Dialogs/WarningUserAsk(Clone)/Box/CheckBox/Box");
        Host.Execute("click Canvas/Dialogs/WarningUserAsk(Clone)/Box/Buttons/Yes");
        Host.RunFrame();
        Assert.Equal("yes", answer);
        Assert.True(dontAskAgain);
        dialogs.SpawnWarningUserAskDialog(() => answer += "yes", () => answer += "no", state => dontAskAgain = state,
            new LocalizedString("High torque"), new LocalizedString("Warning"), new LocalizedString("Keep clear"), new LocalizedString("Hands on the wheel."));
        Host.RunFrame();
        // Escape on the warning dialog runs the no action, so answer grows from "yes" to "yesno".
        Host.Execute("key Escape");
        Host.RunFrames(2);
        Assert.Equal("yesno", answer);
        Assert.Null(Dialog("WarningUserAsk"));
    }
}
