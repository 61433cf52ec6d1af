/*
 * Read-only pane showing a state variable's SendEvent flag as text. Under ServiceNode, which adds
 * only evented variables, it reads "True".
 */
using System.Windows.Forms;
using System.Drawing;
using OpenSource.UPnP;

namespace WelmeRen.UPnP2Bean {
    public class StateVariablePane : UserControl {

        private Label eventedLabel;
        private TextBox eventedTextBox;

        public StateVariablePane() {
            InitializeComponent();
            Location = new Point(8, 16);
        }
        public StateVariablePane (UPnPStateVariable sv) : this() {
            eventedTextBox.Text = sv.SendEvent.ToString();
        }
        private void InitializeComponent() {
                eventedTextBox = new TextBox();
                eventedLabel = new Label();
                SuspendLayout();
                // eventedTextBox
                eventedTextBox.Enabled = false;
                eventedTextBox.Location = new Point(0, 16);
                eventedTextBox.Name = "eventedTextBox";
                eventedTextBox.Size = new Size(384, 20);
                eventedTextBox.TabIndex = 2;
                eventedTextBox.Text = "";
                // eventedLabel
                eventedLabel.Location = new Point(0, 0);
                eventedLabel.Name = "eventedLabel";
                eventedLabel.Size = new Size(176, 16);
                eventedLabel.TabIndex = 3;
                eventedLabel.Text = "This variable could been evented";
                // StateVariablePane
                Controls.Add(eventedLabel);
                Controls.Add(eventedTextBox);
                Name = "StateVariablePane";
                Size = new Size(392, 184);
                ResumeLayout(false);
        }

    }
}
