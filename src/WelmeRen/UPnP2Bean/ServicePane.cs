/*
 * Read-only pane showing a service's ServiceID and ServiceURN in disabled text boxes. The service
 * constructor chains to the parameterless one so the boxes exist before they are filled.
 */
using System.Windows.Forms;
using System.Drawing;
using OpenSource.UPnP;

namespace WelmeRen.UPnP2Bean {
    public class ServicePane : UserControl {

        private TextBox serviceURNTextBox;
        private Label serviceURLLabel;
        private Label serviceURNLabel;
        private TextBox serviceURLTextBox;

        public ServicePane() {
            InitializeComponent();
            Location = new Point(8, 16);
        }
        public ServicePane(UPnPService s) :this(){
            serviceURLTextBox.Text = s.ServiceID;
            serviceURNTextBox.Text = s.ServiceURN;
        }
        private void InitializeComponent() {
            serviceURLTextBox = new TextBox();
            serviceURNLabel = new Label();
            serviceURLLabel = new Label();
            serviceURNTextBox = new TextBox();
            SuspendLayout();
                // serviceURLTextBox
                serviceURLTextBox.Enabled = false;
                serviceURLTextBox.Location = new Point(0, 16);
                serviceURLTextBox.Name = "serviceURLTextBox";
                serviceURLTextBox.Size = new Size(384, 20);
                serviceURLTextBox.TabIndex = 0;
                serviceURLTextBox.Text = "";
                // serviceURNLabel
                serviceURNLabel.Location = new Point(0, 40);
                serviceURNLabel.Name = "serviceURNLabel";
                serviceURNLabel.Size = new Size(176, 16);
                serviceURNLabel.TabIndex = 4;
                serviceURNLabel.Text = "Service URI";
                // serviceURLLabel
                serviceURLLabel.Location = new Point(0, 0);
                serviceURLLabel.Name = "serviceURLLabel";
                serviceURLLabel.Size = new Size(176, 16);
                serviceURLLabel.TabIndex = 1;
                serviceURLLabel.Text = "Service identifier";
                // serviceURNTextBox
                serviceURNTextBox.Enabled = false;
                serviceURNTextBox.Location = new Point(0, 56);
                serviceURNTextBox.Name = "serviceURNTextBox";
                serviceURNTextBox.Size = new Size(384, 20);
                serviceURNTextBox.TabIndex = 5;
                serviceURNTextBox.Text = "";
                // DevicePane
                Controls.Add(serviceURNTextBox);
                Controls.Add(serviceURNLabel);
                Controls.Add(serviceURLLabel);
                Controls.Add(serviceURLTextBox);
                Name = "DevicePane";
            Size = new Size(392, 184);
            ResumeLayout(false);
        }

    }
}
