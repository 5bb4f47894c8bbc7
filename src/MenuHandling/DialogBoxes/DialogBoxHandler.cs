using System;
using System.Collections.Concurrent;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace MenuHandling.DialogBoxes
{
    /// <summary>
    /// Spawns the dialog boxes from their prefabs under dialogParent. Notifications may be queued from
    /// any thread; Update shows them one after another on the main thread.
    /// </summary>
    public class DialogBoxHandler : MonoBehaviour
    {
        /// <summary>
        /// Not used by the handler itself; names the "don't ask again" toggle of the calibration request.
        /// </summary>
        [Serializable]
        public class SkipRequestCalibrationToggle
        {
        }

        [SerializeField] private Transform dialogParent;
        [SerializeField] private GameObject notificationPrefab;
        [SerializeField] private GameObject confirmationPrefab;
        [SerializeField] private GameObject userAskPrefab;
        [SerializeField] private GameObject enterTextPrefab;
        [SerializeField] private GameObject warningUserAskPrefab;
        /// <summary>
        /// Seconds a notification queued with a time of 0 stays open.
        /// </summary>
        [SerializeField] private float defaultNotificationTime = 3f;

        private static DialogBoxHandler _instance;
        public static DialogBoxHandler instance { get { return _instance; } }

        private static readonly ConcurrentQueue<Tuple<string, float>> notificationQueue = new ConcurrentQueue<Tuple<string, float>>();
        private DialogBoxBehavior currentNotification;

        private void Awake()
        {
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }
            _instance = this;
        }

        private void Update()
        {
            // A destroyed notification compares equal to null, so the next one is shown once the
            // current one has closed itself.
            if (currentNotification == null)
            {
                Tuple<string, float> notification;
                if (notificationQueue.TryDequeue(out notification))
                {
                    currentNotification = SpawnNotificationDialog(notification.Item1, notification.Item2);
                }
            }
        }

        /// <summary>
        /// Thread-safe. A time of 0 or less shows the notification for defaultNotificationTime.
        /// </summary>
        public static void AddToNotificationQueue(string message, float seconds = 0)
        {
            notificationQueue.Enqueue(Tuple.Create(message, seconds));
        }

        private DialogBoxBehavior SpawnNotificationDialog(string message, float seconds)
        {
            DialogBoxBehavior dialog = SpawnDialog(notificationPrefab);
            dialog.SetDialogText(message);
            dialog.SetDialogTime(seconds > 0 ? seconds : defaultNotificationTime);
            return dialog;
        }

        public void SpawnConfirmationDialog(string title, string message)
        {
            DialogBoxBehavior dialog = SpawnDialog(confirmationPrefab);
            dialog.SetTitleText(title);
            dialog.SetDialogText(message);
            AddCloseListener(dialog.GetUserAskButtonYes(), dialog, null);
        }

        public void SpawnUserAskDialog(string title, string message, Action onYes, LocalizedString okText, LocalizedString cancelText)
        {
            DialogBoxBehavior dialog = SpawnDialog(userAskPrefab);
            dialog.SetTitleText(title);
            dialog.SetDialogText(message);
            dialog.SetButtonOKText(okText);
            dialog.SetButtonCancelText(cancelText);
            AddCloseListener(dialog.GetUserAskButtonYes(), dialog, onYes);
            AddCloseListener(dialog.GetUserAskButtonNo(), dialog, null);
        }

        public void SpawnUserAskDialog(LocalizedString title, LocalizedString message, LocalizedString okText, LocalizedString cancelText, Action onYes)
        {
            SpawnUserAskDialog(title.GetLocalizedString(), message.GetLocalizedString(), onYes, okText, cancelText);
        }

        /// <summary>
        /// Yes runs onYes and then every check box action with the check box state; No and Escape run onNo.
        /// </summary>
        public void SpawnWarningUserAskDialog(Action onYes, Action onNo, Action<bool> onCheckBox, LocalizedString title,
            LocalizedString subTitle, LocalizedString contentTitle, LocalizedString content)
        {
            DialogBoxBehavior dialog = SpawnDialog(warningUserAskPrefab);
            dialog.SetTitleText(title.GetLocalizedString());
            dialog.SetSubTitleText(subTitle.GetLocalizedString());
            dialog.SetDialogTitleText(contentTitle.GetLocalizedString());
            dialog.SetDialogText(content.GetLocalizedString());
            dialog.AddCheckBoxAction(onCheckBox);
            AddCloseListener(dialog.GetUserAskButtonYes(), dialog, onYes);
            AddCloseListener(dialog.GetUserAskButtonNo(), dialog, onNo);
        }

        public void SpawnTextEnterDialog(string message, Action<string> onOk, string initialText)
        {
            DialogBoxBehavior dialog = SpawnDialog(enterTextPrefab);
            dialog.SetDialogText(message);
            dialog.GetInputField().text = initialText;
            AddCloseListener(dialog.GetUserAskButtonYes(), dialog, () => onOk?.Invoke(dialog.GetInputField().text));
            AddCloseListener(dialog.GetUserAskButtonNo(), dialog, null);
        }

        private DialogBoxBehavior SpawnDialog(GameObject prefab)
        {
            GameObject dialogObject = Instantiate(prefab, dialogParent);
            dialogObject.transform.SetAsLastSibling();
            return dialogObject.GetComponent<DialogBoxBehavior>();
        }

        private static void AddCloseListener(Button button, DialogBoxBehavior dialog, Action action)
        {
            button.onClick.AddListener(() =>
            {
                action?.Invoke();
                dialog.CloseDialog();
            });
        }
    }
}
