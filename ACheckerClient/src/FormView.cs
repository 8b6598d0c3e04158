using System;
using System.Drawing;
using System.Windows.Forms;

namespace ACheckerClient
{
    /// <summary>
    /// 接続先の設定画面とタスクトレイのアイコン
    /// </summary>
    public partial class FormView : Form
    {
        public FormView()
        {
            InitializeComponent();

            textBoxManagerIp.Text = Properties.Settings.Default.ManagerIp;
            // The list is filled before Text is set, so a saved address that is not in the list
            // still appears as typed text.
            comboBoxMacAddress.Items.AddRange(AUtil.MacAddressAll().ToArray());
            comboBoxMacAddress.Text = Properties.Settings.Default.DefaultMacAddress;

            // The handle is created here, shown or not, so that the timer threads can reach the
            // tray icon through BeginInvoke.
            CreateHandle();
            // The icon starts from the saved status and changes only after the first full pass.
            changeTrayIcon(Properties.Settings.Default.IsTaskTrayDisplay);

            // 常駐処理の開始
            new FormsTimer().Run(this);
        }

        /// <summary>
        /// 接続先を保存して画面を閉じ、タスクトレイで動作を続けます。
        /// </summary>
        private void buttonSave_Click(object sender, EventArgs e)
        {
            // The address is trimmed because it is joined straight into the manager URLs.
            Properties.Settings.Default.ManagerIp = textBoxManagerIp.Text.Trim();
            Properties.Settings.Default.DefaultMacAddress = comboBoxMacAddress.Text;
            Properties.Settings.Default.Save();

            // Hide, not Close, keeps the form and its handle alive for the timer and the tray
            // icon.
            Hide();
        }

        /// <summary>
        /// タスクトレイの表示を切り替えます。"0" 非表示、"1" 接続中、"2" 未接続、"3" スキャン中
        /// </summary>
        public void changeTrayIcon(string status)
        {
            if (InvokeRequired)
            {
                // BeginInvoke queues the call on the UI thread without blocking the timer thread.
                BeginInvoke(new Action<string>(changeTrayIcon), status);
                return;
            }

            switch (status)
            {
                case "1":
                    notifyIcon.Icon = SystemIcons.Information;
                    notifyIcon.Text = "マネージャーに接続しています";
                    break;
                case "2":
                    notifyIcon.Icon = SystemIcons.Warning;
                    notifyIcon.Text = "マネージャーに接続できません";
                    break;
                case "3":
                    notifyIcon.Icon = SystemIcons.Shield;
                    notifyIcon.Text = "スキャン中です";
                    break;
            }
            // A code outside "0" to "3" keeps the previous icon and text but still makes the icon
            // visible.
            notifyIcon.Visible = status != "0";
        }
    }
}
