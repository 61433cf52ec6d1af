/*
 * Tree node for one state variable, labelled by its ToString text, with the variable as Tag and a
 * StateVariablePane.
 */
using System.Web;
using System.Windows.Forms;
using System.Web.UI;
using OpenSource.UPnP;

namespace WelmeRen.UPnP2Bean {
    public class StateVariableNode : UPnPNode {
        public StateVariableNode(UPnPStateVariable v) {
            Text = v.ToString();
            ImageIndex = SelectedImageIndex = (int)IMGs.STATE;
            pane = new StateVariablePane(v);
            Tag = v;
            Checked = true;
        }
    }
}
